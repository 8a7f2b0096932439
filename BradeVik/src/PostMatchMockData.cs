/*
 * Editor-created asset, found under PostMatch/MockData, that holds a post-match result: per-player
 * stats, the winning team of each game, the match type and the map pool. It defaults to eight
 * player slots and five map ids.
 */
using System.Collections.Generic;
using UnityEngine;
using GameLogic;

[CreateAssetMenu(fileName= "PostMatchMockData", menuName= "PostMatch/MockData", order=1)]
public class PostMatchMockData : ScriptableObject
{
	[System.Serializable]
	public class PlayerStats
	{
		public Team.Color team;
		public Entity.EntityType type;
        public Entity.EntitySkin skin;
		public int actorNr;
		public int inputId;
		public string nickname;
        public string playerId;
		public int kills;
		public int deaths;
		public int berries;
		public float snail;

        public double rankedRanking;
        /// <summary>
        /// Signed 16-bit ranking change, kept alongside the double ranking value.
        /// </summary>
        public short rankingAdjustment;

        public League.Type previousLeague;
        public League.Type currentLeague;

        public int rankedWins;
		public int rankedLoses;

		public bool dropped;
        public bool makeAccountHolder;

    }

    public List<Team.Color> gameWinners;
	public MatchType matchType;

	public PlayerStats[] players = new PlayerStats[8];
	public int[] mapPool = new int[5];

}

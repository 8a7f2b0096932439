/*
 * Builds a serializable summary of a finished match from the game's stat tracker and the players'
 * profiles. Create copies the match-level lists and sums the game durations. For each tracked
 * player it then finds the profile whose playerId equals the player's externalPlayerId. It fills a
 * Player entry that mixes career totals from that profile with this match's numbers. Players go
 * into goldTeam or blueTeam by team color.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameLogic.Ranking.Data
{
    /// <summary>
    /// OptOut serializes every public field unless a field is marked otherwise, so each field below
    /// ends up in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptOut)]
    public class MatchResults
    {
        public static MatchResults Create(Game game, List<Profile> profiles)
        {
            var matchResults = new MatchResults();
            var stats = game.statTracker;

            matchResults.matchId = game.gameState.id;
            // The last game's winner is taken as the match winner. An empty gameWinners list makes
            // this index -1 and throws.
            matchResults.winningTeam = stats.gameWinners[stats.gameWinners.Count-1];
            // New lists are built here, so later changes to the tracker's lists do not alter these
            // results.
            matchResults.gameWinners = new List<Team.Color>(stats.gameWinners);
            matchResults.winConditions = new List<GameState.WinCondition>(stats.winConditions);
            matchResults.mapPool = new List<int>(stats.mapPool);
            matchResults.matchDuration = 0;

            foreach (var gameDuration in stats.gameDurations)
            {
                matchResults.matchDuration += gameDuration;
            }

            foreach (var player in stats.playerMatchStats)
            {
                var resultsPlayer = new MatchResults.Player();

                // This is a linear search. Each tracked player needs a matching profile; otherwise
                // profile stays null and the reads below throw.
                Profile profile = null;
                foreach (var p in profiles)
                {
                    if (p.playerId == player.externalPlayerId)
                    {
                        profile = p;
                        break;
                    }
                }

                resultsPlayer.playerId = player.playerId;
                resultsPlayer.rating = profile.rankedRankingData.rating;
                resultsPlayer.remotePartyId = player.partyId;
                resultsPlayer.localPartyId = player.externalPlayerId;
                
                resultsPlayer.entityType = player.entityType;
                // Minutes become hours, so 90 minutes gives 1.5.
                resultsPlayer.queenHours = profile.stats.queenMinutes / 60f;
                resultsPlayer.runnerHours = profile.stats.runnerMinutes / 60f;
                resultsPlayer.warriorHours = profile.stats.warriorMinutes / 60f;

                resultsPlayer.winsRanked =profile.rankedRecord.win;
                resultsPlayer.winsUnranked =profile.unrankedRecord.win;
                resultsPlayer.lossesRanked =profile.rankedRecord.loss;
                resultsPlayer.lossesUnranked =profile.unrankedRecord.loss;
                // Sum of the three role hours, so it covers only queen, runner and warrior time.
                resultsPlayer.totalHours = resultsPlayer.queenHours + resultsPlayer.runnerHours + resultsPlayer.warriorHours;
                resultsPlayer.totalKills = profile.stats.kills;
                resultsPlayer.totalDeaths = profile.stats.deaths;
                resultsPlayer.totalBerries = profile.stats.berries;
                resultsPlayer.totalSnail = profile.stats.snailDistance;

                resultsPlayer.dropped = player.dropped;
                resultsPlayer.matchBerries = player.berries;
                resultsPlayer.matchDeaths = player.deaths;
                resultsPlayer.matchKills = player.kills;
                resultsPlayer.matchSnail = player.snail;


                // Team.Red players are listed under goldTeam, and every other color goes to
                // blueTeam.
                if (player.team == Team.Red) {
                    matchResults.goldTeam.Add(resultsPlayer);
                } else {
                    matchResults.blueTeam.Add(resultsPlayer);
                }
            }

            return matchResults;
        }

        public string matchId;

        public Team.Color winningTeam;

        public List<Team.Color> gameWinners;

        public List<GameState.WinCondition> winConditions;

        public List<int> mapPool;

        /// <summary>
        /// Sum of every entry in the tracker's gameDurations.
        /// </summary>
        public float matchDuration;

        public class Player
        {
            public string playerId;

            public string remotePartyId;

            public string localPartyId;

            public double rating;

            public Entity.EntityType entityType;

            public float queenHours;

            public float runnerHours;

            public float warriorHours;

            public float totalHours;

            public int winsRanked;

            public int winsUnranked;

            public int lossesRanked;

            public int lossesUnranked;

            public int totalKills;

            public int totalDeaths;

            public int totalBerries;

            public float totalSnail;

            public bool dropped;

            public int matchKills;

            public int matchDeaths;

            public int matchBerries;

            public float matchSnail;
        }

        public List<Player> goldTeam;

        public List<Player> blueTeam;

        /// <summary>
        /// Both team lists start empty so Create can add to them directly.
        /// </summary>
        public MatchResults()
        {
            goldTeam = new List<Player>();
            blueTeam = new List<Player>();
        }
    }
}

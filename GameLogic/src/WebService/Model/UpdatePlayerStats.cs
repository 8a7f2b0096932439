/*
 * Sends each player's end-of-match numbers for a match type. The response returns two profile
 * lists, profiles and originalProfiles, along with a status and the match type.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public abstract class UpdatePlayerStats
    {
        /// <summary>
        /// The three role times are float seconds, and snailDistance is also a float. winner and
        /// dropped are per-player flags.
        /// </summary>
        public class PlayerStats {
            public string externalPlayerId;
            public int playerCount;
            public bool dropped;
            public bool winner;
            public int kills;
            public int deaths;
            public int berries;
            public float snailDistance;
            public float runnerSeconds;
            public float warriorSeconds;
            public float queenSeconds;
        }

        public class Request
        {
            public List<PlayerStats> players;
            public MatchType matchType;
        }

        public class Response
        {
            public Response.Status status;
            public MatchType matchType;
            public List<Profile> profiles;
            public List<Profile> originalProfiles;
            
            public enum Status {
                SUCCESS = 0,
                FAILURE = 1
            }
        }
    }
}

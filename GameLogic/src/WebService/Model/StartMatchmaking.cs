/*
 * Starts matchmaking for a list of players, a match type and a party id. The response gives a
 * status, a ticket id, a wait estimate, load counts and any profiles in timeout.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public abstract class StartMatchmaking
    {
        public class Request
        {
            public List<Player> players;

            public MatchType matchType;

            public string partyId;
        }

        /// <summary>
        /// Values are fixed numerically, with Success at 0.
        /// </summary>
        public enum Status {
            Success = 0,
            InTimeout = 1,
            ExistingRankedGame = 2,
            TooManyControllers = 3
        }

        public class Response
        {
            public Status status;
            public string ticketId;
            public int estimatedWaitTimeInSeconds;
            public int activeGames;
            public int currentTickets;
            public List<Profile> profilesInTimeout;
        }
    }
}

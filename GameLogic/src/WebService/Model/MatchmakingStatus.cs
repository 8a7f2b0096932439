/*
 * Queries a ticket's status for a match type; the response adds counts of active games and current
 * tickets.
 */
namespace GameLogic.WebService.Model
{
    public abstract class MatchmakingStatus
    {
        public class Request
        {
            public string ticketId;
            public MatchType matchType;
        }

        public class Response
        {
            public string status;
            public int activeGames;
            public int currentTickets;
        }
    }
}

/*
 * Response with the counts of active game sessions and current tickets.
 */
namespace GameLogic.WebService.Model
{
    public abstract class Status
    {
        public class Response
        {
            public int activeGameSessions;
            public int currentTickets;
        }
    }
}

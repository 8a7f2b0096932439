/*
 * Pairs a matchmaking ticket id with its status as plain text.
 */
namespace GameLogic.WebService.Model
{
    public class MatchmakingTicketStatusUpdate
    {
        public string ticketId;
        public string status;
    }
}

/*
 * Cancels matchmaking for a ticket by id; the response carries only an HTTP status code from
 * System.Net.
 */
using System.Net;

namespace GameLogic.WebService.Model
{
    public abstract class CancelMatchmaking
    {
        public class Request
        {
            public string ticketId;
        }

        public class Response
        {
            public HttpStatusCode status;
        }
    }
}

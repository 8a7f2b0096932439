/*
 * Requests connection details for a ticket and match type. players has no initializer, so it stays
 * null until assigned.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public class GetMatchConnectionInfo {
        public class Request
        {
            public List<Player> players;
            public string ticketId;
            public string clientInfo;
            public MatchType matchType;
        }

        public class Response
        {
            public Connection connection;
        }
    }
}

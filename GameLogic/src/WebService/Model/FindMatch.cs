/*
 * Asks for a match for a list of players, optionally as a spectator. players starts empty, and the
 * response returns a Connection.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public abstract class FindMatch
    {
        public class Request
        {
            public bool isSpectator;
            public List<Player> players = new List<Player>();
        }

        public class Response
        {
            public Connection connection;
        }
    }
}

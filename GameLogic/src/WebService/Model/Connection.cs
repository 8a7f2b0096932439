/*
 * Connection details for a match. The port fits 0 to 65535, and players starts as an empty list
 * rather than null.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public class Connection
    {
        public string token;
        public string ipAddress;
        public ushort port;
        public List<Player> players = new List<Player>();
    }
}

/*
 * Starts a custom match for the given players, whose list starts empty, and returns a placement
 * id.
 */
using System.Collections.Generic;

namespace GameLogic.WebService.Model
{
    public abstract class StartCustomMatch
    {
        public class Request
        {
            public List<Player> players = new List<Player>();
        }

        public class Response
        {
            public string placementId;
        }
    }
}

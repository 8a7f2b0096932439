/*
 * Sends a player id and receives an s3url string in return.
 */
namespace GameLogic.WebService.Model
{
    public abstract class SpectateRandom
    {
        public class Request
        {
            public string playerId;
        }

        public class Response
        {
            public string s3url;
        }
    }
}

/*
 * Sends a token and gets back an xuid string; each side carries one string field.
 */
namespace GameLogic.WebService.Model
{
    public abstract class ExtractXUID
    {
        public class Request
        {
            public string token;
        }

        public class Response
        {
            public string xuid;
        }
    }
}

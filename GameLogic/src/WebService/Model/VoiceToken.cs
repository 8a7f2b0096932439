/*
 * The request carries four string fields and two int fields under short names. The response
 * returns one token string.
 */
namespace GameLogic.WebService.Model
{
    public abstract class VoiceToken
    {
        public class Request
        {
            public string iss;
            public int exp;
            public string vxa;
            public int vxi;
            public string f;
            public string t;
        }

        public class Response
        {
            public string token;
        }
    }
}

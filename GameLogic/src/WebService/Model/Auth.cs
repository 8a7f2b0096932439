/*
 * Request and response shapes for authentication, plus shared header names and error codes. The
 * constants are public static fields rather than const, so any code can reassign them at runtime.
 */
namespace GameLogic.WebService.Model
{
    public abstract class Auth
    {
        public static string appIdHeader = "kqb-app-id";
        public static string gameSparksAuthTokenHeader = "kqb-gamesparks-auth-token";
        public static string gameSparksPlayerIdHeader = "kqb-gamesparks-player-id";

        public static string versionHeader = "kqb-version";

        public static string InvalidClientVersionError = "INVALID_APP_VERSION";
        public static string OutsideTimeWindowError = "OUTSIDE_TIMEWINDOW_ERROR";

        public class Request
        {
            public int appId;
            public string ticket;
        }

        public class Response
        {
            public Response.Status status;
            public string result;
            public string userId;
            public string authToken;
            public bool ownsGame;

            /// <summary>
            /// Numeric values are explicit: SUCCESS is 0 and FAILURE is 1.
            /// </summary>
            public enum Status {
                SUCCESS = 0,
                FAILURE = 1
            }
        }
    }
}

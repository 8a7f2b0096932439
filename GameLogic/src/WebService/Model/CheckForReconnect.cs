/*
 * The request has no fields. The response holds an availability status and a Connection.
 */
namespace GameLogic.WebService.Model
{
    public abstract class CheckForReconnect
    {
        public class Request
        {
            
        }

        public enum Status {
            GameUnavalble = 0,
            GameAvailable = 1
        }
        
        public class Response
        {
            public Status status;
            public Connection connection;
        }
    }
}

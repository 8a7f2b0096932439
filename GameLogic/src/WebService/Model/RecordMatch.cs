/*
 * Sends the player count and learns whether to record the match and under which recording id.
 */
namespace GameLogic.WebService.Model
{
    public abstract class RecordMatch
    {
        public class Request
        {
            public int playerCount;
        }

        public class Response
        {
            public bool shouldRecord;
            public string recordingId;
        }
    }
}

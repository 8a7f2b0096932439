// Stand-in for the Discord game SDK: activities (rich presence and ask-to-join), which DiscordUtility sets from the
// player's status and answers join requests through. Discord does not run here, so no join request ever comes
// and every call answers NotRunning.
namespace Discord
{
    public enum ActivityJoinRequestReply
    {
        No,
        Yes,
        Ignore,
    }

    public struct PartySize
    {
        public int CurrentSize;
        public int MaxSize;
    }

    public struct ActivityParty
    {
        public string Id;
        public PartySize Size;
    }

    public struct ActivitySecrets
    {
        public string Join;
    }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityParty Party;
        public ActivitySecrets Secrets;
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);

        public delegate void SendRequestReplyHandler(Result result);

        public delegate void ActivityJoinRequestHandler(ref User user);

#pragma warning disable CS0067 // raised by Discord, which never runs here
        public event ActivityJoinRequestHandler OnActivityJoinRequest;
#pragma warning restore CS0067

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            callback(Result.NotRunning);
        }

        public void SendRequestReply(long userId, ActivityJoinRequestReply reply, SendRequestReplyHandler callback)
        {
            callback(Result.NotRunning);
        }
    }
}

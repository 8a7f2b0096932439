// Stand-in for the Discord game SDK: the client (DiscordClient, DiscordUtility) signs in, validates ownership and
// reads friends through it. No Discord client runs on this machine, so creating the SDK fails with NotRunning,
// as the SDK does when it cannot reach Discord; the managers answer with errors and nothing is owned.
using System;

namespace Discord
{
    public enum Result
    {
        Ok = 0,
        NotRunning = 6,
    }

    public enum CreateFlags
    {
        Default = 0,
    }

    public enum RelationshipType
    {
        None,
        Friend,
    }

    public struct User
    {
        public long Id;
        public string Username;
        public string Avatar;
    }

    public struct OAuth2Token
    {
        public string AccessToken;
    }

    public struct Relationship
    {
        public RelationshipType Type;
        public User User;
    }

    public class ResultException : Exception
    {
        public readonly Result Result;

        public ResultException(Result result) : base(result.ToString())
        {
            Result = result;
        }
    }

    // The SDK core: one per process, pumped by RunCallbacks each frame.
    public class Discord : IDisposable
    {
        readonly ApplicationManager applicationManager = new ApplicationManager();
        readonly UserManager userManager = new UserManager();
        readonly RelationshipManager relationshipManager = new RelationshipManager();
        readonly ActivityManager activityManager = new ActivityManager();

        public Discord(long clientId, UInt64 flags)
        {
            // Discord is not running here and cannot be started.
            throw new ResultException(Result.NotRunning);
        }

        public ApplicationManager GetApplicationManager() => applicationManager;

        public UserManager GetUserManager() => userManager;

        public RelationshipManager GetRelationshipManager() => relationshipManager;

        public ActivityManager GetActivityManager() => activityManager;

        public void RunCallbacks()
        {
            throw new ResultException(Result.NotRunning);
        }

        public void Dispose()
        {
        }
    }

    public class ApplicationManager
    {
        public delegate void ValidateOrExitHandler(Result result);

        public delegate void GetOAuth2TokenHandler(Result result, ref OAuth2Token oauth2Token);

        // Ownership is never confirmed: the store cannot be reached.
        public void ValidateOrExit(ValidateOrExitHandler callback)
        {
            callback(Result.NotRunning);
        }

        public void GetOAuth2Token(GetOAuth2TokenHandler callback)
        {
            var token = new OAuth2Token();
            callback(Result.NotRunning, ref token);
        }

        public string GetCurrentBranch()
        {
            throw new ResultException(Result.NotRunning);
        }
    }

    public class UserManager
    {
        public User GetCurrentUser()
        {
            throw new ResultException(Result.NotRunning);
        }
    }

    public class RelationshipManager
    {
        public delegate bool FilterHandler(ref Relationship relationship);

        // Nobody is known without Discord: the filtered view is empty.
        public void Filter(FilterHandler callback)
        {
        }

        public Int32 Count() => 0;

        public Relationship GetAt(UInt32 index)
        {
            throw new ResultException(Result.NotRunning);
        }
    }
}

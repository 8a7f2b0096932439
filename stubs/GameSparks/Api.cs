// Stand-in for the GameSparks SDK requests and responses (GameSparks.Api, .Requests, .Responses, .Messages).
// A request keeps its fields as JSON; Send can't reach the backend, so on the next frame each request is answered
// with an error response ({"error":"timeout"}), given to the error callback (or to the single callback).
// Messages pushed by the backend (challenges, team chat, script messages) never arrive.
using System;
using System.Collections.Generic;
using System.Linq;
using GameSparks.Core;
using UnityEngine;

namespace GameSparks.Api
{
    public abstract class GSTypedRequest<TRequest, TResponse>
        where TRequest : GSTypedRequest<TRequest, TResponse>
        where TResponse : GSTypedResponse, new()
    {
        // The request's fields as they are sent.
        protected internal Dictionary<string, object> JSONData { get; } = new Dictionary<string, object>();

        public TRequest SetMaxResponseTimeInMillis(int millis) => Set("maxResponseTimeInMillis", millis);

        public TRequest SetScriptData(GSData data) => Set("scriptData", data);

        protected TRequest Set(string name, object value)
        {
            JSONData[name] = GSData.Plain(value);
            return (TRequest)this;
        }

        public void Send(Action<TResponse> callback) => Send(callback, callback);

        public void Send(Action<TResponse> callback, int timeoutMillis) => Send(callback, callback, timeoutMillis);

        public void Send(Action<TResponse> success, Action<TResponse> error, int timeoutMillis) =>
            SetMaxResponseTimeInMillis(timeoutMillis).Send(success, error);

        public void Send(Action<TResponse> success, Action<TResponse> error)
        {
            var response = new TResponse();
            response.Fail("." + typeof(TResponse).Name, "timeout");
            // The maxResponseTimeInMillis value set through SetMaxResponseTimeInMillis or
            // timeoutMillis is stored but never waited on: the timeout error always arrives one
            // frame after Send, whatever the timeout, unlike GameSparks, which reports a timeout
            // only after that time has passed without a reply.
            Dispatcher.Later(() => error?.Invoke(response));
        }
    }

    public class GSTypedResponse
    {
        GSData data = new GSData();

        internal void Fail(string className, string error)
        {
            data = new GSData(new Dictionary<string, object>
            {
                ["@class"] = className,
                ["error"] = new Dictionary<string, object> { ["error"] = error },
            });
        }

        internal GSData JSONData => data;

        public string JSONString => data.JSON;

        public GSData Errors => data.GetGSData("error");

        public GSData ScriptData => data.GetGSData("scriptData");
    }

    // Runs the SDK's callbacks on the main thread, one frame after they are queued, as the SDK's updater does.
    class Dispatcher : MonoBehaviour
    {
        static readonly Queue<Action> pending = new Queue<Action>();
        static Dispatcher instance;

        internal static void Later(Action action)
        {
            pending.Enqueue(action);
            if (instance) return;
            var go = new GameObject("GameSparks");
            DontDestroyOnLoad(go);
            instance = go.AddComponent<Dispatcher>();
        }

        void Update()
        {
            for (int n = pending.Count; n > 0; n--) pending.Dequeue()();
        }
    }
}

namespace GameSparks.Api.Responses
{
    using GameSparks.Api;

    public class AuthenticationResponse : GSTypedResponse
    {
        public string AuthToken => JSONData.GetString("authToken");
        public string DisplayName => JSONData.GetString("displayName");
        public bool? NewPlayer => JSONData.GetBoolean("newPlayer");
        public string UserId => JSONData.GetString("userId");
    }

    public class RegistrationResponse : AuthenticationResponse { }

    public class LogEventResponse : GSTypedResponse { }

    public class AcceptChallengeResponse : GSTypedResponse { }

    public class DeclineChallengeResponse : GSTypedResponse { }

    public class WithdrawChallengeResponse : GSTypedResponse { }

    public class CreateChallengeResponse : GSTypedResponse { }

    public class SendTeamChatMessageResponse : GSTypedResponse { }

    public class LeaveTeamResponse : GSTypedResponse { }

    // One row of a leaderboard: rank, player and the board's own columns.
    public class LeaderboardEntry
    {
        readonly GSData data;

        public LeaderboardEntry(GSData data) { this.data = data; }

        public long? Rank => data.GetLong("rank");
        public string UserId => data.GetString("userId");
        public long? GetNumberValue(string name) => data.GetLong(name);
        public string GetStringValue(string name) => data.GetString(name);
    }

    public class LeaderboardDataResponse : GSTypedResponse
    {
        public class _LeaderboardData : LeaderboardEntry
        {
            public _LeaderboardData(GSData data) : base(data) { }
        }

        public GSEnumerable<_LeaderboardData> Data =>
            new GSEnumerable<_LeaderboardData>((JSONData.GetGSDataList("data") ?? new List<GSData>()).Select(d => new _LeaderboardData(d)));
    }

    public class AroundMeLeaderboardResponse : GSTypedResponse
    {
        public class _LeaderboardData : LeaderboardEntry
        {
            public _LeaderboardData(GSData data) : base(data) { }
        }

        public GSEnumerable<_LeaderboardData> Data =>
            new GSEnumerable<_LeaderboardData>((JSONData.GetGSDataList("data") ?? new List<GSData>()).Select(d => new _LeaderboardData(d)));
    }

    public class ListGameFriendsResponse : GSTypedResponse
    {
        public class _Player
        {
            public string Id { get; set; }
        }
    }
}

namespace GameSparks.Api.Requests
{
    using GameSparks.Api;
    using GameSparks.Api.Responses;

    public class LogEventRequest : GSTypedRequest<LogEventRequest, LogEventResponse>
    {
        public LogEventRequest SetEventKey(string eventKey) => Set("eventKey", eventKey);

        public LogEventRequest SetEventAttribute(string name, object value) => Set(name, value);
    }

    public class AuthenticationRequest : GSTypedRequest<AuthenticationRequest, AuthenticationResponse>
    {
        public AuthenticationRequest SetUserName(string userName) => Set("userName", userName);

        public AuthenticationRequest SetPassword(string password) => Set("password", password);
    }

    public class DeviceAuthenticationRequest : GSTypedRequest<DeviceAuthenticationRequest, AuthenticationResponse>
    {
        public DeviceAuthenticationRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class RegistrationRequest : GSTypedRequest<RegistrationRequest, RegistrationResponse>
    {
        public RegistrationRequest SetUserName(string userName) => Set("userName", userName);

        public RegistrationRequest SetPassword(string password) => Set("password", password);

        public RegistrationRequest SetDisplayName(string displayName) => Set("displayName", displayName);
    }

    public class LeaderboardDataRequest : GSTypedRequest<LeaderboardDataRequest, LeaderboardDataResponse>
    {
        public LeaderboardDataRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);

        public LeaderboardDataRequest SetEntryCount(long count) => Set("entryCount", count);

        public LeaderboardDataRequest SetIncludeFirst(long count) => Set("includeFirst", count);

        public LeaderboardDataRequest SetDontErrorOnNotSocial(bool value) => Set("dontErrorOnNotSocial", value);

        public LeaderboardDataRequest SetSocial(bool social) => Set("social", social);

        public LeaderboardDataRequest SetFriendIds(List<string> ids) => Set("friendIds", ids);
    }

    public class AroundMeLeaderboardRequest : GSTypedRequest<AroundMeLeaderboardRequest, AroundMeLeaderboardResponse>
    {
        public AroundMeLeaderboardRequest SetLeaderboardShortCode(string shortCode) => Set("leaderboardShortCode", shortCode);

        public AroundMeLeaderboardRequest SetEntryCount(long count) => Set("entryCount", count);

        public AroundMeLeaderboardRequest SetDontErrorOnNotSocial(bool value) => Set("dontErrorOnNotSocial", value);
    }

    public class CreateChallengeRequest : GSTypedRequest<CreateChallengeRequest, CreateChallengeResponse>
    {
        public CreateChallengeRequest SetAccessType(string accessType) => Set("accessType", accessType);

        public CreateChallengeRequest SetChallengeShortCode(string shortCode) => Set("challengeShortCode", shortCode);

        public CreateChallengeRequest SetSilent(bool silent) => Set("silent", silent);

        public CreateChallengeRequest SetEndTime(DateTime endTime) => Set("endTime", endTime.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ssZ"));

        public CreateChallengeRequest SetUsersToChallenge(List<string> userIds) => Set("usersToChallenge", userIds);

        public CreateChallengeRequest SetChallengeMessage(string message) => Set("challengeMessage", message);
    }

    public class AcceptChallengeRequest : GSTypedRequest<AcceptChallengeRequest, AcceptChallengeResponse>
    {
        public AcceptChallengeRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
    }

    public class DeclineChallengeRequest : GSTypedRequest<DeclineChallengeRequest, DeclineChallengeResponse>
    {
        public DeclineChallengeRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
    }

    public class WithdrawChallengeRequest : GSTypedRequest<WithdrawChallengeRequest, WithdrawChallengeResponse>
    {
        public WithdrawChallengeRequest SetChallengeInstanceId(string id) => Set("challengeInstanceId", id);
    }

    public class SendTeamChatMessageRequest : GSTypedRequest<SendTeamChatMessageRequest, SendTeamChatMessageResponse>
    {
        public SendTeamChatMessageRequest SetMessage(string message) => Set("message", message);

        public SendTeamChatMessageRequest SetTeamId(string teamId) => Set("teamId", teamId);
    }

    public class LeaveTeamRequest : GSTypedRequest<LeaveTeamRequest, LeaveTeamResponse>
    {
        public LeaveTeamRequest SetTeamId(string teamId) => Set("teamId", teamId);
    }
}

namespace GameSparks.Api.Messages
{
    using GameSparks.Core;

    public class _PlayerDetail
    {
        public string Id { get; set; }
        public string Name { get; set; }
    }

    public class _Challenge
    {
        public string ChallengeId { get; set; }
        public string ShortCode { get; set; }
        public _PlayerDetail Challenger { get; set; }
        public GSEnumerable<_PlayerDetail> Challenged { get; set; }
        public GSEnumerable<_PlayerDetail> Declined { get; set; }
    }

    // A message the backend pushes; none arrive here, as the backend can't be reached.
    public abstract class GSMessage
    {
        public GSData ScriptData { get; set; }
    }

    public class ScriptMessage : GSMessage
    {
        public static Action<ScriptMessage> Listener;
        public GSData Data { get; set; }
        public string ExtCode { get; set; }
    }

    public class TeamChatMessage : GSMessage
    {
        public static Action<TeamChatMessage> Listener;
        public string FromId { get; set; }
        public string Message { get; set; }
    }

    public abstract class ChallengeMessage : GSMessage
    {
        public _Challenge Challenge { get; set; }
        public string Message { get; set; }
    }

    public class ChallengeIssuedMessage : ChallengeMessage
    {
        public static Action<ChallengeIssuedMessage> Listener;
    }

    public class ChallengeExpiredMessage : ChallengeMessage
    {
        public static Action<ChallengeExpiredMessage> Listener;
    }

    public class ChallengeWithdrawnMessage : ChallengeMessage
    {
        public static Action<ChallengeWithdrawnMessage> Listener;
    }

    public class ChallengeDeclinedMessage : ChallengeMessage
    {
        public static Action<ChallengeDeclinedMessage> Listener;
    }
}

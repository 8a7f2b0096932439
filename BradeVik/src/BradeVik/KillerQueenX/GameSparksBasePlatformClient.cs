/*
 * Shared GameSparks side of a platform client: it tracks auth status, the signed-in account,
 * friends and pending invitations, and the GameSparks token and player id used in web request
 * headers. Subclasses implement Init and DoLoginFlow and call SuccessfulLogin on a good login,
 * which stores the profile, sets the nickname, moves the status to Authed and refreshes friends.
 * UpdateAuthStatus is the only place authStatus is assigned, and NotAuthed falls back to a locally
 * generated placeholder account. Other members send GameSparks log events for profiles, status,
 * party size and party drops, and forward presence changes to the Discord utility when one exists.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using GameSparks.Core;
using GameSparks.Api.Responses;
using GameLogic;

namespace BradeVik.KillerQueenX
{
    using Profile = GameLogic.Profile;
    public abstract class GameSparksBasePlatformClient : IPlatformClient
    {

        /// <summary>
        /// Sent as a header by AddAuthHeaders; DiscordClient sets it in Init.
        /// </summary>
        protected string appId;

        // Authenticates GameSparks Account
        protected string gameSparksAuthToken;
        protected string gameSparksPlayerId;

        // Account information received on auth
        protected Profile account;

        /// <summary>
        /// Replaced wholesale by a subclass's friend refresh and merged into by
        /// UpdateFriendFromProfile; GetFriends hands out this same list.
        /// </summary>
        protected List<Profile> friends = new List<Profile>();
        protected List<GameSparksHelper.PendingInvitation> pendingInvitations = new List<GameSparksHelper.PendingInvitation>();

        /// <summary>
        /// Null unless a subclass creates it; the members here check for null before using it.
        /// </summary>
        protected Utility.DiscordUtility discordUtility;

        /// <summary>
        /// Last party size the server confirmed; SetPartyMemberCount skips requests that match it.
        /// </summary>
        private int lastPartyMemberCount;

        public AuthStatus authStatus { get; private set; }

        public event EventHandler<FriendListUpdatedEventArgs> OnFriendListUpdated;

        public VoiceAccess voiceAccess { get; private set; } 

        /// <summary>
        /// Starts with an empty handler so UpdateAuthStatus can raise it without a null check.
        /// </summary>
        public event AuthenticationUpdateHandler OnAuthStatusUpdated = (a) => { };

        public event PendingInvitesUpdateHandler OnPendingInvitesUpdated;

        /// <summary>
        /// First sessionId seen on the current connection; cleared when GameSparks becomes
        /// unavailable.
        /// </summary>
        private string sessionId;

        public Action<bool> OnFocusChanged { get { return onFocusChanged; } set { onFocusChanged = value; } }
        private Action<bool> onFocusChanged = (a) => { };

        public GameSparksBasePlatformClient()
        {
            // Both subscriptions go to static GameSparks hooks, so each constructed client
            // receives every availability change and script message.
            GS.GameSparksAvailable = (Action<bool>)System.Delegate.Combine(GS.GameSparksAvailable, new Action<bool>(GSAvailable));
            GameSparks.Api.Messages.ScriptMessage.Listener += GameSparksScriptListener;
            voiceAccess = VoiceAccess.Available;
            Utility.Logger.Log.Debug($"GameSparksBasePlatformClient voiceAccess: {voiceAccess}");
        }

        /// <summary>
        /// The first session id seen on a connection is stored; any later different one means the
        /// account signed in elsewhere, so this client disconnects.
        /// </summary>
        private void GameSparksScriptListener(GameSparks.Api.Messages.ScriptMessage message)
        {
            // Only authMessage script messages carry the session id; other ext codes are ignored.
            if (message.ExtCode == "authMessage")
            {
                string newSessionId = message.Data.GetString("sessionId");
                if(sessionId == null)
                {
                    sessionId = newSessionId;
                    return;
                }

                if(sessionId != newSessionId)
                {
                    GameManager.GMInstance.notificationManager.ShowNotification("Login Error", "Your account has logged in on a different machine", Notification.Type.General, null);
                    GS.Disconnect();
                }
            }
        }

        private void GSAvailable(bool state)
        {
            UnityEngine.Debug.Log("Gamesparks Available Changed: " + state);
            if (!state)
            {
                // Forgets the session so that the first authMessage after reconnecting is stored
                // rather than treated as a login elsewhere.
                sessionId = null;
                UpdateAuthStatus(AuthStatus.NotAuthed);
            }
        }
        public abstract void Init();

        public virtual IEnumerator ValidateOwnership(Action valid, Action invalid)
        {
            valid();
            yield break;
        }

        public abstract IEnumerator DoLoginFlow(bool isStartup, Action onSuccess, Action onFailure, bool onlineServicePrompt);
        /// <summary>
        /// Raises OnAuthStatusUpdated before the side effects below. The Authed branch reads
        /// account.displayName, so account must be assigned first, as SuccessfulLogin does.
        /// NotAuthed runs UnsuccessfulLogin, which in this class creates the placeholder account.
        /// </summary>
        protected void UpdateAuthStatus(AuthStatus authStatus)
        {
            this.authStatus = authStatus;
            OnAuthStatusUpdated(authStatus);

            switch (this.authStatus)
            {
                case AuthStatus.NotAuthed:
                    UnsuccessfulLogin();
                    UpdateLoadingScreentext("Unable to connect to platform");
                    break;
                case AuthStatus.WaitingForAuth:
                    UpdateLoadingScreentext("Logging in to platform");
                    break;
                case AuthStatus.Authed:
                    UpdateLoadingScreentext("Logged in as " + account.displayName);
                    break;
                default:
                    break;
            }
        }

        protected void UpdateVoiceAccess(VoiceAccess accessLevel)
        {
            this.voiceAccess = accessLevel;
            Utility.Logger.Log.Debug($"GameSparksBasePlatformClient UpdatevoiceAccess: {voiceAccess}");
        }

        protected Profile CreateProfileFromGSData(GSData data)
        {
            // Expects the script data to hold a profile object and maps its JSON onto Profile with
            // Newtonsoft.
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Profile>(data.GetGSData("profile").JSON);
        }

        protected virtual string GetUsername()
        {
            return "";
        }

        /// <summary>
        /// Default for platforms without cloud saves: it fails at once with GenericFailure, and
        /// onSuccess is never called.
        /// </summary>
        public virtual void QueueSave(string fileName, byte[] saveData, Action onSuccess, Action<SaveOpResult> onFailure)
        {
            UnityEngine.Debug.Log("QueueSave not implemented on this platform!");
            if (onFailure != null)
            {
                onFailure(SaveOpResult.GenericFailure);
            }
        }

        public virtual void LoadSave(string fileName, Action<byte[]> onSuccess, Action<LoadOpResult> onFailure)
        {
            UnityEngine.Debug.Log("LoadSave not implemented on this platform!");
            if(onFailure != null)
            {
                onFailure(LoadOpResult.GenericFailure);
            }
        }

        /// <summary>
        /// Order matters: AssignProfile sets account before the player id, nickname and Authed
        /// status read it. Resetting lastPartyMemberCount to zero means the next non-zero party
        /// size is sent for this session.
        /// </summary>
        protected virtual void SuccessfulLogin(string authToken, Profile profile)
        {
            UnityEngine.Debug.Log("--- USER ID: " + profile.playerId);
            UnityEngine.Debug.Log("--- AUTH TOKEN received");
            lastPartyMemberCount = 0;

            AssignProfile(profile);

            gameSparksAuthToken = authToken;
            gameSparksPlayerId = account.playerId;
            INetworkManager netManager = GameManager.GMInstance.networkManager;
            if (netManager != null)
            {
                netManager.SetNickname(account.displayName);
            }
            UpdateAuthStatus(AuthStatus.Authed);

            this.RefreshFriendsList(null, null);
        }

        public void CreatePlaceholderAccount()
        {
            // Does nothing once any account exists, so a real profile or an earlier placeholder is
            // never replaced here.
            if (account == null)
            {
                Profile profile = new Profile();
                // Uses a fresh GUID string with its hyphens turned into x; a 36-character GUID
                // keeps its length, with x in the four hyphen slots.
                profile.playerId = Guid.NewGuid().ToString().Replace('-', 'x');
                profile.displayName = GetUsername();
                profile.defaultAvatar = 1;
                this.account = profile;
                GameManager.GMInstance.profileCache.AddProfileToCache(profile);
                GameManager.GMInstance.partyManager.InitializeLocalParty();
            }
        }

        protected virtual void UnsuccessfulLogin()
        {
            CreatePlaceholderAccount();
        }

        /// <summary>
        /// Linear search over the friends list; returns the first profile whose playerId matches,
        /// or null.
        /// </summary>
        public Profile FriendByUserId(string userId)
        {
            foreach (Profile profile in GetFriends())
            {
                if (profile.playerId == userId)
                {
                    return profile;
                }
            }
            return null;
        }

        /// <summary>
        /// Indexer assignment overwrites any existing values for these three header keys.
        /// </summary>
        public void AddAuthHeaders(Dictionary<string, string> headers)
        {
            headers[GameLogic.WebService.Model.Auth.appIdHeader] = appId;
            headers[GameLogic.WebService.Model.Auth.gameSparksAuthTokenHeader] = gameSparksAuthToken;
            headers[GameLogic.WebService.Model.Auth.gameSparksPlayerIdHeader] = gameSparksPlayerId;
        }

        public Profile GetAccount()
        {
            return account;
        }

        public virtual void Update()
        {
        }

        public virtual void RotateSprite(UnityEngine.Transform transform)
        {
            UnityEngine.Vector3 scale = transform.localScale;
            // Flips the sprite vertically by negating the y scale; calling it twice restores the
            // original.
            scale.y *= -1;
            transform.localScale = scale;
        }

        /// <summary>
        /// Replaces the first friend with the same playerId in place, keeping list order, or
        /// appends the profile when none matches.
        /// </summary>
        public void UpdateFriendFromProfile(Profile profile)
        {
            bool updatedFriend = false;
            for (int i = 0; i < friends.Count; ++i)
            {
                Profile f = friends[i];
                if (f.playerId == profile.playerId)
                {
                    friends[i] = profile;
                    updatedFriend = true;
                    break;
                }
            }
            if (!updatedFriend)
            {
                friends.Add(profile);
            }
        }

        public static List<Profile> DeserializeProfiles(List<GameSparks.Core.GSData> profileGSData)
        {
            List<Profile> profiles = new List<Profile>();
            for(int i = 0; i < profileGSData.Count; ++i)
            {
                var profile = Newtonsoft.Json.JsonConvert.DeserializeObject<Profile>(profileGSData[i].JSON);
                profiles.Add(profile);
            }

            return profiles;
        }

        /// <summary>
        /// Requests profiles for the given ids from the getProfilesV2 event under idsKey. The flags
        /// are sent as 1 or 0, and the request gets a 5000 ms response limit.
        /// </summary>
        public void FetchProfiles(string idsKey, List<string> ids, bool includeRank, bool friendsList, Action<Profile> processProfileCallback, Action<List<Profile>> successCallback, Action errorCallback)
        {
            int rank = includeRank ? 1 : 0;
            int friendsValue = friendsList ? 1 : 0;

            new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("getProfilesV2")
                .SetEventAttribute(idsKey, ids)
                .SetEventAttribute("includeRank", rank)
                .SetEventAttribute("friendsList", friendsValue)
                .SetMaxResponseTimeInMillis(5000)
                .Send((GameSparks.Api.Responses.LogEventResponse s) =>
                {
                    // Splits the reply into platform friends, liquid friends and pending
                    // invitations.
                    var data = GameSparksHelper.GetConsolidatedFriendsList(s.ScriptData.GetGSData("data").JSON);
                    var platformFriends = data.platform;
                    var liquidFriends = data.liquid;

                    // Each profile is cached before the caller's per-profile callback sees it.
                    Action<Profile> processAndCacheProfile = (profile) =>
                    {
                        GameManager.GMInstance.profileCache.AddProfileToCache(profile);
                        if (processProfileCallback != null)
                        {
                            processProfileCallback(profile);
                        }
                    };

                    // This local list shadows the friends field; the field only changes if the
                    // caller's successCallback assigns it, as DiscordClient does.
                    List<Profile> friends = new List<Profile>();
                    foreach (var f in platformFriends)
                    {
                        var friend = f;
                        // Platform friends are flagged false and liquid friends true, with
                        // platform ones first in the result.
                        friend.liquidFriend = false;
                        friends.Add(friend);
                        processAndCacheProfile(friend);
                    }

                    foreach (var f in liquidFriends)
                    {
                        var friend = f;
                        friend.liquidFriend = true;
                        friends.Add(friend);
                        processAndCacheProfile(friend);
                    }

                    // Pending invitations are replaced, not merged, and each profile is sanitized
                    // before listeners hear about the change.
                    pendingInvitations = data.pendingInvitations;
                    for (int i = 0; i < pendingInvitations.Count; i++)
                    {
                        pendingInvitations[i].profile.Sanitize(GameManager.GMInstance.stringSanitizer);
                    }

                    if (OnPendingInvitesUpdated != null)
                    {
                        OnPendingInvitesUpdated();
                    }

                    FriendListUpdated(new FriendListUpdatedEventArgs(friends));

                    if (successCallback != null)
                    {
                        successCallback(friends);
                    }
                },
                (GameSparks.Api.Responses.LogEventResponse e) =>
                {
                    if (errorCallback != null)
                    {
                        errorCallback();
                    }
                });
        }


        public List<Profile> GetFriends()
        {
            return friends;
        }

        public List<GameSparksHelper.PendingInvitation> GetPendingInvitations()
        {
            return pendingInvitations;
        }

        public virtual void FriendListUpdated(FriendListUpdatedEventArgs e)
        {
            EventHandler<FriendListUpdatedEventArgs> handler = OnFriendListUpdated;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public virtual void Dispose()
        {

        }

        public virtual void RefreshFriendsList(Action successCallback, Action errorCallback)
        {

        }

        public virtual GameLogic.WebService.Model.PreferredRole GetPreferredRole()
        {
            // Stored as an int under a fixed key; Worker is returned when nothing was saved.
            return (GameLogic.WebService.Model.PreferredRole)PlatformPlayerPrefs.GetInt("RoleSelectionControl.PreferredRole", (int)GameLogic.WebService.Model.PreferredRole.Worker);
        }

        public virtual void SetPreferredRole(GameLogic.WebService.Model.PreferredRole role)
        {
            PlatformPlayerPrefs.SetInt("RoleSelectionControl.PreferredRole", (int)role);
        }

        public void SetStatus(Profile.Status status)
        {
            // Sends only when an account exists and the status differs. account.status changes
            // only after the server confirms, so a second call before the reply sends the request
            // again.
            if (account != null && account.status != status)
            {
                new GameSparks.Api.Requests.LogEventRequest()
                    .SetEventKey("setInGameStatus")
                    .SetEventAttribute("status", (int)status)
                    .Send(
                    (LogEventResponse s) =>
                    {
                        UnityEngine.Debug.Log("---- Updated Profile Status To " + status + "  ----");

                        if (account != null)
                        {
                            account.status = status;
                        }

                        if (discordUtility != null)
                        {
                            discordUtility.UpdateActivity(status, this);
                        }
                    }, (LogEventResponse e) =>
                    {
                        UnityEngine.Debug.Log("---- Error updating in game status ---- " + e.JSONString);
                    });
            }
        }

        public void RefreshProfile(Action<Profile> success)
        {
            FetchProfiles(
                "playerIds",
                new List<string>() { account.playerId },
                true, false, null,
                (profiles) =>
                {
                    // Assumes the reply holds at least one profile, the one for account.playerId.
                    // This method needs account to be set and passes no error callback.
                    AssignProfile(profiles[0]);
                    success(profiles[0]);
                }, null);
        }

        public void AssignProfile(Profile profile)
        {
            account = profile;
            GameManager.GMInstance.profileCache.AddProfileToCache(profile);
        }

        public void UpdateInGamePresence(GameState gameState)
        {
            if (discordUtility != null)
            {
                discordUtility.UpdateInGamePresence(gameState);
            }
        }

        public void SetPartyMemberCount(int partyMemberCount)
        {
            // lastPartyMemberCount is updated only on success, so after a failed send the same
            // count is sent again on the next call.
            if (partyMemberCount != lastPartyMemberCount)
            {
                (new GameSparks.Api.Requests.LogEventRequest())
                    .SetEventKey("setPartyMemberCount")
                    .SetEventAttribute("count", partyMemberCount)
                    .Send((LogEventResponse s) =>
                    {
                        lastPartyMemberCount = partyMemberCount;
                        if (discordUtility != null)
                        {
                            discordUtility.UpdateActivity(account.status, this);
                        }

                        UnityEngine.Debug.Log("---- Updated Party member count to " + partyMemberCount + "  ----");

                    }, (LogEventResponse e) =>
                    {
                        UnityEngine.Debug.Log("---- Error updating party member count ----");
                    });
            }
        }

        public void DropPlayerFromParty(string userId, Action<bool> completion)
        {
            // completion receives true or false depending on the server reply, and it may be null.
            new GameSparks.Api.Requests.LogEventRequest()
                .SetEventKey("dropPlayer")
                .SetEventAttribute("playerIdToDrop", userId)
                .Send((LogEventResponse s) =>
                {
                    UnityEngine.Debug.Log("---- DROP PLAYER SUCCESS ----");
                    if (completion != null)
                    {
                        completion(true);
                    }
                }, (LogEventResponse e) =>
                {
                    if (completion != null)
                    {
                        completion(false);
                    }
                    UnityEngine.Debug.Log("---- DROP PLAYER ERROR ----");
                });
        }

        private void UpdateFriends(GameSparks.Core.GSEnumerable<ListGameFriendsResponse._Player> updatedFriends)
        {
            // Clear friends that no longer exist
            for (int i = friends.Count - 1; i >= 0; i--)
            {
                Profile oldFriend = friends[i];
                bool friendExists = false;
                foreach (ListGameFriendsResponse._Player updatedFriend in updatedFriends)
                {
                    if (oldFriend.playerId == updatedFriend.Id)
                    {
                        friendExists = true;
                        break;
                    }
                }

                if (!friendExists)
                {
                    friends.RemoveAt(i);
                }
            }

            // Add new friends
            foreach (ListGameFriendsResponse._Player updatedFriend in updatedFriends)
            {
                Profile friend = FriendByUserId(updatedFriend.Id);

                // Friend exists already. Is up to date
                if (friend != null)
                {
                    continue;
                }

                friend = new Profile();

                friends.Add(friend);
            }
        }



        public virtual void TryShowControllerApplet(int maxPlayers)
        {

        }

        /// <summary>
        /// Queues the message on the game's loading event manager; UpdateAuthStatus uses this for
        /// each status.
        /// </summary>
        public void UpdateLoadingScreentext(string msg)
        {
            GameManager.GMInstance.loadingEventManager.QueueMessage(msg);
        }


    }
}

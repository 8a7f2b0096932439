/*
 * Tracks the player's party: a local party made of the controllers on this machine and, once an
 * invitation is sent or accepted, a remote party run through GameSparks challenges and team chat
 * messages. The leader sends party state, matchmaking, heartbeat and status-check messages over
 * team chat, and ReceivedMessage applies them on each member and raises the matching events for
 * the UI. GetActiveParty returns the remote party when one exists and the local party otherwise,
 * and most methods act on that choice. Reset drops the remote party and makes this client leader
 * of its local party again; auth changes, disbanding, leaving and being dropped all end there. The
 * caller's Update loop drives status-check timeouts and sends a pending member status once ping
 * results arrive.
 */
using System;
using GameSparks.Core;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Messages;
using GameSparks.Api.Requests;
using GameSparks.Api.Responses;
using BradeVik.KillerQueenX.Utility;
using Newtonsoft.Json;
using Rewired;
using UnityEngine;
using GameLogic;
using GameLogic.WebService.Model;

namespace BradeVik.KillerQueenX {
    using Profile = GameLogic.Profile;
    /// <summary>
    /// Needs GameManager.GMInstance to exist with its ping utility, platform client and input
    /// manager set before construction, because the constructor reads them and subscribes to their
    /// events.
    /// </summary>
    public class PartyManager {
        public const string RoleSelectionPrefKey = "RoleSelectionControl.PreferredRole";
        public const string StatusInMatch = "In Match";
        public const string StatusCustomMatchLobby = "Custom Match Lobby";
        public const string StatusInParty = "In Party";
        public const string StatusInLobby = "In Lobby";
        public const string NoFriendsErrorTitle = "No Friends Found";

        /// <summary>
        /// The embedded line break makes the detail text wrap onto two lines.
        /// </summary>
        public const string NoFriendsErrorDetail = "Friends will show up after they have \ninstalled and run Killer Queen Black";

        /// <summary>
        /// True whenever there is no remote party, because Reset sets it, and true for the client
        /// that created the remote party. It is false after joining someone else's team. Most
        /// party-wide operations below do nothing unless it is set.
        /// </summary>
        public bool isPartyLeader;
        /// <summary>
        /// AcceptInvitation and DeclineInvitation clear this as soon as they send their request;
        /// they do not wait for the reply.
        /// </summary>
        public bool pendingInvitation;
        public bool isTestAccount;

        /// <summary>
        /// Sent with each invitation. An incoming request-to-join challenge is only considered when
        /// this is non-null and equal to the party id carried in the request.
        /// </summary>
        public string discordPartyId;

        /// <summary>
        /// The last value passed to Update. CheckPartyStatus builds its deadline from this clock,
        /// so both must use the same time base.
        /// </summary>
        private float time;
        /// <summary>
        /// AuthStatusUpdated rebuilds party state only when the new status differs from this one.
        /// </summary>
        private AuthStatus lastAuthStatus;
        private IPlatformClient platformClient;
        private GameManager gameManager;
        private PingUtility pingUtility;
        /// <summary>
        /// Null whenever the client is not in an online party. InRemoteParty, GetActiveParty and
        /// SendMessage all branch on this null check.
        /// </summary>
        private Party remoteParty;
        /// <summary>
        /// Created once by InitializeLocalParty and never set back to null in this class.
        /// </summary>
        private Party localParty;
        /// <summary>
        /// Set when this client must report its status. Update consumes it by starting a ping and
        /// sending the result.
        /// </summary>
        private bool needsStatusUpdate;

        /// <summary>
        /// Seconds added to the current Update time to form a party's status-check deadline.
        /// </summary>
        private const float CheckPartyStatusTimeout = 15f;
        
        /// <summary>
        /// Ids of invitation challenges this leader has sent that have not been answered yet.
        /// DisbandIfPartyEmpty won't leave the party while any remain. Reset and
        /// WithdrawInvitations clear the list, and InitializeTeam sends it to the server.
        /// </summary>
        private List<string> issuedChallengeIds;

        /// <summary>
        /// Short code of the invitation a leader sends; invitees handle it in the
        /// ChallengeIssuedMessage listener.
        /// </summary>
        private const string CHALLENGE_JOIN_GROUP_SHORTCODE = "joinGroup";
        /// <summary>
        /// Short code of the challenge a player sends to ask to join another player's party; see
        /// JoinTeamFromExternalSource.
        /// </summary>
        private const string CHALLENGE_REQUEST_TO_JOIN_SHORTCODE = "requestToJoinParty";

        private const string CHALLENGE_EXTERNAL_PARTY_ID = "externalPartyId";

        /// <summary>
        ///     All players active in game will be in the local and remote parties
        /// </summary>
        public int activePartyMemberCount {
            get {
                // Counts the remote party when one exists, otherwise the local controllers.
                return GetActiveParty().partyCount;
            }
        }

        /// <summary>
        /// Also acts as the "running" flag: null means no send loop. Setting it to null without
        /// stopping the coroutine makes the loop exit on its next pass.
        /// </summary>
        private IEnumerator heartbeatSendEnumerator;
        private const string HeartbeatMessage = "HEARTBEAT";
        private const string ExternalPartyJoinSuccessMessage = "EXTERNAL_JOIN_SUCCESS";
        /// <summary>
        /// Seconds of real time between leader heartbeats.
        /// </summary>
        private const float HeartbeatSendInterval = 5;
        private IEnumerator heartbeatCheckEnumerator;
        /// <summary>
        /// Seconds without a heartbeat before a member treats the party as gone; that is six send
        /// intervals of 5 seconds.
        /// </summary>
        private const float HeartbeatCheckTimeout = 30;
        /// <summary>
        /// Unscaled seconds since the last HEARTBEAT message. The check loop adds to it each frame,
        /// and ReceivedMessage resets it.
        /// </summary>
        private float timeSinceLastHeartbeat = 0f;

        /// <summary>
        /// Each event starts with an empty handler, so it can be raised without a null check even
        /// when nobody subscribed.
        /// </summary>
        public event ReceivedTicketIdToConnectTo OnReceivedTicketIdToConnectTo = (a, b) => { };
        public event FriendPartyStatusChanged OnFriendPartyStatusChanged = a => { };
        public event PartyLeaderStartedMatchmaking OnPartyLeaderStartedMatchmaking = () => { };
        public event PartyLeaderStartedRoleSelect OnPartyLeaderStartedRoleSelect = () => { };
        public event ReceivedPartyInvitation OnReceivedPartyInvitation = a => { };
        public event PartyUpdated OnPartyUpdated = a => { };
        public event MatchFinderStateUpdate OnMatchFinderStateUpdate = (a, b) => { };
        public event ReceivedPartyStatus OnReceivedPartyStatus = a => { };
        public event MatchmakingTicketStatusUpdate OnMatchmakingTicketStatusUpdate = a => { };
        public event ReceivedCustomMatchReady OnReceivedCustomMatchReady = () => { };
        public event ReceivedPartyDisbanded OnReceivedPartyDisbanded = () => { };
        public event PartyError OnPartyError = a => { };
        public event ReturnToMainMenu OnReturnToMainMenu = () => { };
        public event RematchSelectionReceived OnRematchSelectionReceived = a => { };
        
        public event AskToJoinRequestReceived OnReceivedAskToJoinRequest = (a) => { };

        public delegate void ReceivedTicketIdToConnectTo(string ticketId, MatchType matchType);

        public delegate void FriendPartyStatusChanged(Profile friend);

        public delegate void PartyLeaderStartedMatchmaking();

        public delegate void PartyLeaderStartedRoleSelect();

        public delegate void ReceivedPartyInvitation(PartyInvitation invitation);

        public delegate void PartyUpdated(Party party);

        public delegate void MatchFinderStateUpdate(int estimatedTime, FindMatchUI.State state);

        public delegate void ReceivedPartyStatus(bool allReady);

        public delegate void MatchmakingTicketStatusUpdate(GameLogic.WebService.Model.MatchmakingTicketStatusUpdate ticket);

        public delegate void ReceivedCustomMatchReady();

        public delegate void ReceivedPartyDisbanded();

        public delegate void PartyError(string error);

        public delegate void ReturnToMainMenu();

        public delegate void RematchSelectionReceived(bool wantsRematch);

        public delegate void AskToJoinRequestReceived(DiscordUtility.AskToJoinRequest request);
        
        /// <summary>
        /// Serialized as JSON into the challenge message of a request-to-join. The joinGroup
        /// handler reads the same shape to get the inviter's party id.
        /// </summary>
        public struct ChallengeMessage
        {
            public string discordPartyId;
            public int playerCount;
        }
        
        /// <summary>
        /// Order matters: the current auth status is applied before subscribing to later changes,
        /// the local party is built, and the GameSparks listeners are registered last.
        /// </summary>
        public PartyManager() {
            gameManager = GameManager.GMInstance;
            pingUtility = gameManager.pingUtility;
            platformClient = gameManager.platformClient;

            issuedChallengeIds = new List<string>();

            gameManager.inputManager.OnPlayerJoined += OnLocalPlayerJoined;
            gameManager.inputManager.OnPlayerLeft += OnLocalPlayerLeft;
            gameManager.OnLoadSceneComplete += OnLoadSceneComplete;

            // When the current status equals the field's default value, AuthStatusUpdated does
            // nothing. The explicit InitializeLocalParty call below still builds the local party
            // in that case.
            AuthStatusUpdated(platformClient.authStatus);
            platformClient.OnAuthStatusUpdated += AuthStatusUpdated;

            InitializeLocalParty();

            RegisterListeners();
        }

        /// <summary>
        /// Clearing both fields without stopping the coroutines makes each running heartbeat loop
        /// exit at its next null check. The send loop exits after its current wait, the check loop
        /// on the next frame. The Start methods can then begin new loops.
        /// </summary>
        private void OnLoadSceneComplete()
        {
            heartbeatCheckEnumerator = null;
            heartbeatSendEnumerator = null;
        }

        public bool InRemoteParty()
        {
            return remoteParty != null;
        }

        /// <summary>
        /// If in cloud party, return remote party, else call local party
        /// </summary>
        public Party GetActiveParty()
        {
            var party = localParty;
            if (remoteParty != null)
            {
                party = remoteParty;
            }
            return party;
        }

        public void ReceivedAskToJoinRequest(DiscordUtility.AskToJoinRequest request)
        {
            OnReceivedAskToJoinRequest(request);
        }

        /// <summary>
        /// Not limited to the leader. Receivers only act on this message when it comes from the
        /// party leader.
        /// </summary>
        public void NotifyPartyOfRematchSelection(bool wantsRematch)
        {
            if (remoteParty != null)
            {
                var data = new GSRequestData();
                data.AddBoolean("wantsRematch", wantsRematch);
                SendMessage("REMATCH_SELECTION", data);
            }
        }

        /// <summary>
        /// Not limited to the leader. Members end their heartbeats and raise
        /// OnReceivedTicketIdToConnectTo; the match type travels as its int value and is cast back.
        /// </summary>
        public void NotifyPartyOfTicketIdToConnectTo(string ticketId, MatchType matchType) {
            if (remoteParty != null) {
                var data = new GSRequestData();
                data.AddString("ticketId", ticketId);
                data.AddNumber("matchType", (int)matchType);
                SendMessage("JOINED_SERVER", data);
            }
        }

        public void NotifyPartyErrorOccured(string error) {
            if (remoteParty != null && isPartyLeader) {
                var data = new GSRequestData();
                data.AddString("error", error);
                SendMessage("PARTY_ERROR", data);
            }
        }

        public void NotifyPartyReturnToMainMenu() {
            if (remoteParty != null && isPartyLeader) {
                SendMessage("RETURN_TO_MAIN_MENU");
            }
        }
        
        /// <summary>
        /// Sends one withdraw request per outstanding invitation with a 5000 timeout and ignores
        /// the replies. The list is cleared right away, so DisbandIfPartyEmpty no longer waits on
        /// these invitations. Invitees get a ChallengeWithdrawnMessage.
        /// </summary>
        public void WithdrawInvitations()
        {
            if (remoteParty != null && isPartyLeader)
            {
                for (var i = 0; i < issuedChallengeIds.Count; i++) {
                    var id = issuedChallengeIds[i];
                    new WithdrawChallengeRequest()
                        .SetChallengeInstanceId(id)
                        .Send((success) => { },
                            5000);
                }

                issuedChallengeIds.Clear();
            }
        }

        public void NotifyPartyStartedRoleSelect() {
            if (remoteParty != null && isPartyLeader) {
                SendMessage("STARTED_ROLE_SELECT");
            }
        }

        /// <summary>
        /// Besides the three counts, sends the UI's last menu action, or None when no UIManager
        /// exists. Members copy it into their own UI before raising
        /// OnPartyLeaderStartedMatchmaking.
        /// </summary>
        public void NotifyPartyStartedMatchmaking(int estimatedWaitTime, int activeGames, int currentTickets) {
            if (remoteParty != null && isPartyLeader) {
                var data = new GSRequestData();
                data.AddNumber("waitTime", estimatedWaitTime);
                data.AddNumber("activeGames", activeGames);
                data.AddNumber("currentTickets", currentTickets);
                var ui = UIManager.Instance;
                var selection = ui != null ? ui.lastMenuAction : NavItem.Type.None;
                data.AddNumber("menuSelection", (int)selection);
                SendMessage("STARTED_MATCHMAKING", data);
            }
        }

        public void NotifyUserCustomMatchReady(string userId) {
            if (remoteParty != null && isPartyLeader) {
                var data = new GSRequestData();
                data.AddString("userId", userId);
                SendMessage("CUSTOM_MATCH_READY", data);
            }
        }

        public void StartSendingHeartbeat() {
            // Only the leader of a remote party sends heartbeats, and only one send loop runs at a
            // time. UIManager.Instance hosts the coroutine, so it must exist here.
            if (GetActiveParty().isRemoteParty && isPartyLeader && heartbeatSendEnumerator == null) {
                Debug.Log("Heartbeat: Start Sending");
                heartbeatSendEnumerator = SendHeartbeatEnumerator();
                UIManager.Instance.StartCoroutine(heartbeatSendEnumerator);
            }
        }

        private IEnumerator SendHeartbeatEnumerator() {
            // Sends one heartbeat at once and then one every 5 seconds of real time. Because the
            // wait is real time, a paused time scale does not slow the heartbeats.
            while (true) {
                if (heartbeatSendEnumerator == null) {
                    yield break;
                }
                
                SendMessage(HeartbeatMessage);

                yield return new WaitForSecondsRealtime(HeartbeatSendInterval);
            }
        }

        /// <summary>
        /// UIManager.Instance hosts the loop started by StartSendingHeartbeat, so the loop is
        /// stopped there.
        /// </summary>
        public void EndSendingHeartbeat() {
            if (heartbeatSendEnumerator != null) {
                Utility.Logger.Log.Debug("Heartbeat: End Sending");
                UIManager.Instance.StopCoroutine(heartbeatSendEnumerator);
                heartbeatSendEnumerator = null;
            }
        }

        public void StartCheckingHeartbeat() {
            // The member-side counterpart of StartSendingHeartbeat. It runs only for a non-leader
            // in a remote party, and only one check loop at a time.
            if (GetActiveParty().isRemoteParty && !isPartyLeader && heartbeatCheckEnumerator == null) {
                Utility.Logger.Log.Debug("Heartbeat: Start Check");
                heartbeatCheckEnumerator = CheckHeartbeatEnumerator();
                UIManager.Instance.StartCoroutine(heartbeatCheckEnumerator);
            }
        }

        /// <summary>
        /// Adds each frame's unscaled time to timeSinceLastHeartbeat, which a HEARTBEAT message
        /// resets to zero. Once more than 30 seconds pass without one, the party is treated as
        /// disbanded. Example: the leader's client stops sending at t=0; around t=30 the member
        /// shows "Party Disbanded" and returns to its local party.
        /// </summary>
        private IEnumerator CheckHeartbeatEnumerator() {
            while (true) {
                if (heartbeatCheckEnumerator == null) {
                    Utility.Logger.Log.Debug("Hearbeat: Check has null enumerator.  Breaking");
                    yield break;
                }
                
                // The timer and the field are cleared before PartyDisbanded. Its EndHeartbeats
                // call then finds no check loop to stop, and this coroutine ends through its own
                // yield break.
                if (timeSinceLastHeartbeat > HeartbeatCheckTimeout) {
                    timeSinceLastHeartbeat = 0;
                    Utility.Logger.Log.Debug("Heartbeat: Timeout");
                    heartbeatCheckEnumerator = null;
                    PartyDisbanded();
                    yield break;
                }

                // Waits first and then adds the frame's duration, so the added time always covers
                // a frame that has already passed.
                yield return null;
                timeSinceLastHeartbeat += Time.unscaledDeltaTime;
            }
        }

        /// <summary>
        /// Resets the timer as well, so the next check loop starts counting from zero.
        /// </summary>
        private void EndCheckHeartbeat() {
            if (heartbeatCheckEnumerator != null) {
                Utility.Logger.Log.Debug("Heartbeat: End Check");
                GameManager.GMInstance.StopCoroutine(heartbeatCheckEnumerator);
                heartbeatCheckEnumerator = null;
                timeSinceLastHeartbeat = 0;
            }
        }

        /// <summary>
        /// Either half does nothing when its loop isn't running.
        /// </summary>
        public void EndHeartbeats() {
            EndCheckHeartbeat();
            EndSendingHeartbeat();
        }

        /// <summary>
        /// Does nothing if a remote party already exists. Otherwise it makes this client leader,
        /// adds only the account as the leader entry, broadcasts the party, joins the party voice
        /// channel and sets the platform status to Member.
        /// </summary>
        private void CreateRemoteParty() {
            if (remoteParty == null) {
                remoteParty = new Party();
                remoteParty.isRemoteParty = true;
                isPartyLeader = true;
                var profile = GetAccount();
                remoteParty.AddPartyLeader(profile.playerId, profile.displayName, GetPreferredRole());
                NotifyPartyUpdated(remoteParty);
                gameManager.voiceChatManager.ConnectToPartyVoiceChannel(remoteParty);
                platformClient.SetStatus(Profile.Status.Member);
            }
        }

        /// <summary>
        /// Creates the remote party on the first invitation. Returns true once the invite event has
        /// been sent, not when the friend accepts. The challenge id from the reply is recorded so
        /// the party is not disbanded while the invitation is open.
        /// </summary>
        public bool InviteFriendToParty(Profile friend) {
            var valid = false;

            if (CanInviteFriendToParty(friend)) {
                CreateRemoteParty();

                if (isPartyLeader && friend.online) {
                    Debug.Log("Inviting friend to party: " + friend.displayName + " - " + friend.playerId + " - discordPartyId: " + discordPartyId);
                    // The friend is marked Invited before the server answers. The expiry and
                    // decline handlers in RegisterListeners set the status back to Online.
                    UpdateFriendPartyStatus(friend, Profile.Status.Invited);
                    new LogEventRequest()
                        .SetEventKey("invitePlayer")
                        .SetEventAttribute("playerIdToInvite", friend.playerId)
                        .SetEventAttribute("discordPartyId", discordPartyId)
                        .Send(success => {
                            var challengeInstanceId = success.ScriptData.GetString("challengeInstanceId");
                            Debug.Log("ChallengeInstanceId: " + challengeInstanceId);
                            gameManager.notificationManager.ShowNotification("Invite Sent", "You have invited " + friend.displayName + " to join your party", Notification.Type.General, null);
                            issuedChallengeIds.Add(challengeInstanceId);
                        }, failure => { Debug.Log("Failed to send challenge: " + failure.JSONString); });
                    
                    valid = true;
                }
            }

            return valid;
        }

        /// <summary>
        /// Sends a private requestToJoinParty challenge to userId that ends one minute from now.
        /// The message carries the target party id and the number of controllers active here. The
        /// receiving leader checks both before accepting; see RegisterListeners.
        /// </summary>
        public void JoinTeamFromExternalSource(string userId, string discordPartyId)
        {
            ChallengeMessage challengeMessage = new ChallengeMessage();
            challengeMessage.discordPartyId = discordPartyId;
            // The count of active local inputs. For example, two controllers give 2, which the
            // leader passes to CanAddPlayerCount.
            challengeMessage.playerCount = gameManager.inputManager.ActiveInputIds().Count;
            
            Debug.Log($"---- SETTING SCRIPT DATA PARTY ID: {discordPartyId} playerCount: {challengeMessage.playerCount}");
            var createChallengeRequest = new CreateChallengeRequest()
                .SetAccessType("PRIVATE")
                .SetChallengeShortCode(CHALLENGE_REQUEST_TO_JOIN_SHORTCODE)
                .SetSilent(false)
                .SetEndTime(DateTime.Now.AddMinutes(1))
                .SetUsersToChallenge(new List<string> {userId})
                .SetChallengeMessage(JsonConvert.SerializeObject(challengeMessage));
            createChallengeRequest.Send(success => { 
                Debug.Log("PartyManager: Sent requestToJoin Challenge SUCCESS");
            }, error => {
                Debug.Log("PartyManager: Sent requestToJoin Challenge ERROR: " + error.JSONString);
            });
        }

        /// <summary>
        /// Leadership is dropped before the request is sent and restored if it fails. On success
        /// the reply's teamId is used to build the remote party and announce JOINED_TEAM with this
        /// challenge id, so the leader can remove it from its outstanding invitations.
        /// </summary>
        public void AcceptInvitation(PartyInvitation invitation) {
            Debug.Log("---- ACCEPT CHALLENGE: " + invitation.challengeId);
            isPartyLeader = false;
            new AcceptChallengeRequest()
                .SetChallengeInstanceId(invitation.challengeId)
                .Send(response => {
                    this.discordPartyId = invitation.discordPartyId;
                    NotifyPartyLeaderJoinedParty(response.ScriptData.GetString("teamId"), invitation.challengeId);
                }, error => {
                    isPartyLeader = true;
                    Debug.Log("Error accepting challange: " + error.JSONString);
                    OnPartyUpdated(GetActiveParty());
                });
            pendingInvitation = false;
        }

        /// <summary>
        /// Fire-and-forget: no reply handler is given, and the flag is cleared at once.
        /// </summary>
        public void DeclineInvitation(PartyInvitation invitation) {
            new DeclineChallengeRequest()
                .SetChallengeInstanceId(invitation.challengeId)
                .Send(null);
            pendingInvitation = false;
        }

        /// <summary>
        /// Changes the entry for this account and input id in the active party. In a remote party
        /// the change is also sent as UPDATE_ROLE, and every receiver applies it to the sender's
        /// entry. Nothing happens when no matching entry exists.
        /// </summary>
        public void UpdateRole(int inputId, PreferredRole role, bool selected) {
            var party = GetActiveParty();
            var partyMember = party.GetPartyMemberByUserIdInputId(GetAccount().playerId, inputId);
            if (partyMember != null) {
                partyMember.preferredRole = role;
                partyMember.preferredRoleSelected = selected;

                if (party.isRemoteParty) {
                    var data = new GSRequestData();
                    data.AddNumber("inputId", inputId);
                    data.AddNumber("role", (int)role);
                    data.AddBoolean("selected", selected);
                    SendMessage("UPDATE_ROLE", data);
                }

                NotifyPartyUpdated(party);
            }
        }

        /// <summary>
        /// Same as DropPlayer, except that a local controller is only removed from the party and
        /// not from the input manager; OnLocalPlayerLeft uses it after the controller is already
        /// gone. Non-leaders can't drop anyone.
        /// </summary>
        public void DropPlayerFromPartyOnly(string userId, int inputId) {
            if (isPartyLeader) {
                var party = GetActiveParty();
                if (party.isRemoteParty) {
                    DropPlayerRemotely(party, userId);
                } else {
                    party.RemovePartyMember(userId, inputId);
                    NotifyPartyUpdated(party);
                }
            }
        }

        /// <summary>
        /// In a remote party the user is dropped by id and inputId is ignored, which is why callers
        /// such as UserJoinedParty can omit it. In the local party the controller is also dropped
        /// from the input manager.
        /// </summary>
        public void DropPlayer(string userId, int inputId = -1) {
            if (isPartyLeader) {
                var party = GetActiveParty();
                if (party.isRemoteParty) {
                    DropPlayerRemotely(party, userId);
                } else {
                    party.RemovePartyMember(userId, inputId);
                    NotifyPartyUpdated(party);
                    gameManager.inputManager.DropPlayer(inputId);
                }
            }
        }

        /// <summary>
        /// A leader resets its server-side team through InitializeTeam, which calls Reset on
        /// success. A member leaves the team and resets when that succeeds. The platform status
        /// becomes Online at once in every case, even outside a remote party.
        /// </summary>
        public void LeaveParty() {
            if (remoteParty != null) {
                if (isPartyLeader) {
                    InitializeTeam(true);
                } else {
                    SendLeaveTeamRequest();
                }
            }

            gameManager.platformClient.SetStatus(Profile.Status.Online);
        }

        /// <summary>
        /// Calls to this method are compiled only when the DEBUG symbol is defined.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public void AcceptAllRoles() {
            if (isPartyLeader) {
                var party = GetActiveParty();
                foreach (var partyMember in party.partyMembers) {
                    partyMember.preferredRoleSelected = true;
                }

                NotifyPartyUpdated(party);
            }
        }

        public void UnselectRoles() {
            if (isPartyLeader) {
                var party = GetActiveParty();
                foreach (var partyMember in party.partyMembers) {
                    partyMember.preferredRoleSelected = false;
                }

                NotifyPartyUpdated(party);
            }
        }

        public PreferredRole GetPreferredRole() {
            return platformClient.GetPreferredRole();
        }

        public void SetPreferredRole(PreferredRole role) {
            platformClient.SetPreferredRole(role);
        }

        /// <summary>
        /// Leader only, and ignored while a check is already pending (a deadline that isn't zero).
        /// Clears every inMatch flag and the report count, sets the deadline 15 seconds ahead, and
        /// asks the other clients for their status. needsStatusUpdate makes Update gather the
        /// leader's own report. Example: at time 100 the deadline is 115; if statusCount reaches
        /// partyCount before then, ValidatePartyStatus answers, otherwise Update reports false at
        /// 115.
        /// </summary>
        public void CheckPartyStatus() {
            if (isPartyLeader) {
                var party = GetActiveParty();
                if (party.checkStatusTimeout == 0) {
                    // CHECK_STATUS goes out only when another player is in the party; a leader
                    // alone still answers its own check through Update.
                    if (party.isRemoteParty && PartyHasRemoteMembers(party)) {
                        SendMessage("CHECK_STATUS");
                    }

                    foreach (var partyMember in party.partyMembers) {
                        partyMember.inMatch = false;
                    }

                    party.partyLeader.inMatch = false;
                    party.statusCount = 0;
                    party.checkStatusTimeout = time + CheckPartyStatusTimeout;

                    needsStatusUpdate = true;
                }
            } else {
                Debug.LogError("Only the party leader can check status of the party");
            }
        }

        /// <summary>
        /// Clearing the deadline stops Update from reporting a timeout, and ValidatePartyStatus
        /// ignores any reports that arrive afterwards.
        /// </summary>
        public void CancelCheckPartyStatus() {
            if (isPartyLeader) {
                var party = GetActiveParty();
                party.checkStatusTimeout = 0;
            }
        }

        /// <summary>
        /// For a member this is always true, because the leader is another player. For the leader
        /// it is true when any entry belongs to a different player id. A local party always gives
        /// false.
        /// </summary>
        public bool PartyHasRemoteMembers(Party party) {
            if (party.isRemoteParty) {
                if (isPartyLeader) {
                    var localPlayerUserId = GetAccount().playerId;
                    foreach (var partyMember in party.partyMembers) {
                        if (partyMember.playerId != localPlayerUserId) {
                            return true;
                        }
                    }
                } else {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts member entries whose player id differs from this account; a local party gives 0.
        /// </summary>
        public int RemotePartyMemberCount(Party party) {
            var count = 0;
            if (party.isRemoteParty) {
                var localPlayerUserId = GetAccount().playerId;
                foreach (var partyMember in party.partyMembers) {
                    if (partyMember.playerId != localPlayerUserId) {
                        count++;
                    }
                }
            }

            return count;
        }

        public bool PartyMemberIsLocal(PartyMember partyMember) {
            return partyMember.playerId == GetAccount().playerId;
        }

        /// <summary>
        /// Inviting is allowed from a local party, where the first invitation creates a remote
        /// party, and for the leader of a remote party.
        /// </summary>
        public bool CanInviteFriendsToParty() {
            var valid = false;
            if (!GetActiveParty().isRemoteParty || isPartyLeader) {
                valid = true;
            }
            return valid;
        }

        public bool CanInviteFriendToParty(Profile friend) {
            var valid = true;

            if (CanInviteFriendsToParty()) {
                if (!friend.online) {
                    valid = false;
                } else if (friend.inGame) {
                    valid = false;
                }
            }

            return valid;
        }

        /// <summary>
        /// New controllers can join only while the party is local and has fewer than 8 entries. In
        /// a remote party, local joining is closed.
        /// </summary>
        public bool ControllersCanJoin() {
            var canJoin = false;
            var party = GetActiveParty();
            if (party != null) {
                if (!party.isRemoteParty) {
                    if (party.partyCount < 8) {
                        canJoin = true;
                    }
                }
            }

            return canJoin;
        }

        /// <summary>
        /// Called by the owner with its current time, which is stored for CheckPartyStatus. A
        /// pending status check that passes its deadline is reported as not ready, and the deadline
        /// is cleared. A pending status update is handled only while a UIManager exists: a ping
        /// starts, its callback sends the status, and the flag is cleared at once so each request
        /// starts one ping.
        /// </summary>
        public void Update(float time) {
            this.time = time;
            var ui = UIManager.Instance;
            var party = GetActiveParty();
            if (party != null) {
                if (party.checkStatusTimeout != 0f) {
                    if (this.time >= party.checkStatusTimeout) {
                        OnReceivedPartyStatus(false);
                        party.checkStatusTimeout = 0;
                    }
                }

                if (needsStatusUpdate && ui != null) {
                    pingUtility.Start(latencyInfo => {
                        SendMemberStatus(gameManager.inMatch, false, latencyInfo);
                    }, true);

                    needsStatusUpdate = false;
                }
            }
        }

        /// <summary>
        /// On any change of status, the local party is rebuilt for the current account. When
        /// authenticated, the server-side team is then reinitialized; otherwise the party is reset.
        /// The status is stored even when unchanged.
        /// </summary>
        private void AuthStatusUpdated(AuthStatus authStatus) {
            if (lastAuthStatus != authStatus) {
                InitializeLocalParty();
                if (authStatus == AuthStatus.Authed) {
                    InitializeTeam();
                } else if (authStatus != AuthStatus.Authed) {
                    Reset();
                }
            }

            lastAuthStatus = authStatus;
        }

        /// <summary>
        /// Looks only in the local party and returns null when no entry has this input id.
        /// </summary>
        public PartyMember GetPartyMemberFromInputId(int inputId) {
            PartyMember member = null;
            foreach (var partyMember in localParty.partyMembers) {
                for (var i = 0; i < ReInput.players.Players.Count; i++) {
                    var player = ReInput.players.Players[i];
                    if (partyMember.inputId == inputId) {
                        member = partyMember;
                        break;
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Each new controller is added under the account's id and name to the local party, and to
        /// the remote party too when one exists, so both stay in step.
        /// </summary>
        private void OnLocalPlayerJoined(int inputId) {
            var profile = GetAccount();
            localParty.AddPartyMembers(profile.playerId, profile.displayName, new List<int> {inputId}, GetPreferredRole());
            NotifyPartyUpdated(localParty);
            if (remoteParty != null) {
                remoteParty.AddPartyMembers(profile.playerId, profile.displayName, new List<int> {inputId}, GetPreferredRole());
                NotifyPartyUpdated(remoteParty);
            }
        }

        /// <summary>
        /// The controller has already left the input manager, so it is only removed from the party.
        /// The removal happens only when this client is leader.
        /// </summary>
        private void OnLocalPlayerLeft(int inputId) {
            var profile = GetAccount();
            DropPlayerFromPartyOnly(profile.playerId, inputId);
        }

        /// <summary>
        /// Only the leader of a remote party broadcasts the whole party as JSON. Members replace
        /// their remoteParty with it and call back here, and because they are not leader this only
        /// updates the platform member count and raises OnPartyUpdated.
        /// </summary>
        private void NotifyPartyUpdated(Party party) {
            if (party.isRemoteParty && isPartyLeader) {
                var data = new GSRequestData();
                var partyJson = JsonConvert.SerializeObject(party);
                data.AddString("party", partyJson);
                SendMessage("PARTY_UPDATED", data);
            }

            platformClient.SetPartyMemberCount(party.partyCount);
            OnPartyUpdated(party);
        }

        /// <summary>
        /// Creates the local party once and adds a leader entry if there is none. Every existing
        /// entry is then given the current account's id and name, so after a sign-in change all
        /// local controllers belong to the new account. When the account is null the entries stay
        /// as they are. Reset then drops any remote party.
        /// </summary>
        public void InitializeLocalParty() {
            var profile = GetAccount();
            if (localParty == null) {
                localParty = new Party();
            }

            if (profile != null) {
                if (localParty.partyLeader == null) {
                    localParty.AddPartyLeader(profile.playerId, profile.displayName, GetPreferredRole());
                }

                foreach (var partyMember in localParty.partyMembers) {
                    partyMember.playerId = profile.playerId;
                    partyMember.displayName = profile.displayName;
                }
            }

            Reset();
            NotifyPartyUpdated(localParty);
        }

        private IPlatformClient GetPlatformClient() {
            return gameManager.platformClient;
        }

        private Profile GetAccount() {
            return GetPlatformClient().GetAccount();
        }

        /// <summary>
        /// Hooks the GameSparks message listeners. ChallengeIssuedMessage and ScriptMessage
        /// handlers are added with +=, while the expired, withdrawn, declined and team chat
        /// handlers are assigned and replace any earlier handler.
        /// </summary>
        private void RegisterListeners() {
            ChallengeIssuedMessage.Listener += message =>
            {
                Debug.Log("PartyManager: ChallengeIssuedMessage received shortcode: " + message.Challenge.ShortCode);
                Debug.Log("PartyManager: Before Deserialize Message");
                // Another player asks to join this party. The request is accepted only when its
                // party id matches ours and there are enough free slots for its controllers. On
                // acceptance EXTERNAL_JOIN_SUCCESS is sent over team chat with the team id and the
                // requester's id, and the requester joins from ReceivedMessage.
                if (message.Challenge.ShortCode == CHALLENGE_REQUEST_TO_JOIN_SHORTCODE)
                {
                    ChallengeMessage challengeMessage = JsonConvert.DeserializeObject<ChallengeMessage>(message.Message);
                    Debug.Log($"PartyManager: ChallengeIssuedMessage Listener REQUEST TO JOIN FROM MESSAGE: {message.Message}");

                    if (discordPartyId != null && challengeMessage.discordPartyId == discordPartyId)
                    {
                        // Ensures there is a remote party to count free slots against; does
                        // nothing if one already exists.
                        CreateRemoteParty();

                        if (remoteParty.CanAddPlayerCount(challengeMessage.playerCount))
                        {
                            new AcceptChallengeRequest()
                                .SetChallengeInstanceId(message.Challenge.ChallengeId)
                                .Send(response => {
                                    // Leadership is set again once the accept succeeds, since this
                                    // client owns the team the requester joins.
                                    isPartyLeader = true;
                                    Debug.Log("---- ACCEPT DISCORD CHALLENGE SUCCESS, Sending message");
                                    var data = new GSRequestData();
                                    data.AddString("teamId", response.ScriptData.GetString("teamId"));
                                    data.AddString("userId", message.Challenge.Challenger.Id);
                                    data.AddString("discordPartyId", discordPartyId);
                                    SendMessage(ExternalPartyJoinSuccessMessage, data);
                                }, error => {
                                    Debug.Log("Error accepting challange: " + error.JSONString);
                                    OnPartyUpdated(GetActiveParty());
                                });
                        }
                        else
                        {
                            // Not enough room: the challenge is declined and this leader is told.
                            // The requester receives the decline in the ChallengeDeclinedMessage
                            // handler.
                            new DeclineChallengeRequest()
                                .SetChallengeInstanceId(message.Challenge.ChallengeId)
                                .Send(response => {
                                    Debug.Log("PartyManager: Decline Request to Join Group Success");
                                    gameManager.notificationManager.ShowNotification("Unable to Add to Party", $"Not enough open slots to join {gameManager.stringSanitizer.SanitizeString(message.Challenge.Challenger.Name)}", Notification.Type.General, null);
                                }, error => {
                                    Debug.Log("PartyManager: Decline Request to Join Group Error");
                                });
                        }
                    } else {
                        Debug.Log("---- PARTY ID DID NOT MACH");
                    }
                }
                else if (message.Challenge.ShortCode == CHALLENGE_JOIN_GROUP_SHORTCODE)
                {
                    // An invitation from another leader. The team id comes from ScriptData and the
                    // party id from the JSON message. It is ignored while already in a remote
                    // party or in a match, and it is accepted without asking when the
                    // autoAcceptInvites cvar is set.
                    var groupTeamId = message.ScriptData.GetString("groupTeamId");
                    ChallengeMessage challengeMessage = JsonConvert.DeserializeObject<ChallengeMessage>(message.Message);
                    var party = new PartyInvitation(groupTeamId, message.Challenge.ChallengeId, message.Challenge.Challenger.Name, challengeMessage.discordPartyId);
                    if (!GetActiveParty().isRemoteParty && !gameManager.inMatch) {
                        if (gameManager.cvars.autoAcceptInvites) {
                            AcceptInvitation(party);
                        } else {
                            OnReceivedPartyInvitation(party);
                        }
                    }
                }
                else if(message.Challenge.ShortCode == "inviteLBFriend")
                {
                    // A friend request: the friends list is refreshed and an invitation
                    // notification is shown with the sanitized sender profile attached.
                    platformClient.RefreshFriendsList();
                    var profile = JsonConvert.DeserializeObject<Profile>(message.Message);
                    profile.Sanitize(gameManager.stringSanitizer);
                    gameManager.notificationManager.ShowNotification(gameManager.stringSanitizer.SanitizeString(message.Challenge.Challenger.Name), "New friend request", Notification.Type.Invitation, profile);
                }
            };

            ChallengeExpiredMessage.Listener = message => {
                // An expired invitation lets the leader mark each invitee as online again. Its id
                // is removed from the list, so DisbandIfPartyEmpty no longer counts that
                // invitation.
                if (isPartyLeader) {
                    var userId = GetAccount().playerId;
                    foreach (var challenged in message.Challenge.Challenged) {
                        if (userId != challenged.Id) {
                            var profile = platformClient.FriendByUserId(challenged.Id);
                            // FriendByUserId may return null, as in the declined handler below.
                            if (profile != null) {
                                UpdateFriendPartyStatus(profile, Profile.Status.Online);
                                DisplayInviteExpiredPartyNotification(profile.displayName);
                            }
                        }
                    }

                    RemoveIssuedChallengeId(message.Challenge.ChallengeId);
                    DisbandIfPartyEmpty();
                } else {
                    // A member only closes the current overlay, and only when a UI exists.
                    var ui = UIManager.Instance;
                    if (ui != null) {
                        ui.CloseOverlay(false);
                    }
                }
            };

            ChallengeWithdrawnMessage.Listener = message => {
                // Shown to an invitee when the leader withdraws its invitation.
                // DisbandIfPartyEmpty here only acts if this client also leads a remote party.
                GameManager.GMInstance.notificationManager.ShowNotification("Party Disbanded", "The group leader has disbanded the party", Notification.Type.General, null);
                
                var ui = UIManager.Instance;
                if (ui != null) {
                    ui.CloseOverlay(false);
                }
                
                DisbandIfPartyEmpty();
            };

            ChallengeDeclinedMessage.Listener = message => {
                Debug.Log("Challenge declined!: " + message.Challenge.ShortCode);
                
                // A declined party invitation is handled like an expired one: the invitee goes
                // back to Online, its challenge id is dropped, and the party may be left.
                if (message.Challenge.ShortCode == CHALLENGE_JOIN_GROUP_SHORTCODE)
                {
                    foreach (var declined in message.Challenge.Declined)
                    {
                        var profile = platformClient.FriendByUserId(declined.Id);
                        if (profile != null)
                        {
                            UpdateFriendPartyStatus(profile, Profile.Status.Online);
                            DisplayInviteExpiredPartyNotification(profile.displayName);
                        }
                    }

                    RemoveIssuedChallengeId(message.Challenge.ChallengeId);
                    DisbandIfPartyEmpty();
                }
                else if (message.Challenge.ShortCode == CHALLENGE_REQUEST_TO_JOIN_SHORTCODE)
                {
                    Debug.Log("Challenge declined FOR REQUEST TO JOIN");
                    gameManager.notificationManager.ShowNotification("Unable to Join Party", "Not enough open slots to join", Notification.Type.General, null);
                }
            };

            // Every team chat message goes through ReceivedMessage.
            TeamChatMessage.Listener = ReceivedMessage;
            ScriptMessage.Listener += GameSparksScriptListener;
        }

        /// <summary>
        /// The null check matters because a join through EXTERNAL_JOIN_SUCCESS announces
        /// JOINED_TEAM without a challenge id.
        /// </summary>
        private void RemoveIssuedChallengeId(string challengeId) {
            if (challengeId != null) {
                issuedChallengeIds.Remove(challengeId);
            }
        }

        /// <summary>
        /// Handles server script messages by their ExtCode; codes not listed here are ignored.
        /// </summary>
        private void GameSparksScriptListener(ScriptMessage message) {
            switch (message.ExtCode) {
                case "matchmakingTicketStatusUpdate":
                    var status = JsonConvert.DeserializeObject<GameLogic.WebService.Model.MatchmakingTicketStatusUpdate>(message.Data.JSON);
                    OnMatchmakingTicketStatusUpdate(status);
                    break;
                
                case "liquidFriendRequestAccepted":
                    platformClient.RefreshFriendsList();
                    var profile = JsonConvert.DeserializeObject<Profile>(message.Data.JSON);
                    profile.Sanitize(gameManager.stringSanitizer);
                    gameManager.notificationManager.ShowNotification(profile.displayName, "And you are now friends", Notification.Type.FriendAdded, profile);
                    break;
                case "removedAsBradeVikFriend":
                    platformClient.RefreshFriendsList();
                    break;
            }
        }

        /// <summary>
        /// Runs after each status report and acts once, when a check is pending and statusCount has
        /// reached partyCount; clearing the deadline stops Update from also reporting a timeout.
        /// With no preferred regions and no region where every member is within 150 ms, the user is
        /// asked to pick a region; choosing one reports ready and cancelling reports not ready.
        /// Example: two entries, two reports, so 2 == 2 triggers this.
        /// </summary>
        private void ValidatePartyStatus(Party party) {
            if (party.checkStatusTimeout != 0 && party.statusCount == party.partyCount) {
                party.checkStatusTimeout = 0;
                if (RegionManager.GetPreferredRegions().Count == 0 && !PlayersInRegionThatMeetsLatencyRequirements(party)) {
                    var ui = UIManager.Instance;
                    if (ui != null) {
                        ui.ShowRegionSelect(region => {
                            if (region != null) {
                                SetLatencyInfoUsingPreferredRegions(party);
                                OnReceivedPartyStatus(true);
                            } else {
                                OnReceivedPartyStatus(false);
                            }
                        });
                    } else {
                        // Without a UI no region can be chosen, so the party is reported as not
                        // ready.
                        OnReceivedPartyStatus(false);
                    }
                } else {
                    SetLatencyInfoUsingPreferredRegions(party);
                    OnReceivedPartyStatus(true);
                }
            }
        }

        /// <summary>
        /// Replaces each member's latency list with one entry per preferred region. A missing value
        /// or one above 150 ms is stored as 150. Example: measured 80 stays 80, measured 220
        /// becomes 150, and none becomes 150. With no preferred regions nothing changes.
        /// </summary>
        private static void SetLatencyInfoUsingPreferredRegions(Party party) {
            var preferredRegions = RegionManager.GetPreferredRegions();
            if (preferredRegions.Count > 0) {
                for (var i = 0; i < party.partyMembers.Count; i++) {
                    var filteredLatencyInfo = new List<LatencyInfo>();
                    var partyMember = party.partyMembers[i];
                    foreach (var region in preferredRegions) {
                        var latencyInfo = partyMember.GetLatencyInfoForRegion(region);
                        if (latencyInfo == null || latencyInfo.latencyInMS > 150) {
                            filteredLatencyInfo.Add(new LatencyInfo(region.region, 150));
                        } else {
                            filteredLatencyInfo.Add(latencyInfo);
                        }
                    }

                    partyMember.SetLatencyInfo(filteredLatencyInfo);
                }
            }
        }

        /// <summary>
        /// Not limited to the leader; SendMessage does nothing without a remote party. Members
        /// raise OnMatchFinderStateUpdate with these values.
        /// </summary>
        public void SendMatchFinderState(int estimatedTime, FindMatchUI.State state) {
            var data = new GSRequestData();
            data.AddNumber("estimatedTime", estimatedTime);
            data.AddNumber("state", (int)state);
            SendMessage("MATCH_FINDER_STATE_UPDATE", data);
        }

        /// <summary>
        /// Returns the highest latency any member has for the region. It returns Int32.MaxValue as
        /// soon as one member has no value, so that region can never pass the 150 ms test. An empty
        /// member list gives 0.
        /// </summary>
        private static int MaxLatencyForRegion(Party party, GameLogic.Utility.RegionEndpoint region) {
            var maxLatencyMS = 0;
            foreach (var partyMember in party.partyMembers) {
                var latencyInfo = partyMember.GetLatencyInfoForRegion(region);
                if (latencyInfo != null) {
                    if (latencyInfo.latencyInMS > maxLatencyMS) {
                        maxLatencyMS = latencyInfo.latencyInMS;
                    }
                } else {
                    maxLatencyMS = Int32.MaxValue;
                    break;
                }
            }

            return maxLatencyMS;
        }

        /// <summary>
        /// True when at least one known endpoint has every member measured at 150 ms or less.
        /// </summary>
        private static bool PlayersInRegionThatMeetsLatencyRequirements(Party party) {
            var regions = GameLogic.Utility.RegionEndpoints.GetEndpoints();
            foreach (var regionEndpoint in regions) {
                if (MaxLatencyForRegion(party, regionEndpoint) <= 150) {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every party message goes as team chat JSON to the remote party's team, with its type
        /// stored under "messageType" in the given data. Without a remote party nothing is sent,
        /// and the send result is ignored.
        /// </summary>
        private void SendMessage(string messageType, GSRequestData data = null) {
            if (remoteParty != null) {
                Debug.Log(" --- SENDING MESSAGE --- " + messageType);

                if (data == null) {
                    data = new GSRequestData();
                }

                data.AddString("messageType", messageType);
                new SendTeamChatMessageRequest()
                    .SetTeamId(remoteParty.teamId)
                    .SetMessage(data.JSON)
                    .Send(sendMsgSuccess => { });
            }
        }

        /// <summary>
        /// Messages from this account's own id are skipped. Leader and member handle different
        /// message types, and both then apply UPDATE_ROLE at the end.
        /// </summary>
        private void ReceivedMessage(TeamChatMessage message) {
            var profile = GetAccount();
            if (profile != null && message.FromId != profile.playerId) {
                var data = new GSRequestData(message.Message);
                var messageType = data.GetString("messageType");
                Debug.Log($" --- RECEIVED MESSAGE --- {messageType}");
                Debug.Log($"---- IS PARTY LEADER: {isPartyLeader}");
                if (isPartyLeader) {
                    // The requester is still leader of its own local party when this arrives, so
                    // it is handled in the leader branch. Only the client whose id matches userId
                    // becomes a member and joins the team, with no challenge id to report.
                    if (messageType == ExternalPartyJoinSuccessMessage)
                    {
                        var userId = data.GetString("userId");
                        var teamId = data.GetString("teamId");
                        var discordPartyId = data.GetString("discordPartyId");
                        Debug.Log($"---- RECEIVED EXTERNAL SUCCESS MESSAGE: {userId} vs account ID: {profile.playerId}");
                        if (userId == profile.playerId)
                        {
                            isPartyLeader = false;
                            this.discordPartyId = discordPartyId;

                            NotifyPartyLeaderJoinedParty(teamId, null);
                        }
                    }
                    else if (messageType == "JOINED_TEAM") {
                        var challengeId = data.GetString("challengeId");
                        RemoveIssuedChallengeId(challengeId);

                        var profileId = message.FromId;
                        var displayName = data.GetString("displayName");
                        var inputIds = data.GetIntList("inputIds");
                        var role = (PreferredRole)data.GetInt("role").Value;

                        if (gameManager.AcceptingPlayerInvites()) {
                            UserJoinedParty(profileId, displayName, inputIds, role);
                            DisplayJoinedPartyNotification(displayName);
                        } else {
                            Debug.Log("---- DROPPING PLAYER DUE TO BEING IN MATCH");
                            platformClient.DropPlayerFromParty(profileId);
                        }
                    }
                    else if (messageType == "LEFT_TEAM") {
                        UserLeftParty(message.FromId);
                    }
                    else if (messageType == "MEMBER_STATUS") {
                        var inMatch = data.GetBoolean("inMatch") ?? false;
                        var latencyInfo = new List<LatencyInfo>();
                        foreach (var gsData in data.GetGSDataList("latencyInfo")) {
                            var info = new LatencyInfo(gsData.GetString("region"), gsData.GetInt("latencyInMS").Value);
                            latencyInfo.Add(info);
                        }

                        ReceiveMemberStatus(message.FromId, inMatch, latencyInfo);
                    }
                } else {
                    if (messageType == HeartbeatMessage) {
                        // Resets the timer that CheckHeartbeatEnumerator compares against its 30
                        // second timeout.
                        timeSinceLastHeartbeat = 0;
                    } else if ("JOINED_SERVER" == messageType) {
                        var ticketId = data.GetString("ticketId");
                        var matchType = data.GetInt("matchType");
                        // The match server takes over, so heartbeats stop before the listener
                        // connects.
                        EndHeartbeats();
                        OnReceivedTicketIdToConnectTo(ticketId, (MatchType)matchType.Value);
                    } else if ("JOINED_TEAM" == messageType) {
                        var displayName = data.GetString("displayName");
                        DisplayJoinedPartyNotification(displayName);
                    } else if ("STARTED_MATCHMAKING" == messageType) {
                        // Copies the leader's wait estimate and counts into remoteParty; a missing
                        // wait time becomes 0.
                        var waitTime = data.GetInt("waitTime");
                        if (waitTime != null)
                        {
                            remoteParty.estimatedWaitTime = waitTime.Value;
                        }
                        else
                        {
                            remoteParty.estimatedWaitTime = 0;
                        }
                        
                        var activeGames = data.GetInt("activeGames");
                        if (waitTime != null)
                        {
                            remoteParty.activeGames = activeGames.Value;
                        }
                        else
                        {
                            remoteParty.activeGames = 0;
                        }
                        
                        var currentTickets = data.GetInt("currentTickets");
                        if (waitTime != null)
                        {
                            remoteParty.currentTickets = currentTickets.Value;
                        }
                        else
                        {
                            remoteParty.currentTickets = 0;
                        }

                        var ui = UIManager.Instance;
                        if (ui != null) {
                            // Mirrors the leader's last menu action so the member's UI follows it.
                            ui.lastMenuAction = (NavItem.Type)data.GetInt("menuSelection").Value;
                        }

                        OnPartyLeaderStartedMatchmaking();
                    } else if ("STARTED_ROLE_SELECT" == messageType) {
                        OnPartyLeaderStartedRoleSelect();
                    } else if ("PARTY_UPDATED" == messageType) {
                        // The leader's copy replaces the whole remote party, then is re-raised
                        // locally without being re-broadcast, since this client is not leader.
                        var party = JsonConvert.DeserializeObject<Party>(data.GetString("party"));
                        remoteParty = party;
                        NotifyPartyUpdated(remoteParty);
                    } else if ("MATCH_FINDER_STATE_UPDATE" == messageType) {
                        var estimatedTime = data.GetInt("estimatedTime").Value;
                        var state = (FindMatchUI.State)data.GetInt("state").Value;
                        OnMatchFinderStateUpdate(estimatedTime, state);
                    } else if ("LEFT_TEAM" == messageType) {
                        // The leader leaving ends the party for this member; any other player
                        // leaving only shows a notice.
                        if (InRemoteParty()) {
                            if (message.FromId == remoteParty.partyLeader.playerId) {
                                Utility.Logger.Log.Debug("--- PartyDisband from LEFT_TEAM");
                                PartyDisbanded();
                            } else {
                                DisplayLeftPartyNotification(message.FromId);
                            }
                        }
                    } else if ("DROP_PLAYER" == messageType) {
                        var userId = data.GetString("userId");
                        // Acts only when this account is the target and the team id starts with
                        // the sender's id; the member then returns to its local party.
                        if (userId == profile.playerId && remoteParty.teamId.StartsWith(message.FromId)) {
                            gameManager.notificationManager.ShowNotification("Removed from Party", "You were removed from the party", Notification.Type.General, null);
                            Reset();
                        }
                    } else if ("PARTY_ERROR" == messageType) {
                        OnPartyError(data.GetString("error"));
                    } else if ("RETURN_TO_MAIN_MENU" == messageType) {
                        OnReturnToMainMenu();
                    } else if ("CHECK_STATUS" == messageType) {
                        // A member in a match that isn't in Live mode answers at once with no
                        // latency data. Otherwise it sets needsStatusUpdate, when the
                        // respondToCheckStatus cvar allows, so Update pings before reporting.
                        var accept = true;
                        if (gameManager.inMatch) {
                            var client = gameManager.currentClient;
                            if (client != null) {
                                if (client.gameLogic.gameState.gameMode != GameState.GameMode.Live) {
                                    accept = false;
                                }
                            }
                        }

                        if (accept) {
                            if (gameManager.cvars.respondToCheckStatus) {
                                needsStatusUpdate = true;
                            }
                        } else {
                            SendMemberStatus(gameManager.inMatch, true, new List<LatencyInfo>());
                        }
                    } else if ("CUSTOM_MATCH_READY" == messageType) {
                        // Honoured only from the party leader and only when addressed to this
                        // account; heartbeats stop before the listener runs.
                        if (message.FromId == remoteParty.partyLeader.playerId) {
                            var userId = data.GetString("userId");
                            if (userId == profile.playerId) {
                                EndHeartbeats();
                                OnReceivedCustomMatchReady();
                            }
                        }
                    } else if ("REMATCH_SELECTION" == messageType) {
                        // Only the leader's rematch choice is passed on; a missing value is
                        // ignored.
                        if (message.FromId == remoteParty.partyLeader.playerId) {
                            var wantsRematch = data.GetBoolean("wantsRematch");
                            if (wantsRematch != null) {
                                OnRematchSelectionReceived(wantsRematch.Value);
                            }
                        }
                    }
                }

                // Applied by leader and members alike to the sender's entry. When the leader
                // applies it, NotifyPartyUpdated broadcasts the whole party again.
                if (messageType == "UPDATE_ROLE") {
                    var inputId = data.GetInt("inputId");
                    var role = data.GetInt("role");
                    var selected = data.GetBoolean("selected");
                    if (inputId != null && role != null && selected != null) {
                        var partyMember = remoteParty.GetPartyMemberByUserIdInputId(message.FromId, inputId.Value);
                        if (partyMember != null) {
                            partyMember.preferredRole = (PreferredRole)role.Value;
                            partyMember.preferredRoleSelected = selected.Value;
                            NotifyPartyUpdated(remoteParty);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reached on a heartbeat timeout or when the leader leaves the team. Status returns to
        /// Online, heartbeats stop, and the client goes back to its local party before listeners
        /// are told.
        /// </summary>
        private void PartyDisbanded()
        {
            GameManager.GMInstance.notificationManager.ShowNotification("Party Disbanded", "The group leader has disbanded the party", Notification.Type.General, null);
            platformClient.SetStatus(Profile.Status.Online);
            EndHeartbeats();
            Reset();
            OnReceivedPartyDisbanded();
        }

        /// <summary>
        /// The send may wait for a scene, so it runs as a coroutine on the game manager.
        /// </summary>
        private void SendMemberStatus(bool inMatch, bool immediate, List<LatencyInfo> latencyInfo) {
            gameManager.StartCoroutine(SendMemberStatusAsync(inMatch, immediate, latencyInfo));
        }

        /// <summary>
        /// Unless immediate, waits until levelId equals 9 and no scene is loading, giving up
        /// silently after about 20 seconds of frame time. The leader then records its own status
        /// directly, while a member sends MEMBER_STATUS to the leader.
        /// </summary>
        IEnumerator SendMemberStatusAsync(bool inMatch, bool immediate, List<LatencyInfo> latencyInfo) {
            if (!immediate) {
                var timeout = 20f;
                while (gameManager.levelId != 9 || gameManager.loadingScene) {
                    if (timeout >= 0f) {
                        timeout -= Time.deltaTime;
                        yield return null;
                    } else {
                        Debug.Log("----- SENDING MEMBER STATUS TIMEOUT");
                        yield break;
                    }
                }
            }

            if (GetActiveParty() != null) {
                if (isPartyLeader) {
                    ReceiveMemberStatus(platformClient.GetAccount().playerId, inMatch, latencyInfo);
                } else {
                    var data = new GSRequestData();
                    data.AddBoolean("inMatch", gameManager.inMatch);
                    var infoData = new List<GSData>();
                    foreach (var info in latencyInfo) {
                        var infoDatum = new GSData();
                        infoDatum.BaseData["region"] = info.region;
                        infoDatum.BaseData["latencyInMS"] = info.latencyInMS;
                        infoData.Add(infoDatum);
                    }

                    data.AddObjectList("latencyInfo", infoData);
                    SendMessage("MEMBER_STATUS", data);
                }
            }
        }

        /// <summary>
        /// Updates every entry of the user and counts one report per entry, so a player with three
        /// controllers adds 3 toward partyCount. For example, a party of one leader entry and three
        /// entries of a member is complete after both clients report. The complete check is then
        /// tried.
        /// </summary>
        private void ReceiveMemberStatus(string userId, bool inMatch, List<LatencyInfo> latencyInfo) {
            var party = GetActiveParty();
            if (party != null) {
                var partyMembers = party.GetPartyMembersByUserId(userId);
                foreach (var partyMember in partyMembers) {
                    partyMember.inMatch = inMatch;
                    partyMember.SetLatencyInfo(latencyInfo);
                    party.statusCount++;
                }

                ValidatePartyStatus(party);
            }
        }

        /// <summary>
        /// Called when this client joins another player's team. A bare remote party holding only
        /// the team id is set up first, because SendMessage needs remoteParty and its teamId.
        /// JOINED_TEAM then announces this account's controllers and role, and the leader's
        /// PARTY_UPDATED reply replaces the bare party.
        /// </summary>
        private void NotifyPartyLeaderJoinedParty(string teamId, string challengeId) {
            Debug.Log("---- JOINED TEAM");

            remoteParty = new Party();
            remoteParty.isRemoteParty = true;
            remoteParty.teamId = teamId;
            var profile = GetAccount();
            var data = new GSRequestData();
            data.AddString("displayName", profile.displayName);
            data.AddString("challengeId", challengeId);
            data.AddNumberList("inputIds", gameManager.inputManager.ActiveInputIds());
            data.AddNumber("role", (int)GetPreferredRole());
            SendMessage("JOINED_TEAM", data);
            gameManager.voiceChatManager.ConnectToPartyVoiceChannel(remoteParty);
            gameManager.notificationManager.ShowNotification("Party", "You have joined the party", Notification.Type.General, null);
            gameManager.platformClient.SetStatus(Profile.Status.Member);
        }

        /// <summary>
        /// The client resets to its local party only if leaving succeeds; on error it stays in the
        /// remote party.
        /// </summary>
        private void SendLeaveTeamRequest() {
            new LeaveTeamRequest()
                .SetTeamId(remoteParty.teamId)
                .Send(
                    success => { LeftTeam(); },
                    error => { Debug.Log("---- JOIN TEAM FAILED"); }
                );
        }

        private void LeftTeam() {
            Debug.Log("Left team");

            Reset();
        }

        /// <summary>
        /// Leader side. If the joining player's controllers fit, they are added, broadcast, and the
        /// friend is marked Member; otherwise the player is dropped by id. A join that arrives
        /// after the remote party is gone is also dropped.
        /// </summary>
        private void UserJoinedParty(string userId, string displayName, List<int> inputIds, PreferredRole role) {
            if (remoteParty != null) {
                var userJoinedParty = false;

                if (remoteParty.CanAddPlayerCount(inputIds.Count)) {
                    Debug.Log("User joined party: " + userId);
                    remoteParty.AddPartyMembers(userId, displayName, inputIds, role);
                    NotifyPartyUpdated(remoteParty);
                    userJoinedParty = true;
                } else {
                    Debug.Log("Can't add " + displayName);
                    DropPlayer(userId);
                }

                if (userJoinedParty) {
                    var profile = platformClient.FriendByUserId(userId);
                    if (profile != null) {
                        UpdateFriendPartyStatus(profile, Profile.Status.Member);
                    }
                }
            } else {
                Debug.Log("User accepted invitation after disbanding party. Dropping...");
                DropPlayer(userId);
            }
        }

        /// <summary>
        /// Changes the shared profile object in place and then raises OnFriendPartyStatusChanged.
        /// </summary>
        private void UpdateFriendPartyStatus(Profile friend, Profile.Status status) {
            friend.status = status;
            OnFriendPartyStatusChanged(friend);
        }

        /// <summary>
        /// Sets the friend back to Online when it is in the friends list; otherwise the notice
        /// names "Player". All of the player's entries are removed, the party may be left, and the
        /// updated party is broadcast.
        /// </summary>
        private void UserLeftParty(string userId) {
            if (remoteParty != null) {
                var profile = platformClient.FriendByUserId(userId);
                if (profile != null) {
                    UpdateFriendPartyStatus(profile, Profile.Status.Online);
                } else {
                    Debug.LogError("This friend does not exist in our friends list!");
                }

                DisplayLeftPartyNotification(profile);
                remoteParty.RemovePartyMembers(userId);
                DisbandIfPartyEmpty();
                NotifyPartyUpdated(remoteParty);
            }
        }

        private void DisbandIfPartyEmpty() {
            if (remoteParty != null) {
                if (isPartyLeader) {
                    // Leaves only when exactly one entry remains and no invitation is outstanding,
                    // so a leader waiting on an answer keeps the party.
                    if (remoteParty.partyCount == 1 && issuedChallengeIds.Count == 0) {
                        LeaveParty();
                    }
                }
            }
        }

        /// <summary>
        /// The Dropping state keeps a second drop request from going out while one is pending.
        /// Success removes the player through UserLeftParty; failure returns the entry to Normal so
        /// it can be dropped again.
        /// </summary>
        private void DropPlayerRemotely(Party party, string userId) {
            Debug.Log("---- DROP PLAYER REMOTELY");
            var drop = false;
            var partyMember = party.GetPartyMemberByUserIdInputId(userId, 0); // there is a single party member when in cloud party
            if (partyMember != null) {
                if (partyMember.state == PartyMember.State.Normal) {
                    drop = true;
                    partyMember.state = PartyMember.State.Dropping;
                }

                if (drop) {
                    platformClient.DropPlayerFromParty(userId, success => {
                        if (success) {
                            Debug.Log("--- DROP PLAYER REMOTELY SUCCESS");
                            UserLeftParty(userId);
                        } else {
                            // The entry is looked up again because it may have been removed while
                            // the request was pending.
                            var droppingMember = party.GetPartyMemberByUserIdInputId(userId, 0);
                            if (droppingMember != null) {
                                if (droppingMember.state == PartyMember.State.Dropping) {
                                    droppingMember.state = PartyMember.State.Normal;
                                }
                            }
                        }
                    });
                }
            }
        }

        /// <summary>
        /// The name is sanitized before display. The accept sound plays only when voice chat is
        /// disabled.
        /// </summary>
        private void DisplayJoinedPartyNotification(string displayName) {
            var sanitized = gameManager.stringSanitizer.SanitizeString(displayName);
            gameManager.notificationManager.ShowNotification($"{sanitized} Joined", $"{sanitized} has joined your party", Notification.Type.General, null);

            if (!gameManager.voiceChatManager.enabled) {
                SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendAccept));
            }
        }

        /// <summary>
        /// Used for both expired and declined invitations, and always plays the decline sound.
        /// </summary>
        private void DisplayInviteExpiredPartyNotification(string displayName) {
            gameManager.notificationManager.ShowNotification($"{displayName} Unavilable",
                $"{displayName} invite has been cancelled.", Notification.Type.General, null);

            SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendDecline));
        }

        private void DisplayLeftPartyNotification(string userId) {
            var profile = platformClient.FriendByUserId(userId);
            DisplayLeftPartyNotification(profile);
        }

        /// <summary>
        /// A null profile, such as a player missing from the friends list, is shown as "Player".
        /// </summary>
        private void DisplayLeftPartyNotification(Profile friend) {
            string name = null;
            if (friend != null) {
                name = friend.displayName;
            } else
            {
                name = "Player";
            }

            var leftTitle = name + " Left";
            var leftDetail = name + " has left the party";
            gameManager.notificationManager.ShowNotification(leftTitle, leftDetail, Notification.Type.General, null);
        }

        /// <summary>
        /// After this call there is no remote party, this client leads its local party, any pending
        /// status request is dropped, voice chat leaves the party channel, and all outstanding
        /// invitation ids are forgotten. The id list is cleared even when localParty is null.
        /// </summary>
        private void Reset() {
            var party = GetActiveParty();
            // Reset drops the remote party, so a status check still pending on it is carried to
            // the local party with a tiny positive timeout rather than zero; the next Update then
            // sees time past it and reports the party as not ready instead of leaving the listener
            // waiting.
            if (party != null && party.checkStatusTimeout > 0 && localParty != null) {
                localParty.checkStatusTimeout = 0.1f;
            }

            if (localParty != null) {
                remoteParty = null;
                isPartyLeader = true;
                needsStatusUpdate = false;

                NotifyPartyUpdated(localParty);
                gameManager.voiceChatManager.DisconnectFromPartyVoiceChannel();
            }

            issuedChallengeIds.Clear();
        }

        /// <summary>
        /// Only runs while GameSparks is authenticated. It sends the outstanding invitation ids and
        /// the online flag as 1 or 0, and on success resets to the local party and, when the
        /// autoInviteFriends cvar is set, invites every friend. An error is only logged, and party
        /// state stays as it was.
        /// </summary>
        private void InitializeTeam(bool setStatusToOnline = false) {
            if (GS.Authenticated) {
                var setInt = setStatusToOnline ? 1 : 0;
                new LogEventRequest()
                    .SetEventKey("initializeGroupTeamRequest")
                    .SetEventAttribute("challengeIds", issuedChallengeIds)
                    .SetEventAttribute("setStatusToOnline", setInt)
                    .Send(s => {
                        Debug.Log("---- INIT TEAM SUCCESS ----");
                        Reset();
                        if (gameManager.cvars.autoInviteFriends) {
                            foreach (var friend in platformClient.GetFriends()) {
                                InviteFriendToParty(friend);
                            }
                        }
                    }, e => { Debug.Log("---- INIT TEAM ERROR ----"); });
            }
        }
    }
}

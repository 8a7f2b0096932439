/*
 * Manages the game's Vivox voice chat as a single per-scene component. It logs into Vivox with
 * tokens fetched from the game's web service, joins and leaves party or team channels, tracks
 * participants and their local mute state, and sets the microphone mute each frame from the
 * mute-self and push-to-talk preferences. Public calls and auth changes do not talk to Vivox
 * directly; they add VoiceCommand entries to a queue. Update pumps the Vivox client and then works
 * that queue front to back, each step polling login or channel state until it completes or a
 * timeout drops the whole queue. Initialize must run after Awake, because it relies on the game
 * manager and the env-derived server settings. Login and join share one token coroutine guarded by
 * an in-progress flag, and the loading flow hears VoiceSetupComplete when login succeeds, fails,
 * times out or is skipped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using GameLogic;
using GameLogic.WebService;
using static GameLogic.WebService.Model.VoiceToken;
using Model = GameLogic.WebService.Model;
using JetBrains.Annotations;
using static BradeVik.KillerQueenX.Utility.Logger;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Networking;
using VivoxUnity;

namespace BradeVik.KillerQueenX
{
public class VoiceChatManager : MonoBehaviour
{
    /// <summary>
    /// Per-participant state keyed by Vivox account name. It is a struct, so values read from
    /// playerVoiceSettingsMap or currentChannelVoiceSettings are copies, and any change must be
    /// written back, as SetMutedStatus does.
    /// </summary>
    public struct PlayerVoiceSettings
    {
        public bool muted;
        public string vivoxId;

        public PlayerVoiceSettings(string vivoxId, bool muted, bool speechDetected)
        {
            this.muted = muted;
            this.vivoxId = vivoxId;
        }
    }

    /// <summary>
    /// Links a Vivox channel id to whether it is the party or the team channel.
    /// ConnectToVoiceChannel adds entries, and they are removed only when a disconnect command sees
    /// the channel's audio reach Disconnected.
    /// </summary>
    [Serializable]
    public class KQAudioChannel
    {
        public ChannelId channelId;
        public KQAudioChannelType type;
    }

    
    public enum KQAudioChannelType
    {
        Party,
        Team,
    }

    /// <summary>
    /// One queued step for ProcessCurrentCommand. channelId is null for Login. timeout holds the
    /// seconds left; it starts at 20 and counts down by frame time only on frames when the command
    /// is processed, meaning every command ahead of it has completed.
    /// </summary>
    public class VoiceCommand
    {
        public VoiceAction action;
        public ChannelId channelId;
        public float timeout;
    }

    /// <summary>
    /// Raised from OnParticipantRemoved after the leaving participant is taken out of
    /// currentChannelVoiceSettings. Starting with an empty handler lets it be invoked with no
    /// subscribers.
    /// </summary>
    public event VoiceSessionMemberLeft OnVoiceSessionMemberLeft = (a) =>
    {
    };

    public delegate void VoiceSessionMemberLeft(
        PlayerVoiceSettings playerVoiceSettings);

    /// <summary>
    /// Raised whenever Vivox updates a participant's SpeechDetected value, with the account name
    /// and the new value.
    /// </summary>
    public event VoiceSessionMemberSpeaking OnVoiceSessionMemberSpeaking = (a, b) =>
    {
    };

    public delegate void VoiceSessionMemberSpeaking(string vivoxId, bool speaking);

    /// <summary>
    /// Each set writes 1 or 0 to player prefs. Update reads this every frame, and Initialize also
    /// uses it as the client's starting input mute state.
    /// </summary>
    public bool pushToTalkPreference
    {
        get => _pushToTalkPreference;
        set
        {
            _pushToTalkPreference = value;
            int intValue = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt(PREF_PUSH_TO_TALK_KEY, intValue);
        }
    }

    /// <summary>
    /// Persisted as 1 or 0 under its own key; Initialize loads it with a default of on.
    /// </summary>
    public bool inGameOverlayPreference
    {
        get => _inGameOverlayPreference;
        set
        {
            _inGameOverlayPreference = value;
            int intValue = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt(PREF_IN_GAME_OVERLAY_KEY, intValue);
        }
    }

    /// <summary>
    /// When true, Update keeps the microphone muted while a channel is connected, whatever the
    /// push-to-talk button does. A channel's audio reaching Connected resets it to false, and that
    /// reset is saved too.
    /// </summary>
    public bool muteSelfPreference
    {
        get => _muteSelfPreference;
        set
        {
            _muteSelfPreference = value;
            int intValue = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt(PREF_MUTE_SELF_KEY, intValue);
        }
    }

    /// <summary>
    /// Gate for every voice path. It requires the game manager, the voiceEnabled cvar, Available
    /// voice access from the platform client, and switchDemo off. Update checks it each frame, so a
    /// change to any of these takes effect on the next frame.
    /// </summary>
    public bool VoiceEnabled()
    {
        return gameManager != null
               && gameManager.cvars.voiceEnabled
               && gameManager.platformClient.voiceAccess == VoiceAccess.Available
               && !Game.gameConfiguration.gameParams.switchDemo;
    }

    /// <summary>
    /// Setting this has side effects, including the assignment in Initialize. The field is written
    /// before either branch, so ShouldQueueCommand already sees the new value. True queues a Login
    /// command. False clears the participant list and logs out of Vivox, which also sends
    /// VoiceSetupComplete; ShouldQueueCommand then refuses new commands, including the per-channel
    /// disconnects.
    /// </summary>
    public bool connectToVoicePreference
    {
        get => _connectToVoicePreference;
        set
        {
            _connectToVoicePreference = value;
            int intValue = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt(PREF_CONNECT_TO_VOICE_KEY, intValue);
            if (!_connectToVoicePreference)
            {
                DisconnectFromAllChannels();
                LogoutOfVivox();
            }
            else
            {
                QueueCommand(VoiceAction.Login);
            }
        }
    }

    /// <summary>
    /// Reads prefer the live client value once the client exists; without a client they return the
    /// saved value, defaulting to 0. Writes save the pref first and then apply the value to the
    /// client if one exists.
    /// </summary>
    public int volume
    {
        get
        {
            int volume = PlatformPlayerPrefs.GetInt(PREF_VOLUME_KEY, DefaultChatVolume);
            if (_client != null)
            {
                volume = _client.AudioOutputDevices.VolumeAdjustment;
            }

            return volume;
        }
        set
        {
            PlatformPlayerPrefs.SetInt(PREF_VOLUME_KEY, value);
            if (_client != null)
            {
                _client.AudioOutputDevices.VolumeAdjustment = value;
            }
        }
    }

    private const string PREF_CONNECT_TO_VOICE_KEY = "voice.connect";
    private const string PREF_PUSH_TO_TALK_KEY = "voice.pushToTalk";
    private const string PREF_IN_GAME_OVERLAY_KEY = "voice.inGameOverlay";
    private const string PREF_VOLUME_KEY = "voice.volume";
    private const string PREF_MUTE_SELF_KEY = "voice.muteSelf";
    /// <summary>
    /// Volume bounds exposed to callers; DefaultChatVolume is used whenever no volume has been
    /// saved.
    /// </summary>
    public const int MaxChatVolume = 20;
    public const int MinChatVolume = -30;
    public const int DefaultChatVolume = 0;

    /// <summary>
    /// Property names matched against Vivox change notifications: this one against participant
    /// updates, mutedPropertyKey against input device changes.
    /// </summary>
    [HideInInspector]
    private string speechDetectedKey = "SpeechDetected";
    [HideInInspector]
    private string mutedPropertyKey = "Muted";

    private bool _pushToTalkPreference;
    private bool _inGameOverlayPreference;
    private bool _muteSelfPreference;

    /// <summary>
    /// Pending voice steps, worked in order by ProcessCurrentCommand. A command is removed only
    /// once it reports completion, so a step still waiting on Vivox holds back every command behind
    /// it.
    /// </summary>
    private List<VoiceCommand> commandQueue = new List<VoiceCommand>();

    /// <summary>
    /// Participants in the channels currently joined, in join order. It is cleared when leaving
    /// party chat or all channels.
    /// </summary>
    public List<PlayerVoiceSettings> currentChannelVoiceSettings;

    /// <summary>
    /// Every participant seen since Awake, keyed by account name. Nothing here clears it, so a
    /// local mute set through SetMutedStatus is reused when the same account joins another channel.
    /// </summary>
    public Dictionary<string, PlayerVoiceSettings> playerVoiceSettingsMap;

    private IPlatformClient platformClient;
    private GameManager gameManager;

    private AudioEvent pttOnSound;
    private AudioEvent pttOffSound;
    private AudioEvent channelJoinSound;
    private AudioEvent channelLeaveSound;

    /// <summary>
    /// Selects the voice server URI, token domain and issuer that Awake reads, so it must hold its
    /// value by the time Awake runs.
    /// </summary>
    public GameLogic.VoiceUtility.Env env;

    // Vivox related variables
    private AccountId vivoxAccountId;
    /// <summary>
    /// Derived from env in Awake. serverUri is the login target, and the issuer and domain are part
    /// of every AccountId and ChannelId built here.
    /// </summary>
    private Uri serverUri;
    private string tokenDomain;
    private string tokenIssuer;
    
    private bool _connectToVoicePreference;

    /// <summary>
    /// Null when logged out, in which case loginState reports LoggedOut. LoginEnumerator sets it
    /// and FinalizeLogout clears it.
    /// </summary>
    [CanBeNull]
    private ILoginSession _loginSession;
    
    /// <summary>
    /// Vivox client; Update pumps it with Client.RunOnce each frame while it exists.
    /// </summary>
    private Client _client;
    private static bool created = false;

    public enum VoiceAction
    {
        Login,
        ConnectToChannel,
        DisconnectFromChannel
    }

    /// <summary>
    /// Channels this manager has asked to join and not yet finished leaving. Lookups by id or by
    /// type return the first match.
    /// </summary>
    private List<KQAudioChannel> audioChannels = new List<KQAudioChannel>();
    /// <summary>
    /// True from the start of a token request until its response callback runs. While it is set,
    /// CanMakeVivoxRequest blocks new logins and joins.
    /// </summary>
    private bool vivoxRequestInProgress;

    /// <summary>
    /// Routes Vivox log output to the Unity console by severity. Only error, warning and info reach
    /// the console; debug and any other level are dropped.
    /// </summary>
    public class CustomVivoxLogger : VivoxDebug
    {
        private const string MAC_ERROR_TO_SUPRESS = "static bool VivoxMedia::SolicallManager::PackageInited()(78)Error in Solicall Package Initialization";
        // overriding the method here.  This method from our Interface will pring logs as set using vx_log_level.
        public override void DebugMessage(object message, vx_log_level severity = vx_log_level.log_debug)
        {
            if (message == MAC_ERROR_TO_SUPRESS)
                return;
            
            switch (severity)
            {
                case vx_log_level.log_error:
                    UnityEngine.Debug.LogError(message); break;
                case vx_log_level.log_warning:
                    UnityEngine.Debug.LogWarning(message); break;
                case vx_log_level.log_info:
                    UnityEngine.Debug.Log(message); break;
            }
        }
    }

	/// <summary>
	/// Reports LoggedOut whenever no login session exists, so callers can switch on the state
	/// without null-checking the session.
	/// </summary>
	private LoginState loginState
	{
		get
		{
			var state = LoginState.LoggedOut;
			if (_loginSession != null)
				state = _loginSession.State;
			return state;
		}
	}
	
    /// <summary>
    /// Static, so the first manager in the scene claims it and any later one destroys itself in
    /// Awake.
    /// </summary>
    private static VoiceChatManager _instance;

    /// <summary>
    /// Only the first instance creates its collections and reads the server settings; a duplicate
    /// destroys its own GameObject and never initializes. The lists are recreated here, replacing
    /// the field initializers.
    /// </summary>
    void Awake()
    {
        // only create one voice chat manager per scene
        if (_instance == null)
        {
            _instance = this;
            gameManager = GameManager.GMInstance;
            platformClient = gameManager.platformClient;
            commandQueue = new List<VoiceCommand>();
            audioChannels = new List<KQAudioChannel>();
            playerVoiceSettingsMap = new Dictionary<string, PlayerVoiceSettings>();
            currentChannelVoiceSettings = new List<PlayerVoiceSettings>();
            serverUri = GameLogic.VoiceUtility.ServerUri(env);
            tokenDomain = GameLogic.VoiceUtility.Domain(env);
            tokenIssuer = GameLogic.VoiceUtility.Issuer(env);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Uses gameManager, so it must run after Awake on the kept instance. It loads each of the four
    /// sound events once, loads every preference with its default (connect, push-to-talk and
    /// overlay on, mute-self off), and creates the Vivox client if voice is enabled.
    /// </summary>
    public void Initialize()
    {
        var assetSystem = gameManager.assetSystem;

        if (channelJoinSound == null)
        {
            channelJoinSound = assetSystem.LoadAudioEvent(AudioEventConfig.Instance.voiceChannelJoin);
        }
        if (channelLeaveSound == null)
        {
            channelLeaveSound = assetSystem.LoadAudioEvent(AudioEventConfig.Instance.voiceChannelLeave);
        }
        if (pttOnSound == null)
        {
            pttOnSound = assetSystem.LoadAudioEvent(AudioEventConfig.Instance.voicePTTOn);
        }
        if (pttOffSound == null)
        {
            pttOffSound = assetSystem.LoadAudioEvent(AudioEventConfig.Instance.voicePTTOff);
        }
        
        // Assigning through the property runs its side effects. With the default of 1 and voice
        // enabled, this queues Login even though the client is created further down; the command
        // only runs once Update sees a client.
        connectToVoicePreference = PlatformPlayerPrefs.GetInt(PREF_CONNECT_TO_VOICE_KEY, 1) == 1;
        pushToTalkPreference = PlatformPlayerPrefs.GetInt(PREF_PUSH_TO_TALK_KEY, 1) == 1;
        inGameOverlayPreference = PlatformPlayerPrefs.GetInt(PREF_IN_GAME_OVERLAY_KEY, 1) == 1;
        muteSelfPreference = PlatformPlayerPrefs.GetInt(PREF_MUTE_SELF_KEY, 0) == 1;
        Log($"-- {env} - {serverUri} - {tokenDomain} - {tokenIssuer}");

        // The static flag lets the Vivox client be created and the auth handler be subscribed only
        // once until the client is destroyed, even if Initialize is called again.
        if (VoiceEnabled() && !created)
        {
            created = true;
            _client = new Client();

            platformClient.OnAuthStatusUpdated += AuthStatusChanged;
            _client.Initialize();
            // The microphone starts muted when push-to-talk is on and open otherwise. This is set
            // before the handler below is attached, so it plays no sound. Update takes over once
            // logged in with a connected channel.
            _client.AudioInputDevices.Muted = pushToTalkPreference;
            _client.AudioInputDevices.PropertyChanged += OnAudioInputDevicePropertyChanged;
            // Reassigning the saved volume pushes it onto the new client through the property
            // setter.
            volume = PlatformPlayerPrefs.GetInt(PREF_VOLUME_KEY, DefaultChatVolume);
        }

        // Sends VoiceSetupComplete when voice is off or the player opted out, since no login will
        // follow to send it.
        if (!VoiceEnabled() || !connectToVoicePreference)
        {
            VoiceSetupCompleteLoginEvent();
        }
    }

    /// <summary>
    /// Each frame pumps Vivox callbacks, advances the command queue, then sets the microphone mute.
    /// Example: with mute-self off and push-to-talk on, the first active player holding the button
    /// leaves the microphone unmuted; releasing it mutes the microphone on the next frame.
    /// </summary>
    void Update()
    {
        if (VoiceEnabled() && _client != null)
        {
            Client.RunOnce();
            ProcessCurrentCommand();
			
            // Mute is only managed while logged in with at least one connected channel; otherwise
            // the last value stays. HasConnectedChannel needs a session, and checking LoggedIn
            // first guarantees one.
            if (loginState == LoginState.LoggedIn && HasConnectedChannel())
            {
                if (muteSelfPreference)
                {
                    SetClientMutedInput(true);
                }
                else
                {
                    if (pushToTalkPreference)
                    {
                        var inputManager = gameManager.inputManager;
                        // Push-to-talk is read only from the first active player's input map.
                        var playerMap = inputManager.ActivePlayers()[0];
                        if (inputManager.GetButton(playerMap, RewiredConsts.Action.PUSHTOTALK))
                        {
                            SetClientMutedInput(false);
                        }
                        else
                        {
                            SetClientMutedInput(true);
                        }
                    }
                    else
                    {
                        SetClientMutedInput(false);
                    }
                }
            }
        }
    }


    /// <summary>
    /// True only when logged in and some tracked channel of this type has audio Connected. A
    /// tracked channel that is still connecting counts as not connected.
    /// </summary>
    bool ConnectedToChat(KQAudioChannelType type)
    {
        var alreadyConnected = false;
        if (loginState == LoginState.LoggedIn)
        {
            for (var index = 0; index < audioChannels.Count; index++)
            {
                var channel = audioChannels[index];
                if (channel.type == type)
                {
                    var channelSession = _loginSession.GetChannelSession(channel.channelId);
                    if (channelSession != null && channelSession.AudioState == ConnectionState.Connected)
                    {
                        alreadyConnected = true;
                        break;
                    }
                }
            }
        }

        return alreadyConnected;
    }

    public bool ConnectedToTeamChat()
    {
        return ConnectedToChat(KQAudioChannelType.Team);
    }

    public bool ConnectedToPartyChat()
    {
        return ConnectedToChat(KQAudioChannelType.Party);
    }

    /// <summary>
    /// Same test as ConnectedToChat but for any channel type. It dereferences _loginSession, so
    /// callers must already know a session exists, as Update does by checking LoggedIn first.
    /// </summary>
    bool HasConnectedChannel()
    {
        var alreadyConnected = false;
        for (var index = 0; index < audioChannels.Count; index++)
        {
            var channel = audioChannels[index];
            var channelSession = _loginSession.GetChannelSession(channel.channelId);
            if (channelSession != null && channelSession.AudioState == ConnectionState.Connected)
            {
                alreadyConnected = true;
                break;
            }
        }

        return alreadyConnected;
    }

    /// <summary>
    /// Linear search returning the first channel with a matching id, or null. ProcessCurrentCommand
    /// calls it for every command, including Login, whose channelId is null.
    /// </summary>
    KQAudioChannel GetKQAudioChannelById(ChannelId channelId)
    {
        KQAudioChannel result = null;
        for (int index = 0; index < audioChannels.Count; index++)
        {
            var channel = audioChannels[index];
            if (channel.channelId == channelId)
            {
                result = channel;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the first tracked channel of this type, or null; it also tolerates a null list.
    /// </summary>
    [CanBeNull]
    private KQAudioChannel GetKQAudioChannelByType(KQAudioChannelType type)
    {
        KQAudioChannel result = null;
        for (var index = 0; audioChannels != null && index < audioChannels.Count; index++)
        {
            var channel = audioChannels[index];
            if (channel.type == type)
            {
                result = channel;
                break;
            }
        }

        return result;
    }

    /// <summary>
    /// Writes only when the value differs. The per-frame calls from Update therefore touch the
    /// device only on real transitions, which is when OnAudioInputDevicePropertyChanged plays its
    /// sounds.
    /// </summary>
    void SetClientMutedInput(bool muted)
    {
        if( muted != _client.AudioInputDevices.Muted)
        {
            _client.AudioInputDevices.Muted = muted;
        }
    }

    /// <summary>
    /// Both login and channel join pass through this check. A request needs an account id, which
    /// exists only after auth succeeds, and no token request already in flight.
    /// </summary>
    bool CanMakeVivoxRequest()
    {
        return vivoxAccountId != null && !vivoxRequestInProgress;
    }
    /// <summary>
    /// Starts the login coroutine only when allowed and otherwise does nothing. A queued Login
    /// command retries next frame, because ProcessLoginCommand calls this again while logged out.
    /// </summary>
    public void LoginToVivox()
    {
        if( CanMakeVivoxRequest() )
        {
            StartCoroutine(LoginEnumerator());
        }
    }

    /// <summary>
    /// The callback runs for every response. Network errors are also logged here, and all errors
    /// reach the callback, where request.error is checked.
    /// </summary>
    IEnumerator FetchToken(Model.VoiceToken.Request tokenRequest, Action<UnityWebRequest> successCallback)
    {
        string requestBodyJson = JsonConvert.SerializeObject(tokenRequest);
        byte[] requestBodyRaw = System.Text.Encoding.UTF8.GetBytes(requestBodyJson);

        // Copies the shared default headers so that adding the auth headers leaves the shared
        // dictionary unchanged.
        var headers = new Dictionary<string, string>(AWS.defaultHeaders);
        GameManager.GMInstance.AddAuthHeaders(headers);

        var url = AWS.CreateUrl(GameSparksCustomInitializer.Instance.environment, "/createVoiceToken");
        // Sends a POST with the request as a UTF-8 JSON body, and uses a buffer to hold the JSON
        // response that GetTokenAndMakeRequest parses.
        var request = new UnityWebRequest(url);
        request.uploadHandler = new UploadHandlerRaw(requestBodyRaw);
        request.method = "POST";
        request.downloadHandler = new DownloadHandlerBuffer();
        foreach (KeyValuePair<string, string> header in headers)
        {
            request.SetRequestHeader(header.Key, header.Value);
        }

        var asyncOperation = request.SendWebRequest();
        yield return asyncOperation;
        var webRequest = asyncOperation.webRequest;
        // isNetworkError covers connection-level failures only. For an HTTP error status the body
        // is not logged here, and the callback sees the status through request.error.
        if (!webRequest.isNetworkError)
        {
            successCallback(asyncOperation.webRequest);
        }
        else
        {
            Log("---- TOKEN REQUEST ERROR: " + webRequest.downloadHandler.text);
            successCallback(webRequest);
        }
    }

    /// <summary>
    /// Returns null when there is no account id, which makes GetTokenAndMakeRequest skip the
    /// request entirely. f carries the account id string and vxa the Vivox action, "login" or
    /// "join" in this class.
    /// </summary>
    Model.VoiceToken.Request CreateVoiceTokenRequest(string vivoxAction)
    {
        Model.VoiceToken.Request request = null;
        if (vivoxAccountId != null)
        {
            request = new Model.VoiceToken.Request();
            request.f = vivoxAccountId.ToString();
            request.vxa = vivoxAction;
        }

        return request;
    }
    /// <summary>
    /// Failure path for login: drops the earliest queued Login command so the queue can move on,
    /// and still sends VoiceSetupComplete.
    /// </summary>
    void LoginError()
    {
        RemoveFirstCommand(VoiceAction.Login);
        VoiceSetupCompleteLoginEvent();
    }

    /// <summary>
    /// Fetches a login token, then creates the account's login session, subscribes to its state
    /// changes and begins login against serverUri. Success is not handled here;
    /// OnLoginSessionPropertyChanged reacts when the state becomes LoggedIn.
    /// </summary>
    IEnumerator LoginEnumerator()
    {
        yield return GetTokenAndMakeRequest("login", token =>
        {
            // Create Login Session
            _loginSession = _client.GetLoginSession(vivoxAccountId);
            _loginSession.PropertyChanged += OnLoginSessionPropertyChanged;


            _loginSession.BeginLogin(serverUri, token, ar =>
            {
                {
                    try
                    {
                        // FinalizeLogout can clear the session between BeginLogin and this
                        // callback; that case is handled as a login failure.
                        if (_loginSession == null)
                        {
                            Log("Login session null on BeginLogin callback");
                    LoginError();
                        }
                        else
                        {
                        // Any exception from EndLogin is caught below and handled as LoginError.
                        _loginSession.EndLogin(ar);
                        }
                    }
                    catch (Exception e)
                    {
                        Log(e.ToString());
                    LoginError();
                    }
                }
            });
        }, LoginError);
    }

    /// <summary>
    /// Removes only the earliest command with this action, and does nothing when none is queued.
    /// </summary>
    void RemoveFirstCommand(VoiceAction actionType)
    {
        int index = -1;
        
        for (int i = 0; i < commandQueue.Count; i++)
        {
            if(commandQueue[i].action == actionType)
            {
                index = i;
                break;
            }
        }

        if( index > -1 )
        {
            commandQueue.RemoveAt(index);
        }
    }
    
    /// <summary>
    /// Shared token step for login and join. With no account id, nothing happens: the in-progress
    /// flag is not set and the error callback is not called. A channel argument marks a join
    /// request; a login request instead waits one second first.
    /// </summary>
    IEnumerator GetTokenAndMakeRequest(string vivoxAction, Action<string> vivoxRequest, Action error, string channel = null)
    {
        var getTokenRequest = CreateVoiceTokenRequest(vivoxAction);
        if (getTokenRequest != null)
        {
            // Set before any wait, so a second login or join cannot start during the delay or the
            // request.
            vivoxRequestInProgress = true;
            if (channel != null)
            {
                getTokenRequest.t = channel;
            }
            else
            {
              yield return new WaitForSeconds(1f);
              Log("WAIT COMPLETE");
            }

                yield return FetchToken(getTokenRequest, request =>
                {
                    if (String.IsNullOrEmpty(request.error))
                    {
                        // The response JSON is read into VoiceToken.Response, and only its token
                        // goes on to the Vivox call.
                        Model.VoiceToken.Response tokenResponse =
                            JsonConvert.DeserializeObject<Model.VoiceToken.Response>(request.downloadHandler.text);
                        vivoxRequest(tokenResponse.token);
                    }
                    else
                    {
                    Log(  $"{vivoxAction} Fetch Token Error: {request.error}");
                    // Failures remove their queued command through this callback, either
                    // LoginError or ConnectToChannelError.
                    error?.Invoke();
                    }

                    // The flag is cleared in the callback, which FetchToken runs for every
                    // response, including network errors.
                    vivoxRequestInProgress = false;
                }
            );
        }
    }


    /// <summary>
    /// Logs out through Vivox when voice is enabled and a session exists. It then detaches from the
    /// session and clears the queue in every case, and finally tells the loading flow that voice
    /// setup is done.
    /// </summary>
    public void LogoutOfVivox()
    {
        
        if (VoiceEnabled())
        {
            if (_loginSession != null)
            {
                _loginSession.Logout();
                commandQueue.Clear();
            }
        }

        FinalizeLogout();
        
        VoiceSetupCompleteLoginEvent();
    }
    /// <summary>
    /// Shared cleanup for LogoutOfVivox and the LoggedOut state change, and repeat calls are
    /// harmless. Unsubscribing before dropping the reference stops the old session's events from
    /// reaching this manager.
    /// </summary>
    void FinalizeLogout()
    {
        if (_loginSession != null)
        {
            _loginSession.PropertyChanged -= OnLoginSessionPropertyChanged;
            _loginSession = null;
        }
        
        commandQueue.Clear();
    }
    /// <summary>
    /// Passes the caller's id on unchanged; ConnectToVoiceChannel lowercases it.
    /// </summary>
    public void ConnectToTeamVoiceChannel(string teamChannelId)
    {
        ConnectToVoiceChannel(teamChannelId, KQAudioChannelType.Team);
    }

    /// <summary>
    /// Does nothing for a null party or while party chat audio is connected. A remote party joins
    /// the channel named by its teamId; a local party instead leaves every voice channel.
    /// </summary>
    public void ConnectToPartyVoiceChannel(Party party)
    {
        if (party != null && !ConnectedToPartyChat())
        {
            if (party.isRemoteParty)
            {
                ConnectToVoiceChannel(party.teamId, KQAudioChannelType.Party);
            }
            else
            {
                DisconnectFromAllChannels();
            }
        }
    }

    /// <summary>
    /// Clears the participant list at once, but the actual leave is a queued command for the first
    /// party channel. The audio therefore drops later, when ProcessCurrentCommand reaches that
    /// command.
    /// </summary>
    public void DisconnectFromPartyVoiceChannel()
    {
        Log("Received DisconnectFromPartyVoiceChannel");
        
        if (VoiceEnabled())
        {
            currentChannelVoiceSettings.Clear();

            var channel = GetKQAudioChannelByType(KQAudioChannelType.Party);
            if (channel != null)
            {
                QueueCommand(VoiceAction.DisconnectFromChannel, channel.channelId);
            }
        }
    }

    /// <summary>
    /// Queues one disconnect per tracked channel; each entry stays in audioChannels until its
    /// command sees Disconnected. With no channels, only the participant list is cleared.
    /// </summary>
    void DisconnectFromAllChannels()
    {
        Log("Received DisconnectFromAllChannels");
        currentChannelVoiceSettings.Clear();
        for (var index = 0; index < audioChannels.Count; index++)
        {
            var channel = audioChannels[index];
            QueueCommand(VoiceAction.DisconnectFromChannel, channel.channelId);
        }
    }

    /// <summary>
    /// Only players already seen as participants can be muted. The participant is muted in every
    /// known channel.
    /// </summary>
    public void SetMutedStatus(string vivoxId, bool mute)
    {
        if (playerVoiceSettingsMap.ContainsKey(vivoxId))
        {
            // The stored value is a copy of the struct, so the change is written back to the map
            // and then to the first matching entry in the current channel list.
            var playerVoiceSettings = playerVoiceSettingsMap[vivoxId];
            playerVoiceSettings.muted = mute;
            playerVoiceSettingsMap[vivoxId] = playerVoiceSettings;

            for (var index = 0; index < currentChannelVoiceSettings.Count; index++)
            {
                if (currentChannelVoiceSettings[index].vivoxId == vivoxId)
                {
                    currentChannelVoiceSettings[index] = playerVoiceSettings;
                    break;
                }
            }
            
            // LocalMute silences the participant for this client only. The loop stops at the first
            // matching participant in each channel.
            for (var channelIndex = 0; _loginSession != null && channelIndex < audioChannels.Count; channelIndex++)
            {
                var channelSession = _loginSession.GetChannelSession(audioChannels[channelIndex].channelId);
                foreach (var participant in channelSession.Participants)
                {
                    if (participant.Account.Name == vivoxId)
                    {
                        participant.LocalMute = mute;
                        break;
                    }
                }
            }
        }
    }
    /// <summary>
    /// Leaves every tracked channel, then adds and queues a connect for the new one, so the connect
    /// runs after the disconnects in queue order. The id is lowercased before the ChannelId is
    /// built with the env's issuer and domain; for example, "ABC123" becomes channel name "abc123".
    /// </summary>
    void ConnectToVoiceChannel(string id, KQAudioChannelType type)
    {
        Log($"Received ConnectToVoiceChannel {type} - Queuing command");
        DisconnectFromAllChannels();
        
        var channelId = new ChannelId(tokenIssuer, id.ToLower(), tokenDomain);
        KQAudioChannel kqAudioChannel = new KQAudioChannel()
        {
            channelId = channelId,
            type = type
        };
        audioChannels.Add(kqAudioChannel);
        QueueCommand(VoiceAction.ConnectToChannel, channelId);
    }

    /// <summary>
    /// Polls every 0.1 seconds for roughly five seconds, starting a login whenever the state is
    /// LoggedOut. It ends early once logged in and never reports failure itself, so the caller
    /// rechecks the state afterwards.
    /// </summary>
    IEnumerator ValidateLoginState()
    {
        float loginTimeout = 0f;
        float wait = 0.1f;
        Log("Valdiate Login State start");
        while (loginState != LoginState.LoggedIn)
        {
            Log($"Valdiate Login State {loginState}");
            switch (loginState)
            {
                case LoginState.LoggedOut:
                    LoginToVivox();
                    break;
                case LoginState.LoggingIn:
                case LoginState.LoggingOut:
                case LoginState.LoggedIn:
                    break;
            }

            if (loginTimeout >= 5f) break;
            loginTimeout += wait;

            yield return new WaitForSeconds(wait); //polling interval
        }
    }
    /// <summary>
    /// Joins one channel with audio and text on and speech as the transmit policy, after trying to
    /// ensure a login. Only a session whose audio and text are both Disconnected is joined. The
    /// handlers are attached in the token callback just before BeginConnect, and DisposeOfChannel
    /// detaches them when audio later disconnects.
    /// </summary>
    IEnumerator ConnectToVoiceChannelEnumerator(KQAudioChannel channel)
    {
        yield return ValidateLoginState();
        
        if (loginState == LoginState.LoggedIn )
        {
            var channelSession = _loginSession.GetChannelSession(channel.channelId);
            if (channelSession != null && channelSession.AudioState == ConnectionState.Disconnected &&
                channelSession.TextState == ConnectionState.Disconnected)
            {
                // The channel's string form goes into the token request's t field and skips the
                // one-second wait used for login. On failure, ConnectToChannelError runs.
                yield return GetTokenAndMakeRequest("join", token =>
                {
                    channelSession.PropertyChanged += SourceOnChannelPropertyChanged;
                    channelSession.Participants.AfterKeyAdded += OnParticipantAdded;
                    channelSession.Participants.BeforeKeyRemoved += OnParticipantRemoved;
                    channelSession.Participants.AfterValueUpdated += OnParticipantValueChanged;
                
                    channelSession.BeginConnect(
                        true, true, TransmitPolicy.Speech,
                        token,
                        ar =>
                        {
                            try
                            {
                                channelSession.EndConnect(ar);
                            }
                            catch (Exception e)
                            {
                                Log("Error connecting to voice channel: " + e.Message);
                                ConnectToChannelError();
                            }
                        });
                }, ConnectToChannelError, channelSession.Channel.ToString());
            }
        }
        else
        {
            Log("Unable to login.  Cannot connect to channel: " + channel.channelId);
        }
    }

    /// <summary>
    /// Removes the earliest queued connect command, if any.
    /// </summary>
    void ConnectToChannelError()
    {
        RemoveFirstCommand(VoiceAction.ConnectToChannel);
    }

    /// <summary>
    /// Forwards only SpeechDetected changes, together with the participant's account name.
    /// </summary>
    void OnParticipantValueChanged(object sender, ValueEventArg<string, IParticipant> valueEventArg)
    {
        var vivoxId = valueEventArg.Value.Account.Name;


        if (valueEventArg.PropertyName == speechDetectedKey)
        {
            if (OnVoiceSessionMemberSpeaking != null)
                OnVoiceSessionMemberSpeaking.Invoke(vivoxId, valueEventArg.Value.SpeechDetected);
        }
    }

    /// <summary>
    /// Gets the account name through the participant dictionary that raised the event. Stored
    /// settings for that account, including its mute, are reused, and new accounts start unmuted.
    /// The entry is appended to the current list, the account's profile is requested from the
    /// profile cache, and the join sound plays.
    /// </summary>
    void OnParticipantAdded(object sender, KeyEventArg<string> keyEventArg)
    {
        var vivoxId = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>) sender)[keyEventArg.Key].Account.Name;
        PlayerVoiceSettings playerVoiceSettings;
        if (playerVoiceSettingsMap.ContainsKey(vivoxId))
        {
            playerVoiceSettings = playerVoiceSettingsMap[vivoxId];
        }
        else
        {
            playerVoiceSettings = new PlayerVoiceSettings(vivoxId, false, false);

            playerVoiceSettingsMap[vivoxId] = playerVoiceSettings;
        }

        currentChannelVoiceSettings.Add(playerVoiceSettings);
        gameManager.profileCache.GetProfiles(new List<string>{vivoxId});
        SoundManager.PlaySFX(channelJoinSound);
    }

    /// <summary>
    /// Subscribed to BeforeKeyRemoved, so the participant can still be read from the sender here.
    /// It removes the first current-list entry with the account name, raises
    /// OnVoiceSessionMemberLeft and plays the leave sound.
    /// </summary>
    void OnParticipantRemoved(object sender, KeyEventArg<string> keyEventArg)
    {
        var vivoxId = ((VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender)[keyEventArg.Key].Account.Name;

        var oldVoiceSetting = -1;
        PlayerVoiceSettings? curVoiceSetting = null;
        for( var i = 0; i < currentChannelVoiceSettings.Count; i++)
        {
            curVoiceSetting = currentChannelVoiceSettings[i];
            if( curVoiceSetting.Value.vivoxId == vivoxId)
            {
                oldVoiceSetting = i;
                break;
            }
        }

        if( oldVoiceSetting != -1)
        {
            currentChannelVoiceSettings.RemoveAt(oldVoiceSetting);
        }

        if (OnVoiceSessionMemberLeft != null && curVoiceSetting.HasValue)
        {
            OnVoiceSessionMemberLeft.Invoke(curVoiceSetting.Value);
        }

        SoundManager.PlaySFX(channelLeaveSound);
    }

    /// <summary>
    /// Only a connected session is told to disconnect; any other state is left to the disconnect
    /// command, which keeps polling.
    /// </summary>
    void DisconnectFromVoiceChannel(KQAudioChannel kqAudioChannel)
    {
        var channelSession = _loginSession.GetChannelSession(kqAudioChannel.channelId);
        if (channelSession != null)
        {
            if (channelSession.AudioState == ConnectionState.Connected)
            {
                channelSession.Disconnect();
            }
        }
    }

    /// <summary>
    /// Undoes the subscriptions made when joining and deletes the channel session from the login
    /// session, if one still exists.
    /// </summary>
    void DisposeOfChannel(IChannelSession channelSession, int kQAudioChannelIndex)
    {
        channelSession.PropertyChanged -= SourceOnChannelPropertyChanged;
        channelSession.Participants.AfterKeyAdded -= OnParticipantAdded;
        channelSession.Participants.BeforeKeyRemoved -= OnParticipantRemoved;
        channelSession.Participants.AfterValueUpdated -= OnParticipantValueChanged;

        if (_loginSession != null)
        {
            _loginSession.DeleteChannelSession(channelSession.Channel);
        }
    }


    /// <summary>
    /// Reacts only to State changes. LoggedOut runs FinalizeLogout; LoggingIn and LoggedIn update
    /// the loading screen text, and LoggedIn also sends VoiceSetupComplete. Example: with no
    /// push-to-talk binding, the text reads "Connected to voice server: Push to talk: not
    /// assigned".
    /// </summary>
    void OnLoginSessionPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if ("State" == propertyChangedEventArgs.PropertyName)
        {
            var source = (ILoginSession) sender;
            var state = source.State;

            switch (state)
            {
                case LoginState.LoggedOut:
                    Log("Logged out");
                    FinalizeLogout();
                    break;
                case LoginState.LoggingIn:
                    Log("Logging in");
                    UpdateLoadingScreentext("Connecting to voice server");
                    break;
                case LoginState.LoggedIn:
                    var inputManager = gameManager.inputManager;
                    var playerMap = inputManager.ActivePlayers()[0];
                    var actionMappingName = inputManager.GetActionMappingName(playerMap, RewiredConsts.Action.PUSHTOTALK);
                    if (actionMappingName == null)
                    {
                        actionMappingName = "not assigned";
                    }
                    var pttText = "Push to talk: " + actionMappingName;

                    UpdateLoadingScreentext("Connected to voice server: " + pttText);
                    VoiceSetupCompleteLoginEvent();
                    Log("Logged in");
                    break;
            }
        }
    }

    /// <summary>
    /// Handles AudioState changes for channels tracked in audioChannels and ignores all others.
    /// Disconnected shows a left notification and disposes of the session; Connected resets
    /// mute-self and shows a joined notification. The in-between states are only logged.
    /// </summary>
    void SourceOnChannelPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        if (propertyChangedEventArgs.PropertyName == "AudioState")
        {
            var source = (IChannelSession) sender;
            

            KQAudioChannel kqAudioChannel = null;
            var index = 0;
            for (var i = 0; i < audioChannels.Count; i++)
            {
                var audioChannel = audioChannels[i];
                if( audioChannel.channelId == source.Channel)
                {
                    kqAudioChannel = audioChannel;
                    index = i;
                    break;
                }
            }

            if (kqAudioChannel == null)
            {
                return;
            }
            
            var state = source.AudioState;
            switch (state)
            {
                case ConnectionState.Disconnected:
                    Log($"Audio disconnected in {source.Key.Name}");
                    string chatType;
                    string notificationContent;
                    if (kqAudioChannel.type == KQAudioChannelType.Party)
                    {
                        chatType = "Party Chat";
                        notificationContent = $"You have left party chat";
                    }
                    else
                    {
                        chatType = "Team Chat";
                        notificationContent = $"You have left team chat";
                    }

                    gameManager.notificationManager.ShowNotification(chatType, notificationContent, Notification.Type.General);
                    DisposeOfChannel(source, index);
                    break;
                case ConnectionState.Disconnecting:
                    Log($"Audio disconnecting in {source.Key.Name}");
                    break;
                case ConnectionState.Connected:
                    // Joining a channel turns mute-self off and saves that, so each new channel
                    // starts with the microphone governed by push-to-talk.
                    muteSelfPreference = false;
                    Log($"Audio connected in {source.Key.Name}");
                    if (kqAudioChannel.type == KQAudioChannelType.Party)
                    {
                        chatType = "Party Chat";
                        notificationContent = $"You have joined party chat";
                    }
                    else
                    {
                        chatType = "Team Chat";
                        notificationContent = $"You have joined team chat";
                    }

                    gameManager.notificationManager.ShowNotification(chatType, notificationContent, Notification.Type.General);
                    break;
                case ConnectionState.Connecting:
                    Log($"Audio connecting in {source.Key.Name}");
                    break;
            }
        }
    }

    /// <summary>
    /// Plays the push-to-talk off sound when input becomes muted and the on sound when it becomes
    /// unmuted. This also happens for mute changes made through mute-self, not only the
    /// push-to-talk button.
    /// </summary>
    void OnAudioInputDevicePropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
    {
        var audioDevices = (IAudioDevices) sender;
        if (propertyChangedEventArgs.PropertyName == mutedPropertyKey)
        {
            if (audioDevices.Muted)
            {
                SoundManager.PlaySFX(pttOffSound);
            }
            else
            {
                SoundManager.PlaySFX(pttOnSound);
            }
        }
    }

    /// <summary>
    /// The client is released both on quit and on destroy. The second call does nothing, because
    /// DestroyClient nulls the client.
    /// </summary>
    void OnApplicationQuit()
    {
        DestroyClient();
    }

    /// <summary>
    /// Unsubscribing the auth handler stops auth changes from reaching a destroyed manager.
    /// </summary>
    void OnDestroy()
    {
        if (VoiceEnabled())
        {
            platformClient.OnAuthStatusUpdated -= AuthStatusChanged;
        }

        DestroyClient();
    }

    /// <summary>
    /// Resets the static created flag so that a later Initialize can build a new client.
    /// </summary>
    private void DestroyClient()
    {
        if (_client != null)
        {
            _client.Uninitialize();
            _client.AudioInputDevices.PropertyChanged -= OnAudioInputDevicePropertyChanged;
            _client = null;
            created = false;
        }
    }

    /// <summary>
    /// Builds the account id from the token issuer, the platform player id and the token domain. It
    /// must exist before any token request, because CreateVoiceTokenRequest returns null without
    /// it.
    /// </summary>
    void CreateVivoxAccountId()
    {
        var profile = platformClient.GetAccount();
        vivoxAccountId = new AccountId(tokenIssuer, profile.playerId, tokenDomain);
    }

    void ClearVivoxAccountId()
    {
        vivoxAccountId = null;
    }

    void ClearCommandQueue()
    {
        commandQueue.Clear();
    }

    /// <summary>
    /// When auth is lost, the account id is dropped so that no later login or token request can be
    /// made. When auth succeeds, the queue is reset and a fresh login is queued.
    /// </summary>
    void AuthStatusChanged(AuthStatus status)
    {
        switch (status)
        {
            case AuthStatus.NotAuthed:
                commandQueue.Clear();
                ClearVivoxAccountId();
                VoiceSetupCompleteLoginEvent();
                break;
            case AuthStatus.Authed:
                ClearCommandQueue();
                CreateVivoxAccountId();
                QueueCommand(VoiceAction.Login);
                break;
        }
    }

    /// <summary>
    /// Walks the queue from the front. A command past its timeout shows a voice error (for Login
    /// only when an account id exists, and a Login timeout always sends VoiceSetupComplete) and
    /// clears the whole queue. Otherwise its timeout shrinks by frame time and its handler reports
    /// whether it is done. Processing stops at the first unfinished command, and the completed ones
    /// are then removed from the front. Example: [Disconnect done, Connect waiting, Login] removes
    /// one command and leaves Connect at the front.
    /// </summary>
    void ProcessCurrentCommand()
    {
        int completedCommandCount = 0;

        for (int index = 0; index < commandQueue.Count; index++)
        {
            var commandCompleted = false;
            var command = commandQueue[index];

            if (command.timeout <= 0f)
            {
                commandCompleted = true;
                switch (command.action)
                {
                    case VoiceAction.Login:
                        if( vivoxAccountId != null)
                            gameManager.notificationManager.ShowNotification("Voice Error", "Unable to connect to voice at this time", Notification.Type.General);
                        VoiceSetupCompleteLoginEvent();
                        break;
                    case VoiceAction.ConnectToChannel:
                        gameManager.notificationManager.ShowNotification("Voice Error", "Unable to connect to voice channel", Notification.Type.General);
                        break;
                    case VoiceAction.DisconnectFromChannel:
                        gameManager.notificationManager.ShowNotification("Voice Error", "Unable to disconnect from voice channel", Notification.Type.General);
                        break;
                }

                // Clearing inside the loop ends the loop, because Count drops to zero. The
                // timed-out command still counts as completed, which is why the removal loop below
                // guards on Count.
                commandQueue.Clear();
            }
            else
            {
                // At 60 frames per second, the 20-second timeout lasts about 1200 processed
                // frames.
                command.timeout -= Time.deltaTime;
                var audioChannel = GetKQAudioChannelById(command.channelId);
                switch (command.action)
                {
                    case VoiceAction.Login:
                        commandCompleted = ProcessLoginCommand(command);
                        break;
                    case VoiceAction.ConnectToChannel:
                        commandCompleted = ProcessConnectToChannelCommand(command, audioChannel);
                        break;
                    case VoiceAction.DisconnectFromChannel:
                        commandCompleted = ProcessDisconnectFromChannelCommand(command, audioChannel);
                        break;
                }
            }

            if (commandCompleted)
            {
                completedCommandCount += 1;
            }
            else
            {
                break;
            }
        }

        for (int index = 0; index < completedCommandCount; index++)
        {
            if (commandQueue.Count > 0)
            {
                commandQueue.RemoveAt(0);
            }
        }
    }

    /// <summary>
    /// Completes when there is nothing to leave: no tracked channel, logged out or logging out, or
    /// no session for the id. Otherwise it asks a connected session to disconnect and keeps polling
    /// until audio reads Disconnected, then drops the channel from audioChannels.
    /// </summary>
    private bool ProcessDisconnectFromChannelCommand(VoiceCommand command, KQAudioChannel kqAudioChannel)
    {
        var commandCompleted = false;
        if (kqAudioChannel == null)
        {
            commandCompleted = true;
        }
        else
        {
            if (loginState == LoginState.LoggingOut || loginState == LoginState.LoggedOut)
            {
                commandCompleted = true;
            }
            else
            {
                var channelSession = _loginSession.GetChannelSession(kqAudioChannel.channelId);
                if (channelSession != null)
                {
                    switch (channelSession.AudioState)
                    {
                        case ConnectionState.Connected:
                            Log($"---- DISCONNECT TO CHANNEL: CONNECTED");
                            DisconnectFromVoiceChannel(kqAudioChannel);
                            break;
                        case ConnectionState.Disconnecting:
                            Log($"---- DISCONNECT TO CHANNEL: DISCONNECTING");
                            break;
                        case ConnectionState.Disconnected:
                            int index = -1;
                            for( int i = 0; i < audioChannels.Count; i++){
                        if (audioChannels[i].channelId == kqAudioChannel.channelId)
                        {
                            index = i;
                            break;
                        }
                    }

                    if (index > -1)
                    {
                        audioChannels.RemoveAt(index);
                    }
                    
                            commandCompleted = true;
                            Log($"---- DISCONNECT TO CHANNEL: DISCONNECTED");
                            break;
                        case ConnectionState.Connecting:
                            Log($"---- DISCONNECT TO CHANNEL: CONNECTING");
                            break;
                    }
                }
                else
                {
                    commandCompleted = true;
                }
            }
        }

        return commandCompleted;
    }

    /// <summary>
    /// Any login state other than LoggedIn completes the command at once without joining. A
    /// Disconnected session starts the join coroutine and completes, and Connected completes;
    /// Connecting and Disconnecting keep waiting. A null session starts the coroutine but keeps the
    /// command, so the coroutine may be started again on later frames.
    /// </summary>
    private bool ProcessConnectToChannelCommand(VoiceCommand command, KQAudioChannel kqAudioChannel)
    {
        var commandCompleted = false;
        if (loginState != LoginState.LoggedIn)
        {
            return true;
        }
        
        var channelSession = _loginSession.GetChannelSession(kqAudioChannel.channelId);
        if (channelSession != null)
        {
            switch (channelSession.AudioState)
            {
                case ConnectionState.Disconnected:
                    StartConnectToChannelCR(command, kqAudioChannel);
                    Log($"---- CONNECT TO CHANNEL: DISCONNECTED");
                    commandCompleted = true;
                    break;
                case ConnectionState.Connecting:
                    Log($"---- CONNECT TO CHANNEL: CONNECTING");
                    break;
                case ConnectionState.Connected:
                    commandCompleted = true;
                    Log($"---- CONNECT TO CHANNEL: CONNECTED");
                    break;
                case ConnectionState.Disconnecting:
                    Log($"---- CONNECT TO CHANNEL: DISCONNECTING");
                    break;
            }
        }
        else
        {
            Log($"---- CONNECT TO CHANNEL: NULL -- STARTING CR");
            StartConnectToChannelCR(command, kqAudioChannel);
        }

        return commandCompleted;
    }

    /// <summary>
    /// Skipped while a token request is in flight or no account id exists. The calling handler
    /// alone decides whether the command counts as done.
    /// </summary>
    private void StartConnectToChannelCR(VoiceCommand command, KQAudioChannel kqAudioChannel)
    {
        if (CanMakeVivoxRequest())
        {
            StartCoroutine(ConnectToVoiceChannelEnumerator(kqAudioChannel));
        }
    }

    /// <summary>
    /// Done only once the state is LoggedIn. While LoggedOut it retries LoginToVivox each frame,
    /// and CanMakeVivoxRequest limits that to one request at a time.
    /// </summary>
    bool ProcessLoginCommand(VoiceCommand command)
    {
        bool commandCompleted = false;
        switch (loginState)
        {
            case LoginState.LoggedOut:
                LoginToVivox();
                break;
            case LoginState.LoggedIn:
                commandCompleted = true;
                break;
            case LoginState.LoggingIn:
            case LoginState.LoggingOut:
                break;
        }

        return commandCompleted;
    }


    /// <summary>
    /// A connect requested while logged out first queues a Login, so the login is processed ahead
    /// of the join. Every command is refused when voice is disabled or the player opted out, and
    /// each accepted one starts with a 20-second timeout.
    /// </summary>
    void QueueCommand(VoiceAction action, ChannelId channelId = null)
    {
        if (action == VoiceAction.ConnectToChannel && loginState == LoginState.LoggedOut)
        {
            QueueCommand(VoiceAction.Login);
        }

        if (ShouldQueueCommand())
        {
            VoiceCommand command = new VoiceCommand();
            command.action = action;
            command.channelId = channelId;
            command.timeout = 20f;

            commandQueue.Add(command);
        }
    }

    bool ShouldQueueCommand()
    {
        return VoiceEnabled() && _connectToVoicePreference;
    }

    /// <summary>
    /// Prefixes the message with a cyan "Vivox" tag in Unity rich text before passing it to the
    /// shared debug logger.
    /// </summary>
    private void Log(string msg)
    {
        Utility.Logger.Log.Debug($"<color=cyan>Vivox</color>: {msg}");
    }
    
    /// <summary>
    /// Queues the text on the loading event manager; the login state handler uses it for progress
    /// messages.
    /// </summary>
    public void UpdateLoadingScreentext(string message)
    {
        gameManager.loadingEventManager.QueueMessage(message);
    }

    /// <summary>
    /// Tells the loading flow that voice setup has finished. It is sent on login success, login
    /// failure or timeout, logout, lost auth and when voice is off, so it can arrive more than
    /// once.
    /// </summary>
    private void VoiceSetupCompleteLoginEvent()
    {
        gameManager.loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.VoiceSetupComplete);
    }
}
}

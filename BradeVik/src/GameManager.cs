using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Utility;
using Rewired;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

using static BradeVik.KillerQueenX.TestData;
using GameLogic;
using GameLogic.Ranking.Data;
using System.Runtime.InteropServices;
using MatchType = GameLogic.MatchType;

public class GameManager : MonoBehaviour
{
    public bool seenUpdate;
    public static GameManager GMInstance;
    public ServerSettings serverSettings;
    public bool running;
    public List<MatchClient> clients;
    public MatchClient currentClient;
    public MatchClient masterClient;
    public PartyManager partyManager;
    public IPlatformClient platformClient;
    public InputManager inputManager;
    public VoiceChatManager voiceChatManager;
    public NotificationManager notificationManager;

    public LoadingEventManager loadingEventManager;

    public AvatarCache avatarCache;
    public ProfileCache profileCache;
    public GameLogic.Interfaces.IStringSanitizer stringSanitizer;
    public PingUtility pingUtility;
    public bool lowPerformanceMode;

    public delegate void LoadSceneStart();
    public delegate void LoadSceneComplete();

    public event LoadSceneStart OnLoadSceneStart = delegate { };
    public event LoadSceneComplete OnLoadSceneComplete = delegate { };

    public int loadSceneCount = 0;
    public bool loadingScene { get { return loadSceneCount > 0; } }

    private bool inLoadingScene = false;

    public bool loadingSceneCanOutro = false; //Set this to true so the loadingScene doesnt advance to the Main Menu after completeBeforeLaunchEnumerator is complete

    [Serializable]
    public class CVars
    {
        public bool debugCam = false;
        public bool debugDisablePlayerBlinking = false;
        public bool voiceEnabled;
        public bool usePlatformClient = false;
        public bool useGameSparks = false;
        public bool skipRoleSelect = false;
        public bool autoInviteFriends = false;
        public bool autoAcceptInvites = false;
        public bool ranked = false;
        public bool unranked = false;
        public bool quickMatch = false;
        public bool noMainMenuVideo = false;
        public bool respondToCheckStatus;
        public bool failPings = false;
        public bool alwaysPing = false;
        public int botPathInputID = 0;
        public string testAccountName = null;
        public uint playbackScrubbingInterval;
        public string discordInstance = null;
    }
    // Making cvars public so others can easily change their values
    public CVars cvars = new CVars();

    private INetworkManager _networkManager;
    public INetworkManager networkManager
    {
        get
        {
            return _networkManager;
        }
        set
        {
            _networkManager = value;
            if (value != null)
            {
                GameLogic.Profile account = platformClient.GetAccount();
                if (account != null)
                {
                    _networkManager.SetNickname(account.displayName);
                }
            }
        }
    }

    public bool isSpectator = false;
    public bool isLocalMatch = false;

    [UnityEngine.HideInInspector]
    public bool inMatch = false;
    [UnityEngine.HideInInspector]
    public bool inGameplay = false;

    [UnityEngine.HideInInspector] public int levelId;     // current matchmaking lobby level
    [UnityEngine.HideInInspector] private UnityEngine.Sprite[] _nextLevelSprites = new UnityEngine.Sprite[5];
    public UnityEngine.Sprite[] nextLevelSprites
    {
        get { return _nextLevelSprites;  }
    }

    public bool isPlayingDebugRecording
    {
        get { return localSim != null && localSim.game.debugGameRecorder.isPlaying; }
    }

    public bool isPlayingSpectateRecording
    {
        get { return localSim != null && localSim.game.spectateRecorder.isPlaying; }
    }

    public AssetSystem assetSystem;

    public LocalSimulation localSim;
    public RemoteNetworkManager remoteNetworkManager;

    // Debug spectate cam variables so that it stays consistent across level loads
    public int debugCamFollowPlayerActorNr = 0;
    public int debugCamFollowPlayerInputID = 0;

    // Last networking info
    public NetLib.NetChannelError lastNetworkError = 0;
    public MatchType lastMatchType;

    private float simTime;
    private bool wasConnected;

    [SerializeField]
    private GameObject steamManagerPrefab;

    // Scene name constants
    public const string SceneNameLaunchLogic = "LaunchLogic";
    public const string SceneNameConfidentiality = "ConfidentialityAgreement";
    public const string SceneNameIntro = "Intro-Load";
    public const string SceneNameMainMenu = "MainMenu";
    public const string SceneNameTiledScene = "TiledScene";
    public const string SceneNamePostMatch = "PostMatch";
    public const string SceneNameSkinSelect = "SkinSelection";
    public const string SceneNameLoading = "Loading";
    public const string SceneNameAttackSystemEditor = "AttackSystemEditor";
    public const string SceneNameSpectate = "Spectate";
    public const string SceneNameCustomMatch = "CustomMatchLobby";
    public const string SceneNameRoleSelect = "RoleSelect";
    public const string SceneNameTutorial = "TutorialSelection";

    private const float SEC_PER_TICK = 1.0f / 60.0f;

    private int nextActorNr = 1;

    private List<GameLogic.ServerCommands.InputCommand> inputQueue = new List<GameLogic.ServerCommands.InputCommand>();
    private List<GameLogic.ServerCommands.InputCommand> blankInputQueue = new List<GameLogic.ServerCommands.InputCommand>();

    // Internet connections -----------------------------------------------------------------------

    private bool internetConnectionsStarted = true;

    //--------------------------------------------------------------------------------------------------

    public void DEBUGPrintRewiredInfo()
    {
        UnityEngine.Debug.Log("Rewired found " + Rewired.ReInput.controllers.joystickCount + " joysticks attached.");

        for (int i = 0; i < Rewired.ReInput.controllers.joystickCount; i++)
        {
            Rewired.Joystick joystick = Rewired.ReInput.controllers.Joysticks[i];
            UnityEngine.Debug.Log(string.Format("[{0}] Joystick: {1}\nHardware Name: {2}\nIs Recognized: {3}\nIs Assigned: {4}",
                              i,
                              joystick.name,
                              joystick.hardwareName,
                              joystick.hardwareTypeGuid != Guid.Empty ? "Yes" : "No",
                              Rewired.ReInput.controllers.IsControllerAssigned(joystick.type, joystick) ? "Yes" : "No"));
        }

        foreach (Rewired.Player player in Rewired.ReInput.players.Players)
        {
            UnityEngine.Debug.Log("PlayerId = " + player.id + " is assigned " + player.controllers.joystickCount + " joysticks.");
            foreach (Rewired.Joystick joystick in player.controllers.Joysticks)
            {
                UnityEngine.Debug.Log("Joystick: " + joystick.name + "\nIs Recognized: " + (joystick.hardwareTypeGuid != Guid.Empty ? "Yes" : "No"));

                foreach (Rewired.ControllerMap map in player.controllers.maps.GetMaps(joystick.type, joystick.id))
                {
                    UnityEngine.Debug.Log("Controller Map:\nCategory = " + Rewired.ReInput.mapping.GetMapCategory(map.categoryId).name +
                                          "\nLayout = " + Rewired.ReInput.mapping.GetJoystickLayout(map.layoutId).name +
                                          "\nenabled = " + map.enabled);

                    foreach (Rewired.ActionElementMap actionMap in map.GetElementMaps())
                    {
                        var action = Rewired.ReInput.mapping.GetAction(actionMap.actionId);
                        if (action != null)
                        {
                            UnityEngine.Debug.Log("Action \"" + action.name + "\" is bound to \"" + actionMap.elementIdentifierName + "\"");
                        }
                    }
                }
            }

        }
    }

    void Awake()
    {
        if (GMInstance == null)
        {
            GMInstance = this;

            Application.runInBackground = true; // needed for tests using testrunner/mcs

            SetVideoSettings();

            // Set whether or not we should use the XInput API.
            Rewired.ReInput.configuration.useXInput = InputManager.xInput;
            SetPlatformSettings();

            InitializeCVars();
            ParseCommandLine();
            GameLogic.Game.staticPlatform = new GamePlatform();
            GameLogic.Game.LoadGameConfiguration(GameLogic.Game.staticPlatform);

            GameLogic.Game.staticLogger         = new BradeVik.KillerQueenX.Utility.Logger("");

            GameLogic.Game.splunkLogger         = new GameLogic.Utility.SplunkLogger(new SplunkLogger(), new SplunkFormatter());
            GameLogic.Game.streamFactory        = new DefaultStreamFactory();

            AudioConfig.Init(GameLogic.Game.staticPlatform);
            AudioEventConfig.Init(GameLogic.Game.staticPlatform);
            
            stringSanitizer     = CreateStringSanitizer();
            clients             = new List<MatchClient>();
            pingUtility         = new PingUtility();
            inputManager        = new InputManager();
            assetSystem         = new AssetSystem();
            remoteNetworkManager = new RemoteNetworkManager();

            loadingEventManager = new LoadingEventManager();

            platformClient      = CreatePlatformClient();

            profileCache        = new ProfileCache(platformClient);
            avatarCache         = new AvatarCache(platformClient);
            notificationManager = new NotificationManager(avatarCache);
            partyManager        = new PartyManager();

            lastMatchType       = MatchType.Unranked;

            SetInMatch(false);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        var sceneName = SceneManager.GetActiveScene().name;
        switch(sceneName)
        {
            case SceneNameTiledScene:
                {
                    GameLogic.Level levelToLoad = GetTiledLevelToLoad();

                    if (TutorialLevel.TutorialLevelWithLevelID(levelToLoad.id) == null)
                    {
                        StartLocalMatch();
                        SetInMatch(true);
                        levelId = levelToLoad.id;
                        SendLoadLevelCommand(levelToLoad);
                    }
                    else
                    {
                        StartTutorial(levelToLoad.id);
                    }
                    break;
                }

            case SceneNamePostMatch:
                {
                    StartLocalMatch();
                    SetInMatch(true);
                    DEBUGSendPostMatchData();
                    GameLogic.Level postMatchLevel = GameLogic.Level.GetLevelById(GameLogic.Level.PostMatchID);
                    SendLoadLevelCommand(postMatchLevel);
                    break;
                }

            case SceneNameMainMenu:
                {
                    LoadScene(GameLogic.Level.MainMenuID, GameManager.SceneNameMainMenu);
                    break;
                }

            case SceneNameAttackSystemEditor://Scene doesnt need to be registered in Level but needs to be handlded so this isnt called
            case SceneNameLaunchLogic://This is handled in LaunchLogicHandler
            case SceneNameIntro:
                break;
            default:
                {
                    // Load custom map scenes that were not loaded from Menu (If custom scene is the main starting scene the assets, UI, and Services wont be loaded)
                    GameLogic.Level customLevelLoadStart = GameLogic.Level.GetLevelByAssetName(sceneName);
                    LoadLevel(customLevelLoadStart.id);
                }
                break;

        }

    }

    System.Collections.IEnumerator RetinaFix()
    {
        if (Screen.fullScreen)
        {
            var resolutions = Screen.resolutions;
            if (resolutions.Length > 0)
            {
                if (resolutions[resolutions.Length - 1].width > 2048)
                {
                    Screen.fullScreen = false;
                    yield return null;
                    Screen.fullScreen = true;
                    yield return null;
                }
            }

            SetVideoSettings();
        }
    }

    public void ForceFullScreen()
    {
        PlatformPlayerPrefs.SetInt("Fullscreen", 1);
        SetVideoSettings();
    }

    public void SetVideoSettings()
    {
        int screenX = PlatformPlayerPrefs.GetInt("ResolutionX", 0);
        int screenY = PlatformPlayerPrefs.GetInt("ResolutionY", 0);
        int fullscreen = PlatformPlayerPrefs.GetInt("Fullscreen", 1);

        if (screenX != 0)
        {
            Screen.SetResolution(screenX, screenY, fullscreen == 1);
        }
        else 
        {
            PlatformPlayerPrefs.SetInt("ResolutionX", Screen.currentResolution.width);
            PlatformPlayerPrefs.SetInt("ResolutionY", Screen.currentResolution.height);
            PlatformPlayerPrefs.SetInt("Fullscreen", Screen.fullScreen ? 1 : 0);
        }

        QualitySettings.vSyncCount = PlatformPlayerPrefs.GetInt("VSync", 0);
    }

    private void SetPlatformSettings()
    {
    }

    GameLogic.Level GetTiledLevelToLoad()
    {
        GameLogic.Level levelToLoad = GameLogic.Level.GetLevelById(2); // first level by default

        int debugLevelID = PlatformPlayerPrefs.GetInt("DEBUGLevelIDForDirectLaunch", -1);
        if(debugLevelID != -1)
        {
            var debugRecordingLevel = GameLogic.Level.GetLevelById(debugLevelID);
            if (debugRecordingLevel != null)
            {
                levelToLoad = debugRecordingLevel;
            }
        }

        return levelToLoad;
    }

    private void LoginToPlatform()
    {
        if (platformClient.authStatus == AuthStatus.NotAuthed && AllowNetworkAccess())
        {
            var result = StartCoroutine(platformClient.DoLoginFlow(true, LoginSuccess, LoginFailure));
        }
    }

    private void LoginSuccess()
    {
        UnityEngine.Debug.Log("Login success!");
        loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.LoginComplete);
    }

    private void LoginFailure()
    {
        UnityEngine.Debug.Log("Login failure");
        loadingEventManager.SendEvent(LoadingEventManager.LoadEvent.LoginComplete);
    }

    bool AllowNetworkAccess()
    {
        return true;
    }

    public void AddAuthHeaders(Dictionary<string, string> header)
    {
        platformClient.AddAuthHeaders(header);
        header[GameLogic.WebService.Model.Auth.versionHeader] = GetVersion();
    }

    public void QuitApplication()
    {
        Application.Quit();
    }

    GameLogic.Interfaces.IStringSanitizer CreateStringSanitizer()
    {
        UnityEngine.Debug.Log("---- CREATE PC STRING SANITIZER");

        return new GameLogic.Utility.PassthroughStringSanitizer(); ;
    }

    IPlatformClient CreatePlatformClient()
    {
        var platformClient = new SteamClient(steamManagerPrefab);
        ((IPlatformClient)platformClient).Init();
        return (IPlatformClient)platformClient;
    }

    void Update()
    {
        ServiceResourceLoadRequests();

        //"Grave Key" or "Backquote" key to toggle DevCon
        if (!GameLogic.Game.gameConfiguration.gameParams.beta && Input.GetKeyDown(KeyCode.BackQuote))
        {
            #if !PRODUCTION_RELEASE
            MiteVik.DevConView.Toggle();
            var uiManager = UIManager.Instance;
            if (uiManager != null) {
                uiManager.ToggleAllInteractions(!MiteVik.DevConView.Instance.IsOpen);
            }
            #endif
        }

        partyManager.Update(Time.unscaledTime);
        platformClient.Update();
        pingUtility.Update();

        inputManager.UpdateMappingsIfNeeded();

        // Given our fixed update, we want to cap out our game at a maximum speed of 50ms to ensure
        // a speed no slower than 20fps, which we will be guaranteed to hit for lag settings.
        float deltaTime = Time.unscaledDeltaTime;
        deltaTime = Math.Min(deltaTime, 0.05f);

        if (networkManager != null)
        {
            // Advance the time and dispatch any commands *before* we check for errors from the network stack

            if (clients.Count > 0)
            {
                foreach (var client in clients)
                {
                    client.networkManager.AdvanceTime(Time.unscaledDeltaTime);
                    client.networkManager.DispatchServerCommands();
                }
            }
            else
            {
                networkManager.AdvanceTime(Time.unscaledDeltaTime);
                networkManager.DispatchServerCommands();
            }

            if (networkManager.connected)
            {
                if (!wasConnected)
                {
                    wasConnected = true;
                    running = true;
                }

                if (!loadingScene)
                {
                    TickClients(deltaTime);
                }

                if(isLocalMatch)
                    localSim.EndFrame();
            }
            else
            {
                var lastError = networkManager.PeekLastError();
                if ((wasConnected || lastError != NetLib.NetChannelError.None) && loadSceneCount == 0)
                {
                    Action onComplete = null;

                    if ( currentClient.gameLogic.IsRankedMatch() && lastError == NetLib.NetChannelError.Timeout && currentClient.gameLogic.gameState.gameMode == GameState.GameMode.Match)
                    {
                        lastMatchType = MatchType.Unranked;

                        // The connection timed out between loading levels - this is probably a ranked game. 
                        // Show the reconnect dialog and check to see if the game is live
                        if (platformClient.authStatus == AuthStatus.Authed)
                        {
                            var lastErrorString = networkManager.GetLastError();

                            if (partyManager.isPartyLeader)
                            {
                                onComplete = delegate {
                                    UIManager.Instance.StartRankedMatch();
                                    UIManager.Instance.IntroScene(UI_Overlay.OverlayTypes.None);
                                };
                            }
                        }
                    }

                    if (onComplete == null && platformClient.authStatus == AuthStatus.Authed)
                    {
                        onComplete = delegate {
                            platformClient.FetchProfiles("playerIds", new List<string>() { platformClient.GetAccount().playerId }, false, false, null, null, null);
                            UIManager.Instance.IntroScene(UI_Overlay.OverlayTypes.None);
                        };
                    }

                    LoadMainMenu(null, onComplete);

                    return;
                }
            }
        }
        else
        {
            remoteNetworkManager.AdvanceTime(Time.unscaledDeltaTime);
        }
    }

    private void TickClients(float deltaTime)
    {
        simTime += deltaTime;

        foreach (var c in clients)
        {
            c.AdvanceTime(deltaTime);
        }

        // Advance the simulation
        while (running && simTime >= SEC_PER_TICK)
        {
            simTime -= SEC_PER_TICK;
            ClientTick();
        }
    }

    private void ClientTick()
    {
        inputManager.FlushInput();

        // Input processing is done on the UI / main thread
        // This should be put into the UI frame.
        inputManager.PollInput(SEC_PER_TICK);

        // Move the input into the sim tick.
        inputManager.GetInput(inputQueue);

        // Create a queue of blank inputs that doesn't have any button presses.
        blankInputQueue.Clear();
        foreach (var input in inputQueue)
        {
            var blankInput = new GameLogic.ServerCommands.InputCommand();
            blankInput.deltaTime = input.deltaTime;
            blankInput.inputID = input.inputID;
            blankInputQueue.Add(blankInput);
        }

        // Tick all of the client loops.
        for (int i = 0; clients != null && i < clients.Count; ++i)
        {
            var c = clients[i];
            
            if (localSim != null)
            {
                c.predictedInputEnabled = !localSim.game.debugGameRecorder.isPlaying && GameLogic.Game.gameConfiguration.debugParams.predictInput;
            }

            bool isCurrentClient = (currentClient == c);

            List<GameLogic.ServerCommands.InputCommand> queue =
                (cvars.debugCam || !isCurrentClient) ?
                    blankInputQueue.ToList() :
                    inputQueue;

            c.Tick(queue, isCurrentClient);
        }
    }

    void OnDestroy()
    {
        if (this == GMInstance)
        {
            StopLocalServer(true);
            if (remoteNetworkManager != null)
            {
                remoteNetworkManager.OnDestroy();
            }
        }
    }

    void OnApplicationQuit()
    {
        platformClient.Dispose();
    }

    public MatchClient AddClient()
    {
        INetworkManager nm = null;
        if (clients.Count == 0)
            nm = networkManager;
        else
            nm = CreateLocalNetworkManager();

        MatchClient client = new MatchClient(nm, this, levelId);
        clients.Add(client);
        return client;
    }

    public void CheckForRankedReconnectGame()
    {
        StartCoroutine(CheckForRankedReconnectGameCR());
    }

    System.Collections.IEnumerator CheckForRankedReconnectGameCR()
    {
        yield return new WaitUntil(() => UIManager.Instance != null);

        const float AUTH_TIMEOUT = 5.0f;
        float authTimeout = AUTH_TIMEOUT;
        while (platformClient.authStatus != AuthStatus.Authed)
        {
            yield return null;

            authTimeout -= Time.deltaTime;
            if (authTimeout <= 0.0f)
            {
                yield break;
            }
        }

        UIManager.Instance.CheckForRankedReconnectGame();
    }

    public void SendClientLoadedCommand()
    {
        for (int i = 0; i < clients.Count; ++i)
        {
            var client = clients[i];
            var clientLoadedCommand = new GameLogic.ServerCommands.ServerCommand();
            clientLoadedCommand.type = GameLogic.ServerCommands.ServerCommand.Type.ClientLoaded;
            client.networkManager.SendCommand(clientLoadedCommand, SendCommandFlags.Reliable);
        }
    }

    public void SendLoadLevelCommand(GameLogic.Level level, bool immediate = true)
    {
        // Send command to load a different level.
        GameLogic.ServerCommands.DEBUGSelectLevelCommand command = new GameLogic.ServerCommands.DEBUGSelectLevelCommand();
        command.levelID = level.id;
        command.immediate = immediate;
        networkManager.SendCommand(command.Pack(), SendCommandFlags.Reliable);
    }

    public bool LoadLevel(int levelId)
    {
        if(loadingScene)
            return false;

        bool bLoadingScene = true;

        // Start the final loading process
        var level = GameLogic.Level.GetLevelById(levelId);
        if (level != null)
        {
            if (level.tiledLevel)
            {
                if (this.levelId == levelId)
                {
                    LoadTiledScene(levelId);
                }
                else if (this.levelId == GameLogic.Level.SkinSelectID || this.levelId == GameLogic.Level.TeamSelectionGalleryID)
                {
                    StartCoroutine(YieldBeforeTiledLoad(levelId, 3.0f));
                }
                else
                {
                    LoadTiledScene(levelId);
                }
            }
            else
            {
                if (this.levelId != levelId)
                {
                    switch(levelId)
                    {
                        case GameLogic.Level.RoleSelectID:
                            // Do nothing (we already loaded the role select scene from playing match making
                            break;
                        case GameLogic.Level.MainMenuID:
                            if (this.levelId == GameLogic.Level.PostMatchID)//Wait for postMatch to load in main menu
                            {
                                this.levelId = levelId;
                                StartCoroutine(YieldBeforeSceneLoad(levelId, 1f, delegate { LoadMainMenu(); }));
                            }
                            else
                            {
                                LoadMainMenu();
                            }
                            
                            break;
                        case GameLogic.Level.LoadingID:
                            LoadLoadingScene();
                            break;
                        case GameLogic.Level.SkinSelectID:
                            if (this.levelId == GameLogic.Level.MainMenuID)
                            {
                                this.levelId = levelId;
                                StartCoroutine(LoadSceneFromMainMenu(levelId, level.assetName));
                            }
                            else if (this.levelId == GameLogic.Level.PostMatchID)//Wait for postMatch to load in main menu
                            {
                                this.levelId = levelId;
                                StartCoroutine(YieldBeforeSceneLoad(levelId, 1f, delegate {
                                    LoadScene(levelId, level.assetName);
                                    ClearNextLevelSprites();
                                }));
                            }
                            else
                            {
                                LoadScene(levelId, level.assetName);
                            }
                            break;
                        case GameLogic.Level.TeamSelectionGalleryID:
                            if (this.levelId == GameLogic.Level.MainMenuID)
                            {
                                this.levelId = levelId;
                                StartCoroutine(LoadSceneFromMainMenu(levelId, level.assetName));
                            }
                            else if (this.levelId == GameLogic.Level.PostMatchID)//Wait for postMatch to load in main menu
                            {
                                this.levelId = levelId;
                                StartCoroutine(YieldBeforeSceneLoad(levelId, 1f, delegate {
                                    LoadScene(levelId, level.assetName);
                                    ClearNextLevelSprites();
                                }));
                            }
                            else
                            {
                                LoadScene(levelId, level.assetName);
                            }
                            break;
                        default:
                            if (this.levelId == GameLogic.Level.PostMatchID)//Wait for postMatch to load in main menu
                            {
                                this.levelId = levelId;
                                StartCoroutine(YieldBeforeSceneLoad(levelId, 1f, delegate {
                                    LoadScene(levelId, level.assetName);
                                    ClearNextLevelSprites();
                                }));
                            }
                            else
                            {
                                LoadScene(levelId, level.assetName);
                            }
                            break;
                    }
                }
                else
                {
                    bLoadingScene = false;
                }
            }
        }
        else
        {
            Quit();
        }

        return bLoadingScene;
    }

    public void LoadTiledScene(int levelId)
    {
        LoadScene(levelId, GameManager.SceneNameTiledScene);
    }

    public void LoadLoadingScene()
    {
        LoadScene(GameLogic.Level.LoadingID, GameManager.SceneNameLoading);
    }

    public void LoadMainMenu(IEnumerator completeBeforeLaunchEnumerator = null, Action onComplete = null)
    {
        Reset();
        voiceChatManager.ConnectToPartyVoiceChannel(partyManager.GetActiveParty());
        profileCache.ClearNonPartyMembers();
        if (SceneManager.GetActiveScene().name == GameManager.SceneNameMainMenu)
        {
            UIManager.Instance.PopToFront();
            UIManager.Instance.ShowLastError();
        }
        else
        {
            LoadScene(GameLogic.Level.MainMenuID, GameManager.SceneNameMainMenu, completeBeforeLaunchEnumerator, onComplete);
        }
    }

    public void StartingMatchmaking()
    {
        UIManager.Instance.StartRemotePartyHeartbeatCoroutines();
        SetInMatch(true);
    }

    IEnumerator LoadSceneFromMainMenu(int id, string assetName)
    {
        loadSceneCount++;
        FindMatchUI findMatchUI = FindObjectOfType<FindMatchUI>();
        if(findMatchUI != null)
        {
            findMatchUI.animator.SetTrigger("Outro");
        }
        UIManager.Instance.ShowControllerPanel(false);
        yield return new WaitForSeconds(1.0f);
        loadSceneCount--;
        LoadScene(id, assetName);
    }

    IEnumerator YieldBeforeTiledLoad(int id, float yieldAmount)
    {
        loadSceneCount++;

        yield return new WaitForSecondsRealtime(yieldAmount);

        loadSceneCount--;

        LoadTiledScene(id);
    }

    IEnumerator YieldBeforeSceneLoad(int capturedLevelId, float yieldAmount, Action action)
    {
        yield return new WaitForSecondsRealtime(yieldAmount);

        if(this.levelId == capturedLevelId)
            action();

        yield break;
    }

    public void SpectateRandom()
    {
        Reset();
        StartLocalMatch();
        SpectateManager.WaitForRecording();

        inputManager.EnableUIControlsForMainController();

        LoadScene(GameLogic.Level.SpectateID, GameManager.SceneNameSpectate);
    }

    public void StartLocalServerMatch()
    {
        var ipAddress = "127.0.0.1";
        StartLocalServer(ipAddress, ipAddress, MatchType.Local);
        UIManager.Instance.DirectConnectToServer(ipAddress, 5000, true);
    }

    public bool TryShowControllerApplet(InputManager.PlayerMap player)
    {
        if((inputManager.GetButton(player, Rewired.CoreInputAction.Core_Buttons_ThumbstickClick) && inputManager.GetButtonDown(player, Rewired.CoreInputAction.Core_Buttons_OptionsButton)) ||
            (inputManager.GetButton(player, Rewired.CoreInputAction.Core_Buttons_OptionsButton) && inputManager.GetButtonDown(player, Rewired.CoreInputAction.Core_Buttons_ThumbstickClick)))
        {
            return true;
        }

        return false;
    }

    public void EnableControllerApplet(int val)
    {
        platformClient.TryShowControllerApplet(val);
    }

    public void StartLocalMatch()
    {
        isLocalMatch = true;
        SetInMatch(true);

        localSim = new LocalSimulation();
        networkManager = CreateLocalNetworkManager();
        AddMasterClient();
    }

    void AddMasterClient()
    {
        currentClient = AddClient();
        currentClient.isMasterClient = true;
    }

    public void StartTutorialSelection()
    {
        Reset();

        LoadScene(GameLogic.Level.TutorialSelectionID, GameManager.SceneNameTutorial);
    }

    public void RemoveCurrentClient()
    {
        if (currentClient != null)
            RemoveClient(currentClient);
    }

    public void StartTutorial(int levelId)
    {
        LoadingOverlay.fromTutorial = true;

        StartLocalMatch();
        GameLogic.ServerCommands.StartTutorialCommand tutorialCommand = new GameLogic.ServerCommands.StartTutorialCommand();
        tutorialCommand.levelID = levelId;
        networkManager.SendCommand(tutorialCommand.Pack(), SendCommandFlags.Reliable);
    }

    public void StartCustomMatch()
    {
        StartLocalMatch();

        GameLogic.ServerCommands.ServerCommand startCustomMatchCommand = new GameLogic.ServerCommands.ServerCommand(GameLogic.ServerCommands.ServerCommand.Type.DEBUGStartCustomMatch, null);
        networkManager.SendCommand(startCustomMatchCommand, SendCommandFlags.Reliable);
    }

    public void StartNetworkMatch()
    {
        isLocalMatch = false;

        SetInMatch(true);

        networkManager = remoteNetworkManager;

        AddMasterClient();
    }

    public bool AcceptingPlayerInvites()
    {
        bool acceptingPlayerInvites = false;

        if (inMatch)
        {
            if (currentClient != null && currentClient.gameLogic.gameState.matchType == MatchType.Custom)
            {
                acceptingPlayerInvites = true;
            }
        }
        else
        {
            acceptingPlayerInvites = true;
        }

        return acceptingPlayerInvites;
    }

    void LoadScene(int levelId, string sceneName, IEnumerator completeBeforeLaunchEnumerator = null, Action onComplete = null)
    {
        ++loadSceneCount;
        StartCoroutine(LoadSceneEnumerator(levelId, sceneName, completeBeforeLaunchEnumerator, onComplete));
    }

    IEnumerator LoadSceneEnumerator(int levelId, string sceneName, IEnumerator completeBeforeLaunchEnumerator = null, Action onComplete = null)
    {
        while (inLoadingScene)
            yield return null; // Wait for a previous loading scene to finish before loading another scene.

        inLoadingScene = true;

        OnLoadSceneStart();

        inputManager.FlushInput();

        var mediumsToNotInformLoading = new int[] { GameLogic.Level.MainMenuID, GameLogic.Level.TutorialSelectionID, GameLogic.Level.SpectateID, 1002};
        bool bInformPlatformLoading = true;
        if (mediumsToNotInformLoading.Contains(levelId))
        {
            bInformPlatformLoading = false;
        }
        if (GameLogic.Level.TeamSelectionGalleryID == levelId)
        {
            platformClient.SetStatus(GameLogic.Profile.Status.InGame);
        }
        var level = GameLogic.Level.GetLevelById(levelId);
        if(level != null && level.tiledLevel)
        {
            platformClient.SetStatus(GameLogic.Profile.Status.InGame);
        }

        if (bInformPlatformLoading && this.levelId != GameLogic.Level.LoadingID)
        {
            var currentLevel = GameLogic.Level.GetLevelById(this.levelId);
            if(currentLevel != null)
            {
                if(levelId != GameLogic.Level.PostMatchID && levelId != GameLogic.Level.SkinSelectID)
                    LoadingOverlay.loadingImageOverlay = levelId;
                LoadingOverlay.showLoadingImageOverlay = currentLevel.tiledLevel || sceneName == GameManager.SceneNameTiledScene;
                loadingSceneCanOutro = false;
            }

            // Redirect to loading scene here
            this.levelId = GameLogic.Level.LoadingID;

            LoadHexScreenshot();

            sceneName = GameManager.SceneNameLoading;
        }
        else
        {
            this.levelId = levelId;
        }

        yield return LoadSceneAndAssetsEnumerator(sceneName, completeBeforeLaunchEnumerator, onComplete);
    }

    IEnumerator LoadSceneAndAssetsEnumerator(string sceneName, IEnumerator completeBeforeLaunchEnumerator, Action onComplete)
    {
        bool prefetchGameplayAssets = false;

        // Fetch assets specific to scene before loading the scene itself
        var activeScene = SceneManager.GetActiveScene();
        string assetBundleName = null;
        switch (sceneName)
        {
            case SceneNameTiledScene:
                assetBundleName = AssetSystem.bundleGameplayName;
                prefetchGameplayAssets = true;
                break;
            case SceneNameSkinSelect:
                assetBundleName = AssetSystem.bundleGameplayName;
                break;
            case SceneNameMainMenu:
            case SceneNameSpectate:
            case SceneNameRoleSelect:
            case SceneNameCustomMatch:
                assetBundleName = AssetSystem.bundleMainMenuName;
                break;
            case SceneNamePostMatch:
                assetBundleName = AssetSystem.bundlePostMatchName;
                break;
            default:
                break;
        }
        if (assetBundleName != null)
        {
        
            yield return assetSystem.LoadMainAssetBundleEnumerator(assetBundleName);
           

        }

        if (prefetchGameplayAssets)
        {
            yield return PrefetchGameplayAssets();
        }

        if (sceneName != GameManager.SceneNameLoading &&
            sceneName != GameManager.SceneNameLaunchLogic &&
            sceneName != GameManager.SceneNameConfidentiality)
        {
            // Prefetch League assets on core main screen instead of only on social card.
            // This function does some caching regardless of loaded assets, so it is safe to call this multiple times.
            LeagueSpriteUtility.LoadSprites();
            notificationManager.Initialize();
            voiceChatManager.Initialize();
            SoundManager.Initialize();
            LoginToPlatform();
        }

        // Once other assets have loaded, load the actual scene
        if (activeScene.name != sceneName)
        {
			UnityEngine.AsyncOperation asyncOperation = SceneManager.LoadSceneAsync(sceneName);

            asyncOperation.allowSceneActivation = false;

            // Wait for next scene to load
            Scene nextScene = SceneManager.GetSceneByName(sceneName);
            while (!nextScene.IsValid())
            {
                yield return null;
            }


            while (!asyncOperation.isDone)
            {
                if (asyncOperation.progress >= 0.9f)
                {
                    if (completeBeforeLaunchEnumerator != null)
                    {
                        yield return StartCoroutine(completeBeforeLaunchEnumerator);
                    }
                        
                    asyncOperation.allowSceneActivation = true;
                }
                
                yield return null;
            }

            SceneManager.SetActiveScene(nextScene);
        }

        // Per scene initialization code
        switch (sceneName)
        {
            case SceneNameTiledScene:
            case SceneNameSkinSelect:
            case SceneNamePostMatch:
			case SceneNameCustomMatch:
			case SceneNameRoleSelect:
                MatchManager.Instance.Initialize(levelId);
                break;
            case SceneNameMainMenu:
                // Without the menu's screens (no art ships) no UIManager is up.
                UIManager.Instance?.Initialize();
                SetOnlineStatus();
                break;
        }

        SoundManager.PlaySceneStartAudio(sceneName);

        inLoadingScene = false;
        --loadSceneCount;
        Time.timeScale = 1.0f;
        OnLoadSceneComplete();

        if (sceneName != GameManager.SceneNameLoading && onComplete != null)
        {
            onComplete();
        }
        // Main menu POD intro animates only once when the game is first opened.
        else if (sceneName == GameManager.SceneNameMainMenu && UIManager.Instance != null && !UIManager.Instance.hasError)
        {
            UIManager.Instance.IntroScene(UI_Overlay.OverlayTypes.Pod);
        }

        // Force garbage collection here. Since this is likely the end of scene transition, this will give us a nice GC "refresh" when
        // we enter the scene.
        System.GC.Collect();
    }

    void SetOnlineStatus()
    {
        if (platformClient.authStatus == AuthStatus.Authed)
        {
            var status = GameLogic.Profile.Status.Online;
            Party party = partyManager.GetActiveParty();
            if (party != null && party.isRemoteParty)
            {
                status = GameLogic.Profile.Status.Member;
            }

            platformClient.SetStatus(status);
        }
    }

    void LoadHexScreenshot()
    {
        if(MatchManager.Instance != null)
        {
            MatchScoreUI matchScoreUI = MatchManager.Instance.matchScoreUI;
            if (matchScoreUI != null && matchScoreUI.screenshotForeground.sprite != null)
            {
                matchScoreUI.screenshotForeground.gameObject.SetActive(true);
                matchScoreUI.mask.gameObject.SetActive(false);
            }
        }
    }

    public void Reset()
    {
        if (networkManager != null)
        {
            networkManager.Disconnect();
            lastNetworkError = networkManager.GetLastError();
            networkManager = null;
        }

        StopLocalServer(false);

        partyManager.UnselectRoles();

        clients.Clear();
        currentClient = null;

        running = false;
        localSim = null;
        isLocalMatch = false;
        wasConnected = false;

        partyManager.EndHeartbeats();
        SetInMatch(false);
    }

    public void Quit()
    {
        if (inMatch)
        {
            LoadMainMenu();
        }
    }

    public LocalNetworkManager CreateLocalNetworkManager()
    {
        return new LocalNetworkManager(localSim, nextActorNr++);
    }

    public string GetVersion()
    {
        return GameLogic.Utility.Version.GetVersion(GameLogic.Game.staticPlatform);
    }

    public GameLogic.Utility.Version.VersionInfo GetVersionInfo()
    {
        return GameLogic.Utility.Version.GetVersionInfo(GameLogic.Game.staticPlatform);
    }

    public void SetInMatch(bool inMatch)
    {
        this.inMatch = inMatch;
        if (inMatch)
        {
            ClearNextLevelSprites();
            platformClient.SetStatus(GameLogic.Profile.Status.InGame);
        }
        else
        {
            SetOnlineStatus();
            inGameplay = false;
        }
    }

    public NetLib.NetChannelError ConsumeLastNetworkError()
    {
        NetLib.NetChannelError lastError = lastNetworkError;
        lastNetworkError = 0;
        return lastError;
    }

    public void AddPostMatchCaptureToNextLevel(UnityEngine.Sprite capture, int val)
    {
        _nextLevelSprites[val] = capture;
    }

    public void ClearNextLevelSprites()
    {
        for (int i = 0; i < _nextLevelSprites.Length; i++)
        {
            Destroy(_nextLevelSprites[i]);
            _nextLevelSprites[i] = null;
        }
    }

    public void StartupInternetConnections()
    {
        if (!internetConnectionsStarted)
        {
            internetConnectionsStarted = true;
        }
    }

    public void ShutdownInternetConnections()
    {
        if (internetConnectionsStarted)
        {
            GameSparks.Core.GS.Disconnect();
            internetConnectionsStarted = false;
        }
    }

    void ParseCommandLine()
    {
        string[] args = Environment.GetCommandLineArgs();

        for (int i = 1; i < args.Length; i++)
        {
            string arg = args[i];
            if (arg == "--ranked")
            {
                cvars.ranked = true;
            }
            else if (arg == "--unranked")
            {
                cvars.unranked = true;
            }
            else if (arg == "--quickmatch")
            {
                cvars.quickMatch = true;
            }
            else if (arg == "--spectator")
            {
                isSpectator = true;
            }
            else if (arg == "--skip-role-select")
            {
                cvars.skipRoleSelect = true;
            }
            else if (arg == "--auto-invite-friends")
            {
                cvars.autoInviteFriends = true;
            }
            else if (arg == "--auto-accept-invites")
            {
                cvars.autoAcceptInvites = true;
            }
            else if(arg == "--no-main-menu-video")
            {
                cvars.noMainMenuVideo = true;
            }
            else if( arg == "--account-name" &&
                i < args.Length - 1)
            {
                cvars.testAccountName = args[++i];
            }
            else if (arg == "--discord-instance" && i < args.Length - 1)
            {
                cvars.discordInstance = args[++i];
            }
            else if( arg == "--fail-pings" )
            {
                // Irregular ping timeouts
                // make pings fail for easier debugging
                cvars.failPings = true;
            }
        }
    }

    void InitializeCVars()
    {
        cvars.playbackScrubbingInterval     = 1000;

        cvars.debugCam                      = false;
        cvars.debugDisablePlayerBlinking    = false;
        cvars.voiceEnabled                  = true;
        cvars.autoAcceptInvites             = false;
        cvars.autoInviteFriends             = false;
        cvars.ranked                        = false;
        cvars.unranked                      = false;
        cvars.quickMatch                    = false;
        cvars.skipRoleSelect                = false;
        cvars.noMainMenuVideo               = false;
        cvars.respondToCheckStatus          = true;
        cvars.failPings                     = false;
        cvars.alwaysPing                    = false;
    }

    class ServerThreadParams
    {
        public string ipAddress;
        public string bindAddress;
        public GameLogic.MatchType matchType;
    }

    Thread serverThread = null;
    GameLogic.GameServer localGameServer = null;

    unsafe void ThreadProc(System.Object o)
    {
        var myThreadParams = (ServerThreadParams)o;

        // Set up the server.
        localGameServer = new GameLogic.GameServer();

        var config = new GameLogic.GameServer.StartupConfig();
        config.platform = new GamePlatformAsync(this, localGameServer);  // Use a GamePlatform that can be called off the main thread.
        config.logger = new BradeVik.KillerQueenX.Utility.Logger("Server");
        config.spectateManager = new SpectateManagerStub();
        config.playerStatsUpdater = new PlayerStatsUpdaterStub();
        config.errorReporter = new ErrorReporterStub();
        config.rankedDataReporter = new RankedDataReporterStub();
        config.ipAddress = myThreadParams.ipAddress;
        config.startPort = 5000;
        config.endPort = 5000;
        config.matchType = myThreadParams.matchType;
        config.bindAddress = myThreadParams.bindAddress;
        config.loopback = (myThreadParams.matchType == MatchType.Local);


        config.sendLoopbackPacketCallback = SendServerLoopbackPacket;

		var netCodePrivateKey = NetLib.Constants.GetServerConfig ();
		netCodePrivateKey.netcodePrivateKey = NetLib.Constants.NetCodeInsecurePrivateKey;

		localGameServer.Start(config, netCodePrivateKey);
    }

	unsafe void SendServerLoopbackPacket(IntPtr context, int clientIndex, byte* packetData, int packetBytes, UInt64 packetSequence)
    {
        remoteNetworkManager.ProcessServerLoopbackPacket(packetData, packetBytes, packetSequence);
    }

	public unsafe void ProcessClientLoopbackPacket(IntPtr context, int clientIndex, byte* packetData, int packetBytes, UInt64 packetSequence)
    {
        localGameServer.ProcessClientLoopbackPacket(context, clientIndex, packetData, packetBytes, packetSequence);
    }

    public void StartLocalServer(string ipAddress, string bindAddress, MatchType matchType)
    {
        var threadParams = new ServerThreadParams();
        threadParams.ipAddress = ipAddress;
        threadParams.bindAddress = bindAddress;
        threadParams.matchType = matchType;

        serverThread = new Thread(new ParameterizedThreadStart(ThreadProc));
        serverThread.Start(threadParams);
    }

    public void StopLocalServer(bool wait)
    {
        if (localGameServer != null)
        {
            localGameServer.QueueEvent(GameLogic.GameServer.ServerEvent.Type.Shutdown, null, 0);

            if (wait)
            {
                do
                {
                    // Spin...
                } while (localGameServer.isRunning);
            }
        }
    }

    public IEnumerator StopLocalServerCoroutine()
    {
        if (localGameServer != null)
        {
            StopLocalServer(false);

            while (localGameServer.isRunning)
            {
                // Spin...
                yield return null;
            }
        }
    }

    public void PostLaunchDebugRouting()
    {
        _ = platformClient.authStatus;
    }

    public struct ResourceLoadRequest
    {
        public delegate void completionHandlerDelegate(Stream resource);
        public string resourceName;
        public completionHandlerDelegate completionHandler;
    }

    private Queue<ResourceLoadRequest> resourceLoadQueue = new Queue<ResourceLoadRequest>();
    public void EnqueueResourceLoadRequest(ResourceLoadRequest request)
    {
        lock(resourceLoadQueue)
        {
            resourceLoadQueue.Enqueue(request);
        }
    }

    void ServiceResourceLoadRequests()
    {
        ResourceLoadRequest request = new ResourceLoadRequest();
        bool hasRequest = false;
        lock(resourceLoadQueue)
        {
            if(resourceLoadQueue.Count > 0)
            {
                hasRequest = true;
                request = resourceLoadQueue.Dequeue();
            }
        }

        if (hasRequest)
        {
            MemoryStream stream = null;
			TextAsset asset = (TextAsset)Resources.Load(request.resourceName);
            
            if (asset != null)
            {
                stream = new MemoryStream(asset.bytes);
            }

            request.completionHandler(stream);
        }
    }

    // Net Debug Calls
    void RemoveClient(MatchClient client)
    {
        int index = clients.IndexOf(client);
        if(index == clients.Count - 1 && index > 0)
            index--;

        var hadMasterClient = client.isMasterClient;

        client.networkManager.Disconnect();

        clients.Remove(client);

        SetClient(index);

        // If we just disconnected the master client, set the new client as master
        if (hadMasterClient)
        {
            currentClient.isMasterClient = hadMasterClient;
            masterClient = currentClient;
            networkManager = currentClient.networkManager;
        }
    }

    public void SetClient(int clientIndex)
    {
        MatchClient client = null;
        if (clientIndex >= clients.Count)
        {
            client = AddClient();
        }
        else
        {
            client = clients[clientIndex];
        }

        if (client != currentClient)
        {
            currentClient = client;
            currentClient.ResetInterpolation();
        }
    }

    public enum ClientError
    {
        None,
        SpectateNoRecordings,
        SpectateUnableToReachServer,
        PartyLeaderReturnedToMainMenu
    };

    ClientError clientError = ClientError.None;

    public void SetClientError(ClientError clientError)
    {
        this.clientError = clientError;
    }

    public ClientError PopClientError()
    {
        ClientError clientError = this.clientError;
        this.clientError = ClientError.None;
        return clientError;
    }

    void DEBUGHandleDebugInput()
    {
        if (!MiteVik.DevConView.Instance.IsOpen && !cvars.debugCam)
        {
            DEBUGHandleClientSwitchInput();
        }
    }

    void DEBUGHandleClientSwitchInput()
    {
        if (isLocalMatch)
        {
            if (Input.GetKeyUp(KeyCode.Backspace))
                RemoveClient(currentClient);

            if (Input.GetKeyUp(KeyCode.F1))
                SetClient(0);
            else if (Input.GetKeyUp(KeyCode.F2))
                SetClient(1);
            else if (Input.GetKeyUp(KeyCode.F3))
                SetClient(2);
            else if (Input.GetKeyUp(KeyCode.F4))
                SetClient(3);
            else if (Input.GetKeyUp(KeyCode.F5))
                SetClient(4);
            else if (Input.GetKeyUp(KeyCode.F6))
                SetClient(5);
            else if (Input.GetKeyUp(KeyCode.F7))
                SetClient(6);
            else if (Input.GetKeyUp(KeyCode.F8))
                SetClient(7);
        }
    }

    void DEBUGSendPostMatchData()
    {
        PostMatchMockData mockData = Resources.Load<PostMatchMockData>("PostMatchMockData");
        GameLogic.Stats.Tracker tracker = new GameLogic.Stats.Tracker();

        tracker.profiles = new List<GameLogic.Profile>();
        TestAccount account = null;
        int actorNr = 0;
        for (int i = 0; i < mockData.players.Length; ++i)
        {
            // Cascade through the client list to ensure each new MatchClient eventually gets made.
            if(i != 0)
            {
                SetClient(i);
            }

            PostMatchMockData.PlayerStats stats = mockData.players[i];
            GameLogic.Stats.PlayerMatchStats playerStats = new GameLogic.Stats.PlayerMatchStats();
            playerStats.team = stats.team;
            playerStats.entityType = stats.type;
            playerStats.entitySkin = stats.skin;
            playerStats.actorNr = stats.actorNr;
            playerStats.inputID = stats.inputId;
            playerStats.nickname = stats.nickname;
            playerStats.playerId = stats.playerId;
            playerStats.kills = stats.kills;
            playerStats.deaths = stats.deaths;
            playerStats.berries = stats.berries;
            playerStats.snail = stats.snail;
            playerStats.dropped = stats.dropped;
            // Add to stat tracker.
            tracker.playerMatchStats.Add(playerStats);
            // Add profile as well.
            GameLogic.Profile profile = new GameLogic.Profile();
            profile.rankedRankingData = new GameLogic.Profile.RankingData();
            profile.rankedRankingData.rating = stats.rankedRanking;
            profile.rankingAdjustment = stats.rankingAdjustment;
            profile.previousLeague = stats.previousLeague;
            profile.currentLeague = stats.currentLeague;
            profile.playerId = stats.playerId;

            profile.rankedRecord = new GameLogic.Profile.Record(stats.rankedWins, stats.rankedLoses);

            tracker.profiles.Add(profile);

            if (stats.makeAccountHolder)
            {
                account = new TestAccount();
                account.username = stats.nickname;
                profile.playerId = stats.playerId;
                profileCache.AddProfileToCache(profile);
                actorNr = stats.actorNr;
            }
        }

        (GMInstance.platformClient as TestClient)?.SetAccount(account);

        tracker.mapPool = mockData.mapPool.ToList();
        tracker.gameWinners = mockData.gameWinners;
        tracker.matchType = mockData.matchType;
        currentClient.networkManager.actorNr = actorNr;

        var setTrackerCommand = new GameLogic.ServerCommands.ServerCommand();
        setTrackerCommand.type = GameLogic.ServerCommands.ServerCommand.Type.DEBUGLoadPostMatchData;
        var data = tracker.Serialize();
        setTrackerCommand.command = data;

        GMInstance.networkManager.SendCommand(setTrackerCommand, SendCommandFlags.Reliable);
    }

    IEnumerator PrefetchGameplayAssets()
    {
        yield return ServerAnimator.PrefetchAnimatorControllers();
        yield return PrefetchGameplayAudio();
    }

    IEnumerator PrefetchGameplayAudio()
    {
        foreach (var audioEventConfigAsset in AudioEventConfig.Instance.audioEventAssets)
        {
            if (audioEventConfigAsset.assetType == AudioEventConfig.AudioEventAssetType.Gameplay)
            {
                yield return GMInstance.assetSystem.PrefetchAssetAsync<AudioEvent>(audioEventConfigAsset.fileName);
            }
        }
    }
}

/*
 * Drives the front-end menus through a stack of full-screen views (UIScreenStack, with
 * ScreenStackCursor marking the top), a second stack of overlay popups under overlayUI, a friends
 * list panel and the region selector in the info header. Awake deactivates the object and
 * registers the static Instance. Initialize must then run to reactivate it, bind UI input to
 * player zero, build the main menu as stack entry zero and subscribe to auth, matchmaker and party
 * events, which OnDestroy unsubscribes. Each frame, Update passes input to the top view and, at
 * the main menu, handles controller joining and the cancel, invite and leave-party buttons. Menu
 * choices go through Push and ValidateMenuAction. Matchmaking runs from a party status check
 * through optional role select to the FindMatch screen and MatchFinder, and failures come back as
 * alerts followed by PopToFront.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Rewired;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Video;
using DG.Tweening;
using TMPro;
using System.Linq;
using BradeVik.KillerQueenX;
using Rewired.Integration.UnityUI;
using NetLib;
using System.Runtime.CompilerServices;
using BradeVik.KillerQueenX.Utility;
using GameLogic.WebService.Model;
using GameLogic;
using MiteVik;
using Connection = GameLogic.WebService.Model.Connection;

public class UIManager : MonoBehaviour
{
    public GameObject[] Controllers;
    public GameObject contentContainer;
    public UI_Overlay overlayUI;
    public ControllerPanel controllerPanel;
    public GameObject alertPrefab;
    public ReconnectAlert reconnectAlertPrefab;
    public AskToJoinRequestAlert askToJoinRequestAlertPrefab;

    [HideInInspector]
    public UIView navMenu;

    [HideInInspector]
    public MatchFinder matchFinder;
    [HideInInspector]
    public NavItem.Type lastMenuAction;

    [SerializeField] private InfoHeader infoHeader;

    //-----------------------SCREEN STACK-------------------------------//
    public List<Screen> UIScreenStack = new List<Screen>();
    /// <summary>
    /// Index of the top screen in UIScreenStack, kept equal to UIScreenStack.Count - 1. It starts
    /// at -1 for an empty stack and becomes 0 once the main menu is pushed. AddScreenToStack,
    /// RemoveScreenFromStack and PopToFront move it together with the list. Many methods index the
    /// list with it directly and treat 0 as being on the main menu.
    /// </summary>
    private int ScreenStackCursor = -1;
    /// <summary>
    /// Cached state of the controller panel, so ShowControllerPanel only calls
    /// ToggleControllerPanel when the value changes; AnimateUI reads it to decide whether an
    /// incoming view must hide or restore the panel.
    /// </summary>
    private bool controllerPanelVisible = true;
    /// <summary>
    /// Name of the screen now on top; Push compares against it so that choosing the current screen
    /// again only refreshes it instead of pushing a duplicate.
    /// </summary>
    private string currentScreen;
    private GameManager gameManager;
    private InputManager inputManager;
    private UIMenuManager uiMenuManager;
    /// <summary>
    /// Open overlay popups in the order shown, with the last entry as the front one. While any
    /// entry exists, IsTopScreen and OnMainMenu report false, and Update skips focus recovery and
    /// ask-to-join handling.
    /// </summary>
    private List<GameObject> overlays;
    private AlertUI errorAlert;
    /// <summary>
    /// Requests arrive through the party manager event and wait here until
    /// CheckForPendingAskToJoinRequest, run from Update, finds no overlay open.
    /// </summary>
    private System.Collections.Generic.Queue<DiscordUtility.AskToJoinRequest> askToJoinQueue;
    [SerializeField] private FriendsList friendsList;

    //-------------------------------------------------------------------//
    private bool canInteract;
    /// <summary>
    /// True while AnimateUI runs a screen transition. Together with canInteract, which
    /// ToggleAllInteractions clears during a party status check, it makes CanInteract false so
    /// Update ignores menu input.
    /// </summary>
    private bool animatingUI;

    /// <summary>
    /// Set when a screen was entered from the friends list. When RemoveScreenFromStack gets back to
    /// the main menu, it reopens the friends list and clears this flag; while the flag is set,
    /// CloseFriendsList keeps the friends button hidden.
    /// </summary>
    [HideInInspector] public bool fromFriendsList;
    /// <summary>
    /// Left true by ShowLastError when it found a network or client error to report, and false when
    /// both were None.
    /// </summary>
    private bool _hasError;

    private static UIManager uiManager;

    public string ToLoad = "NavMenu";

    /// <summary>
    /// Screen names double as prefab names: AddScreenToStack loads Assets/Prefabs/UI/{name}.prefab,
    /// so Push(FindMatch) loads Assets/Prefabs/UI/FindMatch.prefab. Spectate, Tutorial, LocalPlay
    /// and Profile are handled by their own cases in Push instead.
    /// </summary>
    public const string MainMenu = "Main Menu";
    public const string Online = "Online";
    public const string PartyMenu = "Party Menu";
    public const string QuickMatch = "Quick Match";
    /// <summary>
    /// Also passed as the cancel button label of the login prompts.
    /// </summary>
    public const string Cancel = "Cancel";
    public const string FindMatch = "FindMatch";
    public const string Profile = "Profile";
    public const string PartyInvitationPrompt = "PartyInvitationPrompt";
    public const string RoleSelect = "RoleSelect";
    public const string Spectate = "Spectate";
    public const string LocalWireless = "AdHoc";
    public const string LocalPlay = "LocalPlay";
    public const string GenericPrompt = "GenericPrompt";
    public const string Tutorial = "Tutorial";
    
    private AudioEvent toggleSound;
    private AudioEvent cancelSound;
    /// <summary>
    /// PlatformPlayerPrefs key read by HasSeenUpdate; a stored value of 1 keeps the update alert
    /// from opening when the main menu is built.
    /// </summary>
    public const string KEY_SEEN_UPDATE = "SEEN_UPDATE_GEMINI";

    /// <summary>
    /// Guards ShowProfileEnumerator against overlapping fetches; the friends list refresh also
    /// skips listing profiles while it is set.
    /// </summary>
    bool profileRequestInProgress = false;
    /// <summary>
    /// Set while the friends list is opening and refreshing. ShowFriendsListEnumerator ignores new
    /// requests until the refresh callback, its error callback or a cancel press in Update clears
    /// it.
    /// </summary>
    bool friendRequestInProgress = false;

    /// <summary>
    /// A view counts as top only when no overlay is open and it is the last entry of the screen
    /// stack; with an empty stack the answer is false.
    /// </summary>
    public bool IsTopScreen(UIView view)
    {
        if(overlays.Count > 0)
        {
            return false;
        }
        int topIndex = UIScreenStack.Count;
        if (topIndex > 0 && UIScreenStack[topIndex - 1].view == view)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Both the global interaction flag and the transition flag must allow input; Update and
    /// UpdateActiveView check this before handling any menu input.
    /// </summary>
    public bool CanInteract { get { return canInteract && !animatingUI; } }
    public bool hasError { get { return _hasError; } }


    /// <summary>
    /// Awake sets the backing field and OnDestroy clears it, so this returns null before Awake and
    /// after the manager is destroyed.
    /// </summary>
    public static UIManager Instance
    {
        get
        {
            return uiManager;
        }
    }

    /// <summary>
    /// The object is deactivated at once, so Update does not run before Initialize. The singleton,
    /// overlay list and request queue exist from this point, and OnDestroy relies on them.
    /// </summary>
    private void Awake()
    {
        gameObject.SetActive(false);
        uiManager = this;
        gameManager = GameManager.GMInstance;
        inputManager = gameManager.inputManager;
        overlays = new List<GameObject>();
        askToJoinQueue = new System.Collections.Generic.Queue<DiscordUtility.AskToJoinRequest>();
    }

    public void Initialize()
    {
        gameObject.SetActive(true);
        // Limits the UI input module to the Rewired player behind input id 0, so only that player
        // navigates menus. If there is no such player, the module stops listening to all players
        // but keeps its previous id list. OnDestroy switches it back to all players.
        var rewiredModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();
        rewiredModule.UseAllRewiredGamePlayers = false;
        var player = gameManager.inputManager.PlayerByInputId(0);if (player != null) {
            rewiredModule.RewiredPlayerIds = new [] {player.rewiredPlayerId};
        }
        // MatchFinder is added as a component on this object and is initialised before its result
        // events are subscribed.
        canInteract = true;
        matchFinder = gameObject.AddComponent<MatchFinder>();
        toggleSound = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuToggle);
        cancelSound = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.simpleNotifyEscape);
    
        // Every handler added here is removed in OnDestroy, so any new subscription needs a
        // matching removal there.
        gameManager.platformClient.OnAuthStatusUpdated += AuthStatusChanged;
        inputManager.EnableUIControlsForAllControllers();
        matchFinder.Initialize(gameManager);
        matchFinder.OnJoinedRoomSuccess += OnJoinedRoomSuccess;
        matchFinder.OnJoinedRoomFailure += OnJoinedRoomFailure;

        var partyManager = gameManager.partyManager;
        partyManager.OnPartyUpdated += OnPartyUpdated;
        partyManager.OnPartyLeaderStartedMatchmaking += OnPartyLeaderStartedMatchmaking;
        partyManager.OnPartyLeaderStartedRoleSelect += OnPartyLeaderStartedRoleSelect;
        partyManager.OnReceivedPartyInvitation += OnReceivedPartyInvitation;
        partyManager.OnReceivedPartyStatus += OnReceivedPartyStatus;
        partyManager.OnPartyError += OnPartyError;
        partyManager.OnReceivedPartyDisbanded += OnReceivedPartyDisbanded;
        partyManager.OnReceivedAskToJoinRequest += OnReceivedAskAskToJoinRequest;
        
        // Order matters: the main menu and uiMenuManager must exist before ShowLastError, because
        // the alerts it opens go through ShowOverlay, which calls into uiMenuManager.
        LoadingOverlay.ClearLoadingImageOverlay();
        infoHeader.addControllerPrompt.ShowStartToJoin(true);
        InitMainMenu();
        ShowLastError();
        
        // Hides the add-controller prompt when the active party is a remote one.
        CheckAddControllerVisibility(partyManager.GetActiveParty());
    }

    /// <summary>
    /// Runs only while uiMenuManager is still null. The Main Menu screen becomes stack entry zero
    /// (cursor goes from -1 to 0), then the NavMenu prefab is created next to it and supplies
    /// navMenu and uiMenuManager. Because uiMenuManager is still null during that push, the
    /// CloseMenu call inside AddScreenToStack does nothing.
    /// </summary>
    private void InitMainMenu()
    {
        if (uiMenuManager == null)
        {
            currentScreen = MainMenu;
            AddScreenToStack(MainMenu, null);
            var mainMenu = (GameObject) Instantiate(gameManager.assetSystem.LoadAsset<GameObject>("NavMenu", "Assets/Prefabs/UI/NavMenu.prefab"));
            mainMenu.transform.SetParent(contentContainer.transform, false);
            navMenu = mainMenu.GetComponent<UIView>();
            uiMenuManager = navMenu.GetComponent<UIMenuManager>();
            controllerPanel.ToggleFriendsListButton(true);
            TogglePartyLeaderControls(gameManager.partyManager.isPartyLeader);
            // Moved to the last sibling so the header draws above the nav menu added just before.
            infoHeader.transform.SetAsLastSibling();
            // The update alert opens only when neither the stored preference nor the game
            // manager's flag marks the update as seen.
            if (!HasSeenUpdate() && !gameManager.seenUpdate)
            {
                ShowOverlay("UpdateAlert");
            }
        }
    }

    /// <summary>
    /// Sets the overlay type and fires the animator's IntroScene trigger; ShowError and
    /// ShowLastError call it with None before showing alerts.
    /// </summary>
    public void IntroScene(UI_Overlay.OverlayTypes type)
    {
        overlayUI.ShowOverlay(type);
        overlayUI.animator.SetTrigger("IntroScene");
    }

    /// <summary>
    /// Turns the overlay backdrop on or off and switches main menu and party widget interactivity
    /// the opposite way. ShowOverlay and the friends list call it with true; CloseFriendsList calls
    /// it with false.
    /// </summary>
    public void ActivateOverlay(bool active)
    {
        overlayUI.ShowOverlay(UI_Overlay.OverlayTypes.None);
        overlayUI.animator.SetBool("Enabled", active);
        uiMenuManager.ToggleMainMenuInteractable(!active);
        SetPartyWidgetActive(!active);
    }

    /// <summary>
    /// Both interactable and blocksRaycasts are switched, so the party widget neither takes focus
    /// nor catches pointer clicks while an overlay is up.
    /// </summary>
    private void SetPartyWidgetActive(bool active)
    {

        controllerPanel.partyWidgetCanvasGroup.interactable = active;
        controllerPanel.partyWidgetCanvasGroup.blocksRaycasts = active;

    }

    /// <summary>
    /// Both stored errors are taken before either is checked, so when a network error is reported,
    /// the client error popped with it is not shown. Network errors take priority; for example,
    /// LostConnection after a ranked match opens the reconnect alert instead of a text alert.
    /// </summary>
    public void ShowLastError()
    {
        NetChannelError lastError = gameManager.ConsumeLastNetworkError();
        GameManager.ClientError lastClientError = gameManager.PopClientError();
        _hasError = true;
        if(lastError != NetChannelError.None)
        {
            IntroScene(UI_Overlay.OverlayTypes.None);
            switch(lastError)
            {
                case NetChannelError.ServerFull:
                    ShowError(null, "Server is full. You can try spectating instead.");
                    break;
                case NetChannelError.General:
                    ShowError(null, "There was a problem connecting. Try again later.");
                    break;
                case NetChannelError.Dropped:
                    ShowError(null, "The party leader dropped you from the game server.");
                    break;
                case NetChannelError.Timeout:
                    ShowError(null, "You have been disconnected due to inactivity.");
                    break;
                case NetChannelError.StatsUpdate:
                    ShowError(null, "Error updating all players stats.");
                    break;
                case NetChannelError.LostConnection:
                    if(gameManager.lastMatchType == MatchType.Ranked)
                    {
                        ShowRankedReconnectAlert();
                    }
                    else
                    {
                        ShowError(null, "You have lost your connection to the game server.");
                    }
                    break;
                case NetChannelError.InvalidClientVersion:
                    // An invalid client version reuses the matchmaker failure path, which also
                    // notifies the party, resets matchmaking and pops to the main menu.
                    OnJoinedRoomFailure(MatchmakerClient.Error.InvalidClientVersion);
                    break;
                case NetChannelError.Cheating:
                    ShowError(null, "Dropped from game server. Cheating detected.");
                    break;
                default:
                    ShowError(null, "You have lost your connection to the game server.");
                    break;

            }
            return;
        }
        if(lastClientError != GameManager.ClientError.None)
        {
            IntroScene(UI_Overlay.OverlayTypes.None);
            switch(lastClientError)
            {
                case GameManager.ClientError.SpectateUnableToReachServer:
                    ShowError(null, "You were disconnected from the network.");
                    break;
                case GameManager.ClientError.SpectateNoRecordings:
                    ShowError(null, "No recordings available at this time.  Please try again later");
                    break;
                case GameManager.ClientError.PartyLeaderReturnedToMainMenu:
                    ShowError(null, "Party leader returned to the main menu");
                    // The leader has left the match, so leader-only controls are switched off.
                    TogglePartyLeaderControls(false);
                    break;
                // Client errors without a case show nothing but leave hasError true.
                default:

                    break;
            }
        }
        else
        {
            _hasError = false;
        }

    }

    /// <summary>
    /// Creates the reconnect alert under the overlay root and passes it this manager.
    /// </summary>
    void ShowRankedReconnectAlert(Connection connection = null)
    {
        var alert = Instantiate(reconnectAlertPrefab, overlayUI.transform);
        alert.Init(this);
    }

    /// <summary>
    /// True only with the main menu on top, no overlay open and the friends list inactive; Update
    /// requires it before PAUSE opens the region selector.
    /// </summary>
    public bool OnMainMenu
    {
        get { return ScreenStackCursor == 0 && overlays.Count == 0 && !friendsList.isActiveAndEnabled; }
    }

    // Update is called once per frame
    void Update()
    {
        // The top view gets its input every frame, gated only by CanInteract; the block below adds
        // handling that applies only on the main menu.
        UpdateActiveView();

        // On the main menu only: new controllers may join when the party manager allows it, then
        // the buttons of the active players are checked.
        if (ScreenStackCursor == 0 && CanInteract)
        {
            if (gameManager.partyManager.ControllersCanJoin())
            {
                gameManager.inputManager.PollPlayerJoin();
            }

            foreach (var player in inputManager.ActivePlayers())
            {

                // Everything inside the loop is skipped when the switchDemo game parameter is set.
                if (!GameLogic.Game.gameConfiguration.gameParams.switchDemo)
                {

                    // Only input id 0 drives the region selector and the invite button; the
                    // selector is given that player's last active controller.
                    if (player.inputId == 0)
                    {
                        infoHeader.regionSelect.SetInputDevice(player.player.controllers.GetLastActiveController());
                        
                        // PAUSE toggles the region selector only when it came from a joystick, the
                        // main menu is showing, and the selector is allowed to open.
                        if (inputManager.GetButtonDown(player, RewiredConsts.Action.PAUSE) && player.player.IsCurrentInputSource(RewiredConsts.Action.PAUSE, ControllerType.Joystick) && OnMainMenu && infoHeader.regionSelect.canOpen)
                        {
                            ToggleMainMenuRegionSelect();
                        }
                        else if(inputManager.GetButtonDown(player, RewiredConsts.Action.UIINVITE) && !infoHeader.regionSelect.open)
                        {
                            ShowFriendsList();
                        }
                    }

                    // Cancel is resolved front to back: close the region selector, else step back
                    // in the friends list, else leave a nav submenu when no overlay is up, else
                    // close the front overlay as a cancel, which that overlay may refuse.
                    if (inputManager.GetButtonDown(player, RewiredConsts.Action.UICANCEL))
                    {
                        if (infoHeader.regionSelect.open)
                        {
                            ToggleMainMenuRegionSelect();
                        }
                        else if (friendsList.isActiveAndEnabled)
                        {
                            // The pending refresh flag is dropped so the friends list can be
                            // reopened at once.
                            friendRequestInProgress = false;
                            friendsList.BackPressed();
                        }
                        else if (overlays.Count == 0 && uiMenuManager.InSubmenu())
                        {
                            uiMenuManager.NavButtonClicked(NavItem.Back);
                        }
                        else
                        {
                            CloseOverlay(true);
                        }
                        // Each handled branch ends the loop, so at most one player's action is
                        // processed per frame.
                        break;
                    }
                    else if (overlays.Count == 0 && inputManager.GetButtonDown(player, RewiredConsts.Action.UILEAVEPARTY) && GameManager.GMInstance.partyManager.GetActiveParty().isRemoteParty)
                    {
                        controllerPanel.LeaveParty();
                        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendGroupDisband));
                        break;
                    }
                    else if (gameManager != null)
                    {
                        if(gameManager.TryShowControllerApplet(player))
                        {
                            if (gameManager.platformClient != null) 
                            {
                                gameManager.platformClient.TryShowControllerApplet(0);
                            }
                        }
                        break;
                    }
                }



            }
        }
        

        // Focus recovery: when nothing active is selected and no overlay is open, the top screen's
        // UpdateUI is called again on every such frame.
        GameObject selectedGO = EventSystem.current.currentSelectedGameObject;

        if (overlays.Count == 0)
        {
            if (selectedGO == null || !selectedGO.activeInHierarchy)
            {
                if (UIScreenStack.Count > 0)
                {
                    UIScreenStack[ScreenStackCursor].view.UpdateUI();
                }
            }
            
            // Ask-to-join requests are processed only while no overlay is open.
            CheckForPendingAskToJoinRequest();
        }
    }

    /// <summary>
    /// Undoes Initialize: restores all-player UI input while the input system is still ready, then
    /// removes every handler and clears the singleton and request queue.
    /// </summary>
    void OnDestroy()
    {
        if (EventSystem.current != null && ReInput.isReady)
        {
            RewiredStandaloneInputModule rewiredModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();
            if (rewiredModule != null)
            {
                rewiredModule.UseAllRewiredGamePlayers = true;
            }
        }
        gameManager.platformClient.OnAuthStatusUpdated -= AuthStatusChanged;

        var partyManager = gameManager.partyManager;
        partyManager.OnPartyUpdated -= OnPartyUpdated;
        partyManager.OnPartyLeaderStartedMatchmaking -= OnPartyLeaderStartedMatchmaking;
        partyManager.OnPartyLeaderStartedRoleSelect -= OnPartyLeaderStartedRoleSelect;
        partyManager.OnReceivedPartyInvitation -= OnReceivedPartyInvitation;
        partyManager.OnReceivedPartyStatus -= OnReceivedPartyStatus;
        partyManager.OnPartyError -= OnPartyError;
        partyManager.OnReceivedPartyDisbanded -= OnReceivedPartyDisbanded;
        partyManager.OnReceivedAskToJoinRequest -= OnReceivedAskAskToJoinRequest;
        
        if (matchFinder != null)
        {
            matchFinder.OnJoinedRoomSuccess -= OnJoinedRoomSuccess;
            matchFinder.OnJoinedRoomFailure -= OnJoinedRoomFailure;
        }

        uiManager = null;
        askToJoinQueue.Clear();
    }

    #region UINavMenu Events


    /// <summary>
    /// Routes a menu choice by name. Spectate, Tutorial and LocalPlay play an outro and then run an
    /// action without pushing a screen; Spectate and Tutorial ignore the completion. Profile closes
    /// the menu and fetches a profile. FindMatch and RoleSelect tell the game manager that
    /// matchmaking is starting before their screen is pushed. Any other name is pushed as a prefab
    /// screen, with the completion run after its intro. A null completion becomes a no-op.
    /// </summary>
    public void Push(string view, System.Action completion = null)
    {
        if (completion == null)
        {
            completion = () => { };
        }

        if (currentScreen == view)//we are already on the menu that was selected, do nothing
        {
            UIScreenStack[ScreenStackCursor].view.UpdateUI();
        }
        else
        {
            switch (view)
            {
                // A name used only here: it cancels matchmaking and returns to the main menu.
                case "Cancel Network":
                    {
                        CancelQuickMatch();
                        break;
                    }
                case Spectate:
                    {
                        IEnumerator shrinkMenu = OutroToSceneLoad(view, () => { gameManager.SpectateRandom(); });
                        StartCoroutine(shrinkMenu);
                        break;
                    }
                case Tutorial:
                    {
                        IEnumerator shrinkMenu = OutroToSceneLoad(view, () => { StartTutorial(); });
                        StartCoroutine(shrinkMenu);
                        break;
                    }
                case LocalPlay:
                    {
                        IEnumerator shrinkMenu = OutroToSceneLoad(view, completion);
                        StartCoroutine(shrinkMenu);
                        break; 
                    }
                case Profile:
                    {
                        IEnumerator shrinkMenu = OutroToProfile();
                        StartCoroutine(shrinkMenu);
                        break; 
                    }
                case FindMatch:
                case RoleSelect:
                {
                    gameManager.StartingMatchmaking();
                    AddScreenToStack(view, completion);
                    break;
                }
                case LocalWireless:
                {
                    AddScreenToStack(view, completion);
                    break;
                }
                default:
                {
                    AddScreenToStack(view, completion);
                    break;
                }
            }

        }
    }

    public void StartRemotePartyHeartbeatCoroutines()
    {
        gameManager.partyManager.StartSendingHeartbeat();
        gameManager.partyManager.StartCheckingHeartbeat();
    }

    public void CheckForRankedReconnectGame()
    {
        StartCoroutine(CheckForRankedReconnectGameCR());
    }

    /// <summary>
    /// Asks the match finder whether a ranked game can be rejoined and shows the reconnect alert
    /// from its first callback; the other two callbacks are passed as null.
    /// </summary>
    public IEnumerator CheckForRankedReconnectGameCR()
    {

        yield return matchFinder.CheckForRankedReconnect(
            connection =>
            {
                ShowRankedReconnectAlert();
            },
            null,
            null
        );
    }

    /// <summary>
    /// Transition before a scene load: a pod overlay (purple for the tutorial, gold otherwise) and
    /// the outro of the main menu at stack index 0, then a half-second wait before the completion.
    /// Nothing is pushed onto the stack.
    /// </summary>
    IEnumerator OutroToSceneLoad(string view, System.Action completion = null)
    {
        overlayUI.ShowOverlay(UI_Overlay.OverlayTypes.Pod, view == Tutorial ? LevelUtility.Color.Purple : LevelUtility.Color.Gold);
        overlayUI.animator.SetTrigger("OutroScene");
        UIScreenStack[0].view.AnimateOutro();
        yield return new WaitForSeconds(0.5f);
        if (completion != null) { completion(); }
    }

    /// <summary>
    /// Routed through Push(LocalPlay), so the connection starts only after the half-second outro.
    /// </summary>
    public void DirectConnectToServer(string ipAddress, ushort port, bool loopback)
    {
        Push(LocalPlay, () => { matchFinder.DirectConnectToServer(ipAddress, port, loopback); });
    }

    public void StartUnrankedMatch()
    {
        StartMatchmakerFlow(NavItem.Type.QuickPlay);
    }

    public void StartRankedMatch()
    {
        StartMatchmakerFlow(NavItem.Type.Ranked);
    }

    public void StartCustomMatch()
    {
        StartMatchmakerFlow(NavItem.Type.CustomMatch);
    }

    /// <summary>
    /// First step of matchmaking. After validation, outstanding invitations are withdrawn, a party
    /// status check is requested, input is locked with ToggleAllInteractions(false) and a waiting
    /// prompt is shown. The flow resumes in OnReceivedPartyStatus, which unlocks input and, if
    /// everyone is ready, calls the private StartMatchmakerFlow, which reads lastMenuAction.
    /// </summary>
    public void StartMatchmakerFlow(NavItem.Type type)
    {
        if (ValidateMenuAction(type))
        {
            var partyManager = gameManager.partyManager;
            partyManager.WithdrawInvitations();
            partyManager.CheckPartyStatus();
            ToggleAllInteractions(false);

            string header;
            string body;
            // Remote parties wait for their members; a local party goes straight to finding a
            // region.
            if (partyManager.GetActiveParty().isRemoteParty)
            {
                header = "Waiting on Party";
                body = "Waiting for all party members to join";
            }
            else
            {
                header = "Connecting";
                body = "Finding the best region";
            }

            ShowOverlay(UIManager.GenericPrompt).GetComponent<GenericPopupPrompt>().SetupPrompt(header, body);
            lastMenuAction = type;
        }
    }

    /// <summary>
    /// Second step: custom matches and the skipRoleSelect cvar go straight to FindMatch. Otherwise
    /// the party is told that role select began, and RoleSelect is pushed with a completion that
    /// plays the intro scene.
    /// </summary>
    private void StartMatchmakerFlow()
    {
        var skipRoleSelect = gameManager.cvars.skipRoleSelect;
        if (lastMenuAction == NavItem.Type.CustomMatch)
        {
            skipRoleSelect = true;
        }

        if (skipRoleSelect)
        {
            StartFindMatchmakerMatch();
            return;
        }

        gameManager.partyManager.NotifyPartyStartedRoleSelect();
        Push(UIManager.RoleSelect, () => { IntroScene(UI_Overlay.OverlayTypes.None); });
    }

    /// <summary>
    /// Validates lastMenuAction again, since party or sign-in state may have changed while waiting,
    /// then pushes FindMatch. The completion runs after the screen's intro and maps the menu action
    /// to a match type, e.g. QuickPlay to Unranked, before matchmaking starts.
    /// </summary>
    public void StartFindMatchmakerMatch()
    {
        if (ValidateMenuAction(lastMenuAction))
        {
            Push(FindMatch, () =>
            {
                IntroScene(UI_Overlay.OverlayTypes.None);
                gameManager.isSpectator = false;
                MatchType type;
                switch (lastMenuAction)
                {
                    case NavItem.Type.Ranked:
                        type = MatchType.Ranked;
                        break;
                    case NavItem.Type.QuickPlay:
                        type = MatchType.Unranked;
                        break;
                    case NavItem.Type.CustomMatch:
                        type = MatchType.Custom;
                        break;
                    // An unexpected action is logged and falls back to an unranked match instead
                    // of aborting.
                    default:
                        Debug.LogError("Invalid menu action for matchmaker: " + lastMenuAction);
                        type = MatchType.Unranked;
                        break;
                }
                matchFinder.StartMatchmaking(type);
            });
        }
    }

    public void StartLocalMatchLegacy()
    {
        if (ValidateMenuAction(NavItem.Type.LocalPlay))
        {
            gameManager.StartLocalMatch();
        }
    }

    public void StartTutorial()
    {
        if (ValidateMenuAction(NavItem.Type.Tutorial))
        {
            TutorialSelection.playCompleteAnim = false;
            gameManager.StartTutorialSelection();
        }
    }

    public void StartLocalMatch()
    {
        if(ValidateMenuAction(NavItem.Type.LocalPlay))
        {
            gameManager.StartLocalServerMatch();
        }
    }

    public void StartLocalWireless()
    {
    }

    /// <summary>
    /// Closes the nav menu and hides the friends button, waits half a second, then shows the
    /// signed-in player's profile.
    /// </summary>
    IEnumerator OutroToProfile()
    {
        uiMenuManager.CloseMenu();
        controllerPanel.friendsListButton.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.5f);
        ShowProfile();
    }

    public void ShowProfile()
    {
        var platform = GameManager.GMInstance.platformClient;
        ShowProfile(platform.GetAccount().playerId);
    }

    public void ShowProfile(string userId)
    {
        StartCoroutine(ShowProfileEnumerator(userId));
    }

    /// <summary>
    /// Nothing here yields, so the body runs at once and the result arrives through callbacks. The
    /// fetch requests one id under the key playerIds. On success the first profile is pushed as a
    /// screen and the menu is closed; on error the menu reopens with an alert. Every path that sets
    /// the flag also clears it.
    /// </summary>
    private IEnumerator ShowProfileEnumerator(string playerId)
    {
        // The request is ignored while another profile fetch is running. When no profile is found
        // the menu is reopened and the flag is cleared.
        if (ValidateMenuAction(NavItem.Type.Profile) && !profileRequestInProgress)
        {
            profileRequestInProgress = true;
            var platform = GameManager.GMInstance.platformClient;
            platform.FetchProfiles("playerIds", new List<string>(){playerId}, true, false, null, profiles =>
            {
                if (profiles == null || profiles.Count == 0)
                {
                    Debug.Log("No profiles found!");
                    uiMenuManager.OpenMenu();
                    profileRequestInProgress = false;
                }
                else
                {
                    var profile = profiles[0];
                    ShowProfile(profile);
                    uiMenuManager.CloseMenu();
                    profileRequestInProgress = false;
                }

            }, () =>
            {
               uiMenuManager.OpenMenu();
               ShowError(null, "Unable to fetch profile at this time");
               profileRequestInProgress = false;
            });
        }
        yield break;
    }

    /// <summary>
    /// Builds the Profile screen from its prefab and hands it the data. When the profile belongs to
    /// the signed-in player, it is also stored on the platform client. The prepared object is then
    /// pushed as a screen.
    /// </summary>
    public void ShowProfile(GameLogic.Profile profile)
    {
        var profileGameObject = Instantiate(gameManager.assetSystem.LoadAsset<GameObject>(UIManager.Profile,
            string.Format("Assets/Prefabs/UI/{0}.prefab", UIManager.Profile)));
        profileGameObject.GetComponent<Profile>().profile = profile;
        var platform = GameManager.GMInstance.platformClient;
        if (profile.playerId == platform.GetAccount().playerId)
        {
            platform.AssignProfile(profile);
        }

        AddScreenToStack(UIManager.Profile, profileGameObject);
        SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendProfile));
    }

    /// <summary>
    /// Cancels the match finder and resets the game manager, tells party members the leader
    /// cancelled, then returns to the main menu.
    /// </summary>
    public void CancelQuickMatch()
    {
        Debug.Log("Cancelling find match");
        SoundManager.PlaySFX(cancelSound);
        ResetRankedMatch();
        gameManager.partyManager.NotifyPartyErrorOccured("Party leader cancelled matchmaking");
        PopToFront();
    }

    public void CancelSpectate()
    {
        gameManager.Reset();
        PopToFront();
    }

    public void ResetRankedMatch()
    {
        matchFinder.Cancel();
        gameManager.Reset();
    }

    /// <summary>
    /// Pops the top screen with an animated transition; the completion runs after the revealed
    /// screen's intro. At the main menu it only refreshes the view.
    /// </summary>
    public void Pop(System.Action completion = null)
    {
        RemoveScreenFromStack(completion);
    }

    /// <summary>
    /// Keeps index 0 and discards everything above it. Example with cursor 3 and the list [Main
    /// Menu, A, B, C]: the loop removes B and then A, leaving [Main Menu, C]; C is removed
    /// afterwards, leaving [Main Menu] with cursor 0. With cursor 0 nothing happens.
    /// </summary>
    public void PopToFront()
    {
        if (ScreenStackCursor > 0)
        {
            Screen topScreen = UIScreenStack[ScreenStackCursor];

            for (int i = ScreenStackCursor - 1; i > 0; --i)
            {
                var screen = UIScreenStack[i];
                UIScreenStack.Remove(screen);
                Destroy(screen.view.gameObject);
            }

            // The cursor is reset before the main menu's Intro trigger. The old top screen is
            // removed and destroyed last and immediately, while Pop delays destruction by half a
            // second.
            ScreenStackCursor = 0;
            Screen frontScreen = UIScreenStack[0];
            UIView frontView = frontScreen.view;
            frontView.GetComponent<Animator>().SetTrigger("Intro");
            currentScreen = frontScreen.name;
            UIScreenStack.Remove(topScreen);
            Destroy(topScreen.view.gameObject);

            // Back at the main menu, the nav menu and the start-to-join prompt hidden by
            // AddScreenToStack reappear, then the view and controller panel refresh.
            OpenMenu();
            infoHeader.addControllerPrompt.ShowStartToJoin(true);
            frontView.UpdateUI();
            frontView.UpdateControllerPanel();
        }

        
    }

    /// <summary>
    /// uiMenuManager is null until InitMainMenu has run, so this and CloseMenu do nothing before
    /// then.
    /// </summary>
    public void OpenMenu()
    {
        if (uiMenuManager != null)
        {
            uiMenuManager.OpenMenu();
        }
    }

    public void CloseMenu()
    {
        if (uiMenuManager != null)
        {
            uiMenuManager.CloseMenu();
        }
    }

    /// <summary>
    /// Shows a warning alert as the front overlay. IntroScene(None) runs first so the overlay layer
    /// is in its idle state, and the alert is created under the overlay root.
    /// </summary>
    public GameObject ShowError(string title, string body, string confirmText = "OK", System.Action dismissCallback = null)
    {
     Debug.Log("---- SHOW ERROR ");
      IntroScene(UI_Overlay.OverlayTypes.None);
        var alert = Instantiate(alertPrefab, overlayUI.transform);
        var alertUI = alert.GetComponent<AlertUI>();
        alertUI.type = AlertUI.Type.Warning;

        // A null title or body hides that text element instead of leaving it blank.
        if (title == null)
        {
            alertUI.titleText.gameObject.SetActive(false);
        }
        else
        {
            alertUI.titleText.SetText(title);
        }

        if (body == null)
        {
            alertUI.bodyText.gameObject.SetActive(false);
        }
        else
        {
            alertUI.bodyText.SetText(body);
        }

        // The confirm button is added only for a label that is not empty or whitespace; with such
        // a label, the alert has no button of its own.
        if (!StringExtensions.IsNullOrWhitespace(confirmText))
        {
            var button = Instantiate(alertUI.cancelButtonPrefab, alertUI.buttonContainer.transform);
            button.GetComponent<DropShadowText>().SetText(confirmText);
            // A click runs the caller's callback first, then closes the front overlay, clears
            // focus and makes the main menu usable again.
            button.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() =>
            {
                if (dismissCallback != null)
                {
                    dismissCallback();
                }

                CloseOverlay();
                EventSystem.current.SetSelectedGameObject(null);
                uiMenuManager.ToggleMainMenuInteractable(true);
            });
        }

        // The alert joins the overlay list like any other popup; callers receive null, not the
        // alert object.
        ShowOverlay(alert);


        return null;
    }

    public void ShowRegionSelect(RegionSelect.OnRegionClickedDelegate completion)
    {
        // The caller's handler is added to the click event of the new RegionSelect overlay.
        ShowOverlay("RegionSelect").GetComponent<RegionSelect>().OnRegionClicked += completion;
    }

    /// <summary>
    /// Focus is cleared in both directions. Opening locks the main menu first; closing unlocks it
    /// after the selector has closed.
    /// </summary>
    public void ToggleMainMenuRegionSelect()
    {
        if(!infoHeader.regionSelect.open)
        {
            EventSystem.current.SetSelectedGameObject(null);
            ToggleMainMenuInteractable(false);
            infoHeader.regionSelect.OpenRegionSelect();
        }
        else
        {
            EventSystem.current.SetSelectedGameObject(null);
            infoHeader.regionSelect.CloseRegionSelect();
            ToggleMainMenuInteractable(true);
        }
    }

    /// <summary>
    /// Loads Assets/Prefabs/UI/{viewName}.prefab; for example, "UpdateAlert" loads
    /// UpdateAlert.prefab. The object is parented under the overlay root, keeping its local layout,
    /// and registered as the front overlay.
    /// </summary>
    public GameObject ShowOverlay(string viewName)
    {
        var go = (GameObject)Instantiate(gameManager.assetSystem.LoadAsset<GameObject>(viewName, string.Format("Assets/Prefabs/UI/{0}.prefab", viewName)));
        go.transform.SetParent(overlayUI.transform, false);

        ShowOverlay(go);

        return go;
    }

    /// <summary>
    /// The object is added to the list, the backdrop is enabled and the menu locked. For a UIView,
    /// its intro coroutine then starts, followed by UpdateUI and Init.
    /// </summary>
    public void ShowOverlay(GameObject go)
    {
        overlays.Add(go);
        ActivateOverlay(true);
        uiMenuManager.ToggleMainMenuInteractable(false);
        UIView view = go.GetComponent<UIView>();
        if (view != null)
        {
            StartCoroutine(view.PlayIntro());
            view.UpdateUI();
            view.Init();
        }
    }

    /// <summary>
    /// Closes the front overlay. A UIView overlay is removed from the list, and the overlay behind
    /// it refreshes before the close is decided; an overlay without a UIView is destroyed directly.
    /// </summary>
    public void CloseOverlay(bool closeFromInput = false)
    {
        if (overlays.Count > 0)
        {
            GameObject overlay = overlays.Last();
            UIView view = overlay.GetComponent<UIView>();
            if (view != null)
            {
                overlays.RemoveAt(overlays.Count - 1);
                if(overlays.Count > 0)
                {
                    UIView front = overlays.Last().GetComponent<UIView>();
                    if(front != null)
                    {
                        front.UpdateUI();
                    }
                }
                
                // A cancel press closes the overlay only if the view allows it. Otherwise the
                // overlay is put back on top, and the method returns before the backdrop or the
                // friends list are touched.
                if(!closeFromInput || view.CanBeClosedByCancel())
                {
                    view.WillDismiss();
                    Destroy(overlay);
                }
                else
                {
                    overlays.Add(overlay);
                    return;
                }

                
            }
            else
            {
                Destroy(overlay);
            }

            // Once the last overlay is gone, the backdrop turns off and the main menu and party
            // widget become usable again.
            if(overlays.Count == 0)
            {
                overlayUI.animator.SetBool("Enabled", false);
                ToggleMainMenuInteractable(true);
                SetPartyWidgetActive(true);
            }
        }

        // The friends list is closed here too, so every call that gets this far, including the one
        // in AddScreenToStack, also dismisses it.
        if (friendsList.gameObject.activeSelf)
        {
            friendsList.CloseFriendsList(true);
        }

    }

    public bool HasSeenUpdate()
    {
        return PlatformPlayerPrefs.GetInt(KEY_SEEN_UPDATE, 0) == 1;
    }

    public void ShowControllerPanel(bool show)
    {
        if (show != controllerPanelVisible)
        {
            controllerPanel.ToggleControllerPanel(show);
            controllerPanelVisible = show;
        }
    }

    /// <summary>
    /// canInteract gates all input in Update and UpdateActiveView, so false here freezes the menus
    /// until something such as OnReceivedPartyStatus turns it back on.
    /// </summary>
    public void ToggleAllInteractions(bool val)
    {
        canInteract = val;
        ToggleMainMenuInteractable(val);
    }

    /// <summary>
    /// Besides the nav menu, this shows or hides the party controls, sets their interactivity and
    /// alpha (1 or 0), and shows or hides the friends list button.
    /// </summary>
    public void ToggleMainMenuInteractable(bool val)
    {
        if (uiMenuManager != null)
        {
            uiMenuManager.ToggleMainMenuInteractable(val);
        }
        controllerPanel.ShowPartyControls(val);
        controllerPanel.partyControls.GetComponent<CanvasGroup>().interactable = val;
        controllerPanel.partyControls.GetComponent<CanvasGroup>().alpha = val ? 1 : 0;
        controllerPanel.friendsListButton.gameObject.SetActive(val);
    }

    /// <summary>
    /// A background click closes the region selector if it is open, otherwise it clears the
    /// selected party member.
    /// </summary>
    public void BackgroundClicked()
    {
        if (infoHeader.regionSelect.open)
        {
            ToggleMainMenuRegionSelect();
        }
        else
        {
            controllerPanel.partyWidget.DeselectPartyMember();
        }
    }

    #endregion

    #region Platform Events

    /// <summary>
    /// Closes the "Logging in" prompt opened by DoTryLogin before reporting the result.
    /// </summary>
    void OnLoginSuccess()
    {
        CloseOverlay();
        ShowError(null, "Login Success!");
    }

    /// <summary>
    /// Closes the login prompt and offers a retry that goes back through DoTryLogin; the cancel
    /// choice does nothing further.
    /// </summary>
    void OnLoginFailure()
    {
        CloseOverlay();
        Debug.Log("Login Failure..");
        ShowOverlay(GenericPrompt).GetComponent<GenericPopupPrompt>().SetupPrompt("Error: Not Logged In", "Would you like to try logging in?", "OK", DoTryLogin, Cancel, () => { });
    }

    /// <summary>
    /// The login coroutine is started on the game manager, so its lifetime follows that object
    /// rather than this one; its callbacks are OnLoginSuccess and OnLoginFailure.
    /// </summary>
    void DoTryLogin()
    {
        ShowOverlay(GenericPrompt).GetComponent<GenericPopupPrompt>().SetupPrompt("Logging in", "Attempting to sign in");
        GameManager.GMInstance.StartCoroutine(gameManager.platformClient.DoLoginFlow(false, OnLoginSuccess, OnLoginFailure));
    }

    #endregion

    #region Lobby Events

    /// <summary>
    /// Allows at most four members; for example, five shows an error and returns false.
    /// </summary>
    bool ValidateLocalWireless(int partyMemberCount)
    {
        if (partyMemberCount > 4)
        {
            ShowError(null, "Only 4 party members are allowed in this game mode");
            return false;
        }

        return true;
    }
    /// <summary>
    /// Decides whether the player may perform a menu action and shows an error or a login prompt
    /// when refusing, so callers only check the bool. The rules split three ways: signed out, party
    /// leader, and other members.
    /// </summary>
    public bool ValidateMenuAction(NavItem.Type type)
    {
        // Signed out: only local play, local wireless within the member limit and a solo tutorial
        // pass. Any other action returns to the main menu, offers a login and returns false.
        if (gameManager.platformClient.authStatus != AuthStatus.Authed)
        {
            switch (type)
            {
                case NavItem.Type.LocalPlay:
                    return true;
                case NavItem.Type.LocalWireless:
                    return ValidateLocalWireless(gameManager.partyManager.activePartyMemberCount);
                case NavItem.Type.Tutorial:
                {
                    // The tutorial needs a lone local player: being in a remote party or having
                    // two or more active members is refused.
                    if (gameManager.partyManager.InRemoteParty() || gameManager.partyManager.activePartyMemberCount > 1)
                    {
                        ShowError(null, "You cannot play the tutorial while in a party");
                        return false;
                    }
                    return true;
                }
                default:
                    PopToFront();
                    ShowOverlay(GenericPrompt).GetComponent<GenericPopupPrompt>().SetupPrompt("Error: Not Logged In",
                        "You must log in to complete this action. Would you like to try logging in?", "OK",
                        DoTryLogin, Cancel, () => { });
                    return false;
            }
        }

        // The leader may start most actions. QuickPlay and Ranked need at most four members, and
        // types without a case, such as CustomMatch, Profile and None, pass.
        if (gameManager.partyManager.isPartyLeader)
        {
            switch (type)
            {
                case NavItem.Type.QuickPlay:
                case NavItem.Type.Ranked:
                    if (gameManager.partyManager.activePartyMemberCount > 4)
                    {
                        ShowError(null, "Only 4 party members are allowed in this game mode");
                        return false;
                    }
                return true;

                case NavItem.Type.Spectate:
                    if (gameManager.partyManager.InRemoteParty())
                    {
                        ShowError(null, "You cannot spectate while in a party");
                        return false;
                    }
                    return true;

                case NavItem.Type.Tutorial:
                    {
                        if (gameManager.partyManager.InRemoteParty() || gameManager.partyManager.activePartyMemberCount > 1)
                        {
                            ShowError(null, "You cannot play the tutorial while in a party");
                            return false;
                        }
                        return true;
                    }
                case NavItem.Type.LocalPlay:
                    {
                        bool val = gameManager.partyManager.InRemoteParty();
                        if (val)
                        {
                            ShowError(null, "You cannot play a local match while in a party");
                            return false;
                        }
                        return true;
                    }
                case NavItem.Type.LocalWireless:
                    return ValidateLocalWireless(gameManager.partyManager.activePartyMemberCount);
                default:
                        return true;
            }
        }
        else
        {
            // A member who is not the leader cannot start matches, spectate or play the tutorial.
            // Profile passes, LocalWireless follows the member limit, and types without a case
            // fall through to false.
            switch (type)
            {
                case NavItem.Type.LocalPlay:
                {
                    bool val = gameManager.partyManager.InRemoteParty();
                    if (val)
                    {
                        ShowError(null, "You cannot play a local match while in a party");
                        return false;
                    }
                    return false;
                }
                case NavItem.Type.QuickPlay:
                case NavItem.Type.Ranked:
                case NavItem.Type.CustomMatch:
                    ShowError(null, "Only the party leader can start a match");
                    return false;

                case NavItem.Type.Spectate:
                    ShowError(null, "You cannot spectate while in a party");
                    return false;

                case NavItem.Type.Tutorial:
                    ShowError(null, "You cannot play the tutorial while in a party");
                    return false;
                
                case NavItem.Type.Profile:
                    return true;

                case NavItem.Type.LocalWireless:
                    return ValidateLocalWireless(gameManager.partyManager.activePartyMemberCount);

            }
        }

        // Reached only for non-leader action types without a case, such as None, which
        // ShowFriendsList passes in.
        return false;
    }

    public void ShowFriendsList()
    {
        StartCoroutine(ShowFriendsListEnumerator());
    }

    /// <summary>
    /// Opens only when the panel is hidden, the None action validates, no refresh is pending and
    /// the main menu is on top. Because None is validated, a signed-in member who is not the leader
    /// is refused, and a signed-out player gets the login prompt. The intro plays before the
    /// friends refresh starts, and both refresh callbacks clear friendRequestInProgress.
    /// </summary>
    public IEnumerator ShowFriendsListEnumerator()
    {
        if (!friendsList.gameObject.activeSelf && ValidateMenuAction(NavItem.Type.None) && !friendRequestInProgress && ScreenStackCursor == 0)
        {
            friendRequestInProgress = true;
            ActivateOverlay(true);
            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.friendPanelIn));
            friendsList.gameObject.SetActive(true);
            // CloseFriendsList() is called here only to create its enumerator, which the friends
            // list receives; the final callback makes the main menu usable again.
            friendsList.Init(FriendsList.MenuType.MainMenu, new FriendsList.FriendsListController(), CloseFriendsList(), () => { ToggleMainMenuInteractable(true); });
            controllerPanel.ToggleFriendsListButton(false);
            yield return friendsList.PlayIntro();
            GameManager.GMInstance.platformClient.RefreshFriendsList(() => {
                GameManager.GMInstance.platformClient.GetFriends();
                if(!profileRequestInProgress)
                {
                    friendsList.ListProfiles();
                }
                friendRequestInProgress = false;
            }, () => {
                friendRequestInProgress = false;
            });
        }
    }

    /// <summary>
    /// Plays the outro and restores the friends button only on the main menu when no friends-list
    /// push is pending, then lifts the overlay backdrop.
    /// </summary>
    IEnumerator CloseFriendsList()
    {
        yield return friendsList.PlayOutro();
        if (ScreenStackCursor == 0 && !fromFriendsList)
        {
            controllerPanel.ToggleFriendsListButton(true);
        }
        ActivateOverlay(false);
    }

    #endregion

    #region Matchmaker Events

    private void OnJoinedRoomSuccess()
    {
        gameManager.StartNetworkMatch();
    }

    /// <summary>
    /// Turns a matchmaker error into alert text, then always resets matchmaking and returns to the
    /// main menu. Cancelled leaves the text null, so no alert appears. ExistingRankedGame shows the
    /// reconnect alert in place of its text. The party manager is told in every case, with the text
    /// or null.
    /// </summary>
    private void OnJoinedRoomFailure(MatchmakerClient.Error error)
    {
        Debug.Log("Failed to join server!");

        string alertText = null;

        switch (error)
        {
            case MatchmakerClient.Error.WebServiceError:
                alertText = "There was a problem communicating with the matchmaker. Please try again.";
                break;
            case MatchmakerClient.Error.TimedOut:
                alertText = "Matchmaking timed out";
                break;
            case MatchmakerClient.Error.InvalidClientVersion:
                alertText = "An update is required to play online. Please update the application.";
                break;
            case MatchmakerClient.Error.OutsideTimeWindow:
                alertText = "The beta is playable daily from 7:00PM to 5:00AM ET.  Please come back during those hours.";
                break;
            case MatchmakerClient.Error.NoGames:
                alertText = "Could not find a game to join.";
                break;
            case MatchmakerClient.Error.InRankedTimeout:
                // The ranked timeout screen appears later, and only if the refreshed profile still
                // reports a timeout; the text alert is shown immediately either way.
                Action<GameLogic.Profile> profileCallback = (profile) =>
                {
                    if (profile.InRankedTimeout())
                    {
                        uiMenuManager.ShowRankedTimeout(profile);
                    }
                };
                GameManager.GMInstance.platformClient.RefreshProfile(profileCallback);
                alertText = "You or a party member are currently\nrestricted from ranked play due to disconnections";
                break;
            case MatchmakerClient.Error.ExistingRankedGame:
                alertText = "Party leader has an active ranked game\nand cannot start another";
                break;
            case MatchmakerClient.Error.TooManyControllers:
                alertText = "Max of 4 controllers per system";
                break;
            case MatchmakerClient.Error.Cancelled:
                break;
            default:
                alertText = "An update is required to play online. Please update the application.";
                break;
        }
        
        gameManager.partyManager.NotifyPartyErrorOccured(alertText);
        if (error == MatchmakerClient.Error.ExistingRankedGame)
        {
            ShowRankedReconnectAlert();
        }
        else if (alertText != null)
        {
            ShowError(null, alertText);
        }
        ResetRankedMatch();
        PopToFront();
    }

    /// <summary>
    /// Party changes re-evaluate leader controls and hide the start-to-join prompt while in a
    /// remote party.
    /// </summary>
    private void OnPartyUpdated(Party party)
    {
        TogglePartyLeaderControls(gameManager.partyManager.isPartyLeader);
        var inRemoteParty = gameManager.partyManager.InRemoteParty();
        infoHeader.addControllerPrompt.ShowStartToJoin(!inRemoteParty);
    }

    void CheckAddControllerVisibility(Party party)
    {
        infoHeader.addControllerPrompt.ToggleVisible(!party.isRemoteParty);
    }

    void CheckRegionSelectVisibility()
    {
        // The region selector may open only for a signed-in party leader.
        var val = GameManager.GMInstance.platformClient.authStatus == AuthStatus.Authed && GameManager.GMInstance.partyManager.isPartyLeader;
        infoHeader.regionSelect.ToggleCanOpen(val);
    }

    /// <summary>
    /// Losing leadership first closes an open region selector. The friends button, region selector
    /// access and add-controller prompt then follow the new state.
    /// </summary>
    public void TogglePartyLeaderControls(bool val)
    {
        if (infoHeader.regionSelect.open && !val)
        {
            ToggleMainMenuRegionSelect();
        }

        if (uiMenuManager != null)
        {
            uiMenuManager.TogglePartyLeaderControls(val);
        }
        controllerPanel.ToggleFriendsListButton(val);
        CheckRegionSelectVisibility();
        CheckAddControllerVisibility(GameManager.GMInstance.partyManager.GetActiveParty());
    }

    /// <summary>
    /// Raised for party members when the leader starts matchmaking; pushes the same screen the
    /// leader sees, with no completion.
    /// </summary>
    private void OnPartyLeaderStartedMatchmaking()
    {
        Push(FindMatch, null);
    }

    private void OnPartyLeaderStartedRoleSelect()
    {
        Push(RoleSelect, null);
    }

    /// <summary>
    /// Only a disband during FindMatch or RoleSelect resets and returns to the main menu; on other
    /// screens it is ignored here.
    /// </summary>
    private void OnReceivedPartyDisbanded()
    {
        Screen topScreen = UIScreenStack[ScreenStackCursor];
        if (topScreen.name == FindMatch || topScreen.name == RoleSelect)
        {
            GameManager.GMInstance.Reset();
            PopToFront();
        }
    }

    /// <summary>
    /// Handles at most one queued request per call, and only while no overlay is open.
    /// </summary>
    public void CheckForPendingAskToJoinRequest()
    {
        if (askToJoinQueue.Count > 0 && overlays.Count == 0)
        {
            // Only a party leader outside a match can take requests, so otherwise the whole queue
            // is declined at once.
            if (!gameManager.partyManager.isPartyLeader || gameManager.inMatch)
            {
                while (askToJoinQueue.Count > 0)
                {
                    askToJoinQueue.Dequeue().Decline();
                }
                return;
            }

            var request = askToJoinQueue.Dequeue();
            var alreadyInParty = false;
            // Each member's cached external id is compared with the request's user id as text; a
            // requester already in the party is declined without a prompt.
            foreach (var member in gameManager.partyManager.GetActiveParty().partyMembers)
            {
                if (gameManager.profileCache.GetProfileFromCache(member.playerId).externalIds.discord == request.userId.ToString())
                {
                    alreadyInParty = true;
                    break;
                }
            }

            if (alreadyInParty)
            {
                request.Decline();
            }
            else
            {
                var askToJoinRequestAlert = Instantiate(askToJoinRequestAlertPrefab, overlayUI.transform);
                askToJoinRequestAlert.Init(this, request);
            }
        }
    }

    private void OnReceivedAskAskToJoinRequest(DiscordUtility.AskToJoinRequest request)
    {
        Debug.Log("UIManager: OnReceivedAskToJoinRequest: " + request.username);
        askToJoinQueue.Enqueue(request);
    }

    private void OnReceivedPartyInvitation(PartyInvitation invitation)
    {
        // Shown only when not in a remote party and no invitation prompt is pending;
        // pendingInvitation is then set, so later invitations are dropped until it is cleared.
        if (!gameManager.partyManager.GetActiveParty().isRemoteParty && !gameManager.partyManager.pendingInvitation)
        {
            var overlay = ShowOverlay(PartyInvitationPrompt);
            if (overlay != null)
            {
                overlay.GetComponent<PartyInvitationPrompt>().SetInvitation(invitation);
                gameManager.partyManager.pendingInvitation = true;
            }
        }
    }

    /// <summary>
    /// Reply to the status check started by StartMatchmakerFlow(type): input is unlocked and the
    /// waiting prompt closed before the flow continues or an error is reported.
    /// </summary>
    private void OnReceivedPartyStatus(bool allReady)
    {
        ToggleAllInteractions(true);
        CloseOverlay();
        if (allReady)
        {
            StartMatchmakerFlow();
        }
        else
        {
            if (gameManager.partyManager.GetActiveParty().isRemoteParty)
            {
                ShowError(null, "Not all party members are ready to start a match");
            }
            else
            {
                ShowError(null, "An error occured. Please try again.");
            }
            
        }
    }

    /// <summary>
    /// Party failures close the front overlay, show the message, reset the game manager and return
    /// to the main menu.
    /// </summary>
    private void OnPartyError(string error)
    {
        Debug.Log("Party failed to join server!");
        CloseOverlay();
        ShowError(null, error);
        gameManager.Reset();
        PopToFront();
    }

    #endregion

    /// <summary>
    /// Pushes a prepared screen object. Any friends list and front overlay are closed, the object
    /// is parented under contentContainer and initialised, the transition from the current top
    /// starts and focus is cleared; the list and cursor are updated last.
    /// </summary>
    void AddScreenToStack(string screen, GameObject menu, System.Action pushComplete = null)
    {
        friendsList.CloseFriendsList(true);
        CloseOverlay();
        menu.transform.SetParent(contentContainer.transform, false);
        UIView menuView = menu.GetComponent<UIView>();
        menuView.Init();
        UIView tailView = null;
        // If a screen is already on the stack, it becomes the outgoing view and the start-to-join
        // prompt is hidden; the first push has no outgoing view.
        if (ScreenStackCursor >= 0)
        {
            tailView = UIScreenStack[ScreenStackCursor].view;
            infoHeader.addControllerPrompt.ShowStartToJoin(false);
        }

        // StartCoroutine runs AnimateUI up to its first yield before returning, so animatingUI is
        // already true for the lines below.
        StartCoroutine(AnimateUI(tailView, menuView, pushComplete));
        EventSystem.current.SetSelectedGameObject(null);
        menuView.UpdateUI();
        menuView.UpdateControllerPanel();
        currentScreen = screen;

        // The Main Menu name always goes to index 0. Example: the first push takes the cursor from
        // -1 to 0 with [Main Menu]; a FindMatch push then takes it to 1 with [Main Menu,
        // FindMatch].
        if (screen != MainMenu)
        {
            //add to the end of list to be added after main menu view
            UIScreenStack.Add(new Screen(screen, menuView));
        }
        else
        {
            //It is the main menu insert it at the beginning of the list
            UIScreenStack.Insert(0, new Screen(screen, menuView));
        }

        ScreenStackCursor++;
        // The nav menu is closed on every push; PopToFront and RemoveScreenFromStack reopen it on
        // return to index 0.
        CloseMenu();
    }

    void AddScreenToStack(string screen, System.Action pushComplete = null)
    {
        // Loads and instantiates Assets/Prefabs/UI/{screen}.prefab and pushes it through the
        // overload above.
        GameObject prefab = (GameObject)Instantiate(gameManager.assetSystem.LoadAsset<GameObject>(screen, string.Format("Assets/Prefabs/UI/{0}.prefab", screen)));
        AddScreenToStack(screen, prefab, pushComplete);
    }

    /// <summary>
    /// Transition between two views while animatingUI blocks input. If the incoming view hides the
    /// controller panel, the panel is hidden before the outgoing outro. If it does not and the
    /// panel is hidden, the panel is restored after the outro. The incoming intro then plays with
    /// pushComplete, and only then is input allowed again. A null tailView, as on the first push,
    /// skips the outro.
    /// </summary>
    IEnumerator AnimateUI(UIView tailView, UIView menuView, System.Action pushComplete = null)
    {
        animatingUI = true;
        if(menuView.hidesControllerPanel && controllerPanelVisible)
        {
            menuView.DisableControllerPanel();
        }
        if (tailView != null)
        {
            yield return tailView.PlayOutro();
        }
        if(!menuView.hidesControllerPanel && !controllerPanelVisible)
        {
            menuView.UpdateControllerPanel();
        }
        yield return menuView.PlayIntro(pushComplete);

        animatingUI = false;
    }

    /// <summary>
    /// Pops one screen: tail is the top entry and front is the one beneath it. The transition
    /// starts before the list changes; then the tail is removed, the cursor drops by one and
    /// currentScreen follows front. At cursor 0 there is nothing to pop, so the main menu only
    /// refreshes.
    /// </summary>
    void RemoveScreenFromStack(System.Action completion)
    {
        if (ScreenStackCursor > 0)
        {
            UIManager.Screen curScreen = UIScreenStack[ScreenStackCursor - 1];
            UIManager.Screen tailScreen = UIScreenStack[ScreenStackCursor];
            UIView frontView = curScreen.view;
            UIView tailView = tailScreen.view;

            StartCoroutine(AnimateUI(tailView, frontView, completion));

            UIScreenStack.Remove(tailScreen);
            ScreenStackCursor--;
            currentScreen = curScreen.name;

            frontView.UpdateUI();
            // Destruction waits half a second so the outgoing screen's outro, started by
            // AnimateUI, has time to play.
            Destroy(tailView.gameObject, 0.5f);

            // Back at index 0: the nav menu and start-to-join prompt return, and the friends list
            // reopens if the screen was entered from it.
            if(ScreenStackCursor == 0)
            {
                OpenMenu();
                infoHeader.addControllerPrompt.ShowStartToJoin(true);
                if (fromFriendsList)
                {
                    ShowFriendsList();
                    fromFriendsList = false;
                }
            }
        }
        else
        {
            UIManager.Screen currentScreen = UIScreenStack[ScreenStackCursor];
            currentScreen.view.UpdateUI();
        }
    }

    /// <summary>
    /// Uses the last list entry, which matches ScreenStackCursor as long as the stack invariant
    /// holds.
    /// </summary>
    void UpdateActiveView()
    {
        if (UIScreenStack.Count > 0)
        {
            if (CanInteract)
            {
                UIScreenStack[UIScreenStack.Count - 1].view.HandleInput();
            }
        }
    }

    /// <summary>
    /// Signing in clears the in-match flag and reopens the nav menu; any other status only rechecks
    /// whether the region selector may open.
    /// </summary>
    void AuthStatusChanged(AuthStatus status)
    {
        Debug.Log("Got auth status update: " + status);
        if(status == AuthStatus.Authed)
        {
            gameManager.SetInMatch(false);
            OpenMenu();
        }
        else
        {
            CheckRegionSelectVisibility();
        }
    }

    /// <summary>
    /// Pairs a screen name with its view; the name is what currentScreen and the screen-name
    /// constants are compared against, for example in OnReceivedPartyDisbanded.
    /// </summary>
    public class Screen
    {
        public string name;
        public UIView view;

        public Screen(string name, UIView view)
        {
            this.name = name;
            this.view = view;
        }
    }
}

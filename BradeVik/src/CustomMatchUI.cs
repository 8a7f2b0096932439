/*
 * Runs the lobby screen for custom and local matches. It mirrors the server's
 * CustomMatchLobbyState into three rows of slot widgets (blue, gold stored as Team.Color.Red, and
 * unselected), decides when the local party leader may drive the UI, and turns button presses into
 * lobby control commands sent reliably through the network manager. Start must run before lobby
 * updates arrive, because it builds totalSlots and caches the managers. Init supplies the match
 * type used for the title and for player removal. UpdateCustomMatchLobby is the recurring entry
 * point: it refreshes slots, drops stray party members, advances pending friend invites, then sets
 * the buttons. The animator bools MapSelect, Options and SkinSelect act as shared panel state that
 * canInteract and the toggles read.
 */
using System.Collections;
using System.Collections.Generic;
using GameLogic;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using BradeVik.KillerQueenX;
using static BradeVik.KillerQueenX.Utility.Logger;
using Rewired;
using Rewired.Integration.UnityUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Input = Rewired.ReInput;
using Team = GameLogic.Team;

/// <summary>
/// The component passes itself as the controller to FriendsList.Init in ShowFriendsListEnumerator.
/// Invite, RemoveFromParty and ViewProfile handle profile actions.
/// </summary>
public class CustomMatchUI : MonoBehaviour, FriendsList.IFriendsListController {
    /// <summary>
    /// Set by Init. Read by ToggleHexOptions, which hands it to the options panel, and by
    /// RemovePlayerBySlot, where it chooses between dropping a local input and sending a server
    /// command.
    /// </summary>
    private MatchType matchType;

    [SerializeField] private DropShadowText titleText;

    /// <summary>
    /// Init picks one of these titles.
    /// </summary>
    private const string CustomMatchTitleText = "Custom Match";

    private const string LocalMatchTitleText = "Local Match";

    private const string LocalWirelessTitleText = "Local Wireless";

    /// <summary>
    /// Panel state lives in this animator's bools "MapSelect", "Options" and "SkinSelect", plus the
    /// "Outro" trigger. canInteract and the toggle methods read those bools back.
    /// </summary>
    [SerializeField] private Animator animator;
    [SerializeField] private GameObject teamSelectUI;
    [SerializeField] private CustomMatchSkinSelectUI skinSelectUI;
    [SerializeField] private FriendsList _friendsList;
    public FriendsList friendsList { get { return _friendsList; } }
    [SerializeField] private GameObject bottomBar;
    [SerializeField] private InfoHeader infoheader;

    [SerializeField] private Animator overlayBG;

    [SerializeField] private Image commercialUseImage;

    [SerializeField] private CanvasGroup startButton;
    [SerializeField] private CanvasGroup settingsButton;
    
    /// <summary>
    /// The three rows are filled from the lobby state by team: Blue, Red and None.
    /// </summary>
    [SerializeField] private CustomMatchUI_Slot[] blueSlots;
    [SerializeField] private CustomMatchUI_Slot[] goldSlots;
    [SerializeField] private CustomMatchUI_Slot[] unselectedSlots;
    /// <summary>
    /// Built in Start as blue slots, then gold, then unselected. Every "first enabled slot" search
    /// walks it in that order.
    /// </summary>
    private CustomMatchUI_Slot[] totalSlots;
    
    /// <summary>
    /// Set through SetSelected. AddBot, AddPlayer and ToggleHexOptions dereference it, so a slot
    /// must already have been selected when they run.
    /// </summary>
    private CustomMatchUI_Slot _selectedSlot;
    public CustomMatchUI_Slot selectedSlot { get { return _selectedSlot; } }
    
    [SerializeField] private CustomMatch_MapSelect _mapSelect;
    public CustomMatch_MapSelect mapSelect { get { return _mapSelect; } }
    [SerializeField] private CustomMatch_Options _options;
    public CustomMatch_Options options { get { return _options; } }
    [SerializeField] private AddControllerUI _addControllerUI;
    public bool AddControllerActive() {
        return _addControllerUI.gameObject.activeSelf;
    }
    [SerializeField] private CanvasGroup _canvasGroup;
    public CanvasGroup canvasGroup { get { return _canvasGroup; } }

    [SerializeField] private Image outroOverlay;

    /// <summary>
    /// Stays false until SceneLoadComplete has provided the pause menu. After that it is false
    /// whenever map select, options, the friends list, the pause menu or the add-controller panel
    /// is open.
    /// </summary>
    public bool canInteract { get { return pauseMenu != null && !animator.GetBool("MapSelect") && !animator.GetBool("Options") && !_friendsList.gameObject.activeSelf && !pauseMenu.gameObject.activeSelf && !_addControllerUI.gameObject.activeSelf; } }

    private GameManager gameManager = null;
    private MatchManager matchManager = null;
    private PartyManager partyManager = null;
    private MatchFinder matchFinder = null;

    /// <summary>
    /// -1000 means no bot is being handled. SetBotIndex sets a real index, and CheckInteractable
    /// keeps controller users locked out while it is set.
    /// </summary>
    private int _botPlayerIndex = -1000;
    public int botPlayerIndex { get { return _botPlayerIndex; } }
    private Team.Color _botColor;
    public Team.Color botColor { get { return _botColor; } }

    [SerializeField] private CancelContainer cancelContainer;
    [SerializeField] private MouseControllerSwapContainer optionsInputContainer;

    /// <summary>
    /// Friend invites in progress, advanced by ProcessPendingInvites and
    /// OnFriendPartyStatusChanged.
    /// </summary>
    private List<PendingInvite> pendingInvites = new List<PendingInvite>();
        
    /// <summary>
    /// Captured the first time CheckInteractable sees a party-leader player. Nothing in this class
    /// resets it.
    /// </summary>
    private GameLogic.Player _partyLeader = null;
    public GameLogic.Player partyLeader { get { return _partyLeader; } }
    /// <summary>
    /// Mirrors whether the leader's lobby entry is Ready. It gates the settings button and
    /// ToggleHexOptions.
    /// </summary>
    private bool _partyLeaderReady = false;
    public bool partyLeaderReady { get { return _partyLeaderReady; } }
    private PauseMenu pauseMenu = null;

    private AvatarManager avatarManager = null;

    /// <summary>
    /// These two flags track the friends list's open/close cycle, so ShowFriendsListEnumerator can
    /// tell "fully closed" apart from "outro running".
    /// </summary>
    private bool friendsListClosing = false;
    private bool friendsListClosed = true;
    private bool playingOutro = false;
    
    private bool _initialized = false;
    public bool initialized { get { return _initialized; } }
    /// <summary>
    /// Set true after closing the add-controller panel, after confirming map select, and after
    /// picking a bot. This class never sets it back to false.
    /// </summary>
    public bool localInputHandled;

    
    // Start is called before the first frame update
    void Start() {
        // The managers are cached once here. The MatchFinder is created as a component on this
        // object and initialised before any invite can use it.
        gameManager = GameManager.GMInstance;
        matchManager = MatchManager.Instance;
        partyManager = gameManager.partyManager;
        matchFinder = gameObject.AddComponent<MatchFinder>();
        matchFinder.Initialize(gameManager);

        avatarManager = new AvatarManager(gameManager.avatarCache);

        // The canvas starts non-interactive. CheckInteractable enables it once the local leader
        // and its lobby state are known.
        cancelContainer.PlayAnim("Intro");

        infoheader.addControllerPrompt.ShowStartToJoin(true);
        
        _canvasGroup.interactable = false;
        friendsListClosed = true;
        friendsListClosing = false;
        friendsListClosed = true;
        friendsListClosing = false;
        playingOutro = false;

        // When this client is party leader, UI navigation is limited to input id 0 before any slot
        // is selected.
        AssignControls();

        // The array is sized to hold all three rows. For example, 4 blue, 4 gold and 2 unselected
        // slots give 10 entries: blue at 0–3, gold at 4–7, unselected at 8–9.
        totalSlots = new CustomMatchUI_Slot[blueSlots.Length + goldSlots.Length + unselectedSlots.Length];
        int index = 0;
        for (int i = 0; i < blueSlots.Length; i++) {
            // Each slot's index counts within its own row, not within totalSlots, matching the
            // (team, index) lookups in UpdateSlots.
            blueSlots[i].Init(i, Team.Color.Blue);
            totalSlots[index] = blueSlots[i];
            index++;
        }
        for (int i = 0; i < goldSlots.Length; i++) {
            goldSlots[i].Init(i, Team.Color.Red);
            totalSlots[index] = goldSlots[i];
            index++;
        }
        for (int i = 0; i < unselectedSlots.Length; i++) {
            unselectedSlots[i].Init(i, Team.Color.None);
            totalSlots[index] = unselectedSlots[i];
            index++;
        }

        // Every slot shares the one AvatarManager created above, as does the skin select UI.
        for (int i = 0; i < totalSlots.Length; i++) {
            totalSlots[i].avatarManager = this.avatarManager;
        }
        
        // Both subscriptions are removed in OnDestroy.
        gameManager.OnLoadSceneComplete += SceneLoadComplete;
        partyManager.OnFriendPartyStatusChanged += OnFriendPartyStatusChanged;
    }

    public void Init(MatchType matchType) {
        _initialized = true;
        this.matchType = matchType;
        string text = null;

        // text is always null at this point. A local match is titled with the local-match text
        // and every other type with the custom-match text; the commercial-use image is hidden in
        // both cases.
        if (text == null) {
            if (matchType == MatchType.Local) {
                text = LocalMatchTitleText;
                commercialUseImage.gameObject.SetActive(false);
            }
            else {
                commercialUseImage.gameObject.SetActive(false);
                text = CustomMatchTitleText;
            }
        }

        titleText.SetText(text);
        // The "start to join" prompt is shown only for local matches.
        infoheader.addControllerPrompt.ToggleVisible(matchType == MatchType.Local);
    }

    private void SceneLoadComplete() {
        // Once the pause menu is available, canInteract can become true.
        pauseMenu = matchManager.pauseMenu;
    }

    /// <summary>
    /// Undoes Start and CheckInteractable. It removes the leader's controller-changed delegate and
    /// lets the input module listen to all Rewired players again. Both steps are skipped when there
    /// is no event system or Rewired is not ready.
    /// </summary>
    private void OnDestroy() {
        if (EventSystem.current != null && ReInput.isReady) {
            if (_partyLeader != null) {
                gameManager.inputManager.GetRewiredPlayerByInputId(_partyLeader.inputID).controllers.RemoveLastActiveControllerChangedDelegate(CheckControllerSelectable);
            }
            RewiredStandaloneInputModule inputModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();

            if (inputModule != null) {
                inputModule.UseAllRewiredGamePlayers = true;
            }
        }
        gameManager.OnLoadSceneComplete -= SceneLoadComplete;
        partyManager.OnFriendPartyStatusChanged -= OnFriendPartyStatusChanged;
    }

    /// <summary>
    /// Scans only the unselected row and returns the sprite of the first slot whose player has this
    /// index. Returns null when no slot matches.
    /// </summary>
    public Sprite GetUnselectSlotSprite(int playerIndex) {
        Sprite returnSprite = null;
        for (int i = 0; i < unselectedSlots.Length; i++) {
            CustomMatchUI_Slot slot = unselectedSlots[i];
            if (slot.player != null && slot.player.playerIndex == playerIndex) {
                returnSprite = slot.playerImageSprite;
                break;
            }
        }
        return returnSprite;
    }
    
    /// <summary>
    /// If the game has no lobby state, the lobby work is skipped and only the input-type prompts
    /// are refreshed. Otherwise all three rows are refreshed before the invite and button logic,
    /// which read the same state.
    /// </summary>
    public void UpdateCustomMatchLobby(Game game, bool forceUpdateSlots = false) {
        var state = game.customMatchLobbyState;
        if (state != null) {
            UpdateSlots(game, state, Team.Color.Blue, forceUpdateSlots);
            UpdateSlots(game, state, Team.Color.Red, forceUpdateSlots);
            UpdateSlots(game, state, Team.Color.None, forceUpdateSlots);

            DropPlayersFromPartyNotInMatch(state);
            
            ProcessPendingInvites(game, state);
            
            CheckButtonsClickable(state);
        }

        // Switches the cancel and options prompts between mouse and controller graphics, based on
        // the last active controller.
        cancelContainer.ToggleInputType(Input.controllers.GetLastActiveControllerType());
        optionsInputContainer.ToggleInputType(Input.controllers.GetLastActiveControllerType());
    }
    /// <summary>
    /// While the options panel is open, both buttons stay disabled. Start follows
    /// state.CanStartSkinSelect(). Settings needs a known leader who is Ready. Disabled buttons are
    /// drawn at half alpha and stop blocking raycasts.
    /// </summary>
    private void CheckButtonsClickable(CustomMatchLobbyState state) {
        bool startClickable = false;
        bool settingsClickable = false;
        if (!options.gameObject.activeSelf) {
            startClickable = state.CanStartSkinSelect();
            if (_partyLeader != null) {
                settingsClickable = _partyLeaderReady;
            } else {
                settingsClickable = false;
            }
        }

        settingsButton.interactable = settingsClickable;
        settingsButton.blocksRaycasts = settingsClickable;
        settingsButton.alpha = settingsClickable ? 1 : 0.5f;

        startButton.interactable = startClickable;
        startButton.blocksRaycasts = startClickable;
        startButton.alpha = startClickable ? 1 : 0.5f;
}

    /// <summary>
    /// The team picks the row, and any colour other than Blue or Red falls to the unselected row.
    /// Every slot in the row gets SetState on each call. Humans get their game-state player, bots
    /// get a null logic player, and empty slots get null for both.
    /// </summary>
    private void UpdateSlots(Game game, CustomMatchLobbyState state, Team.Color team, bool forceUpdateSlots = false) {
        CustomMatchUI_Slot[] slots = null;
        switch (team) {
            case Team.Color.Blue: {
                slots = blueSlots;
                break;
            }
            case Team.Color.Red: {
                slots = goldSlots;
                break;
            }
            default: {
                slots = unselectedSlots;
                break;
            }
        }
        for (int i = 0; i < slots.Length; i++) {
            var player = state.GetPlayer(team, i);
            if (player != null) {
                if (player.type == CustomMatchLobbyState.Player.Type.Player) {
                    var logic = game.gameState.GetPlayer(player.internalPlayerId);
                    // Interactivity is recalculated only for this client's own players (matching
                    // actorNr) while they sit in the unselected row.
                    if (logic != null && logic.actorNr == gameManager.currentClient.actorNr && team == Team.Color.None) {
                        CheckInteractable(logic);
                    }
                    slots[i].SetState(player, logic, forceUpdateSlots);
                }
                else {
                    slots[i].SetState(player, null, forceUpdateSlots);
                }
            } else {
                slots[i].SetState(null, null, forceUpdateSlots);
            }
        }
    }

    /// <summary>
    /// Registered as the leader's Rewired controller-changed delegate. On a switch to a joystick
    /// with nothing focused, it focuses the first enabled slot so gamepad navigation has a starting
    /// point. Mouse and keyboard switches are ignored.
    /// </summary>
    private void CheckControllerSelectable(Rewired.Player player, Rewired.Controller controller) {
        if (controller != null && controller.type == ControllerType.Joystick) {
            if (EventSystem.current.currentSelectedGameObject == null && canInteract && _canvasGroup.interactable) {
                for (int i = 0; i < totalSlots.Length; i++) {
                    if (totalSlots[i].button.enabled) {
                        totalSlots[i].button.Select();
                        EventSystem.current.SetSelectedGameObject(totalSlots[i].gameObject);
                        totalSlots[i].OnSelect(null);
                        return;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Decides whether the main canvas accepts input, based on who this player is and whether they
    /// are Ready. When canInteract is false (a panel is open or the pause menu is not yet known),
    /// the canvas is disabled.
    /// </summary>
    private void CheckInteractable(GameLogic.Player player) {
        if (canInteract) {
            // Looks up the lobby entry by (actorNr, inputID), the same identity the server uses
            // for the player.
            GameLogic.CustomMatchLobbyState.Player state = gameManager.currentClient.gameLogic.customMatchLobbyState.GetPlayer(new GameLogic.Player.ID(player.actorNr, player.inputID));

            ControllerType lastActiveController = Input.controllers.GetLastActiveControllerType();
            
            if (player.partyLeader) {
                // This runs once, because _partyLeader is never cleared here. So the bottom bar is
                // shown and the delegate is added only one time.
                if (_partyLeader == null) {
                    _partyLeader = player;
                    bottomBar.SetActive(true);
                    gameManager.inputManager.GetRewiredPlayerByInputId(player.inputID).controllers.AddLastActiveControllerChangedDelegate(CheckControllerSelectable);
                }

                if (state != null ) {
                    _partyLeaderReady = state.state == GameLogic.CustomMatchLobbyState.Player.State.Ready;
                    if (lastActiveController != ControllerType.Mouse) {
                        // With a controller, the leader drives the slots only when Ready and no
                        // bot is being handled. Otherwise focus is cleared and the canvas is
                        // locked. With a mouse, the canvas is always enabled.
                        if (state.state != GameLogic.CustomMatchLobbyState.Player.State.Ready || _botPlayerIndex != -1000) {
                            EventSystem.current.SetSelectedGameObject(null);
                        }
                        
                        TogglePartyLeaderInteractable(state.state == GameLogic.CustomMatchLobbyState.Player.State.Ready && _botPlayerIndex == -1000);
                        
                    } else {
                        TogglePartyLeaderInteractable(true);
                    }
                }
            } else {
                if (_partyLeader == null) {
                    // The bottom bar is hidden only while no leader has been seen.
                    bottomBar.SetActive(false);
                }

                // A non-leader on input 0 who is not Ready gets the canvas with a mouse, but not
                // with a controller. A Ready player leaves it unchanged.
                if (player.inputID == 0) {
                    if (state.state != GameLogic.CustomMatchLobbyState.Player.State.Ready) {
                        if (lastActiveController == ControllerType.Mouse) {
                            TogglePartyLeaderInteractable(true);
                        } else {
                            TogglePartyLeaderInteractable(false);
                        }
                    }
                }
            }
        } else {
            TogglePartyLeaderInteractable(false);
        }
    }
    /// <summary>
    /// Acts only when the interactable state actually changes. When enabling, it refocuses the
    /// previously selected slot if its button is still enabled, or else the first enabled slot in
    /// totalSlots order. When disabling, it clears the selected slot's highlight before blocking
    /// input.
    /// </summary>
    private void TogglePartyLeaderInteractable(bool val) {
        if (val) {
            if (!_canvasGroup.interactable) {
                _canvasGroup.interactable = true;
                _canvasGroup.blocksRaycasts = true;
                if (_selectedSlot != null) {
                    if (!_selectedSlot.button.enabled) {
                        for (int i = 0; i < totalSlots.Length; i++) {
                            if (totalSlots[i].button.enabled) {
                                totalSlots[i].button.Select();
                                EventSystem.current.SetSelectedGameObject(totalSlots[i].gameObject);
                                totalSlots[i].OnSelect(null);
                                return;
                            }
                        }
                    } else {
                        _selectedSlot.button.Select();
                        EventSystem.current.SetSelectedGameObject(_selectedSlot.gameObject);
                        _selectedSlot.OnSelect(null);
                    }
                } else {
                    for (int i = 0; i < totalSlots.Length; i++) {
                        if (totalSlots[i].button.enabled) {
                            totalSlots[i].button.Select();
                            EventSystem.current.SetSelectedGameObject(totalSlots[i].gameObject);
                            totalSlots[i].OnSelect(null);
                            break;
                        }
                    }
                }
            }
        } else {
            if (_canvasGroup.interactable) {
                if (_selectedSlot != null) {
                    _selectedSlot.button.OnDeselect(null);
                }

                _canvasGroup.interactable = false;
                _canvasGroup.blocksRaycasts = false;
            }
        }
    }

    /// <summary>
    /// Opens the panel only if it is not already active, and runs UpdateUI after the intro. Closing
    /// plays the outro and deactivates the panel in its callback. The overlay follows val, and the
    /// main canvas is enabled exactly when the panel is closed.
    /// </summary>
    public void ToggleAddController(bool val) {
        EventSystem.current.SetSelectedGameObject(null);
        if (!_addControllerUI.gameObject.activeSelf && val) {
            _addControllerUI.gameObject.SetActive(true);
            StartCoroutine(_addControllerUI.PlayIntro(() => _addControllerUI.UpdateUI()));
        }
        else if (!val) {
            StopCoroutine(_addControllerUI.PlayIntro(null));
            StartCoroutine(_addControllerUI.PlayOutro(() => _addControllerUI.gameObject.SetActive(false)));
            Log.Debug("----- ToggleAddController setting localinputhandled true: " + val);
            localInputHandled = true;
        }
        overlayBG.SetBool("Enabled", val);
        
        TogglePartyLeaderInteractable(!val);
    }

    /// <summary>
    /// While map select is open, this acts as confirm. If ValidateMapPool fails, the panel stays
    /// open and nothing is sent. Otherwise the mapIDs of every toggle that is on go to the server
    /// in one command. While it is closed, it opens only if the options panel is not open.
    /// </summary>
    public void ToggleMapSelect() {
        if (_mapSelect.isActiveAndEnabled) {
            if (_mapSelect.ValidateMapPool()) {
                CustomMatchLobbyControlSetLevelsActive setLevelsActive = new CustomMatchLobbyControlSetLevelsActive();
                
                for (int i = 0; i < _mapSelect.mapToggles.Length; ++i) {
                    var mapToggle = _mapSelect.mapToggles[i];
                    if (mapToggle.isOn) {
                        setLevelsActive.activeLevels.Add(mapToggle.mapID);
                    }
                }
                
                gameManager.networkManager.SendCommand(setLevelsActive.Pack(), SendCommandFlags.Reliable);

                EventSystem.current.SetSelectedGameObject(null);
                
                animator.SetBool("MapSelect", false);
                
                localInputHandled = true;
            }
        } else {
            if (!animator.GetBool("Options")) {
                EventSystem.current.SetSelectedGameObject(null);
                animator.SetBool("MapSelect", true);
                _mapSelect.EnableMapSelect();
            }
        }
    }

    public void SetMapAnims() {
        _mapSelect.SetMapToggleAnims();
    }
    
    /// <summary>
    /// The start button is disabled at once. The next lobby update resets it through
    /// CheckButtonsClickable.
    /// </summary>
    public void StartSkinSelectClicked() {
        startButton.interactable = false;
        EventSystem.current.SetSelectedGameObject(null);
        StartSkinSelect();
        SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchSelect), 0, MatchManager.EntityRelation.None, null);
    }

    public void SetSelected(CustomMatchUI_Slot slot) {
        _selectedSlot = slot;
    }

    /// <summary>
    /// Works only for a Ready leader whose selected slot does not hold the leader. It does nothing
    /// while map select is open. Otherwise it flips the options panel, with the matching in or out
    /// sound, and fills the panel from the selected slot when opening.
    /// </summary>
    public void ToggleHexOptions() {
        if (!_partyLeaderReady) return;

        if (_selectedSlot.slot != null && _selectedSlot.slot.internalPlayerId == _partyLeader.id) return;

        if (!animator.GetBool("MapSelect")) {
            if (!animator.GetBool("Options")) {
                SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelIn), 0, MatchManager.EntityRelation.None, null);
                animator.SetBool("Options", true);
                EventSystem.current.SetSelectedGameObject(null);

                _options.SetOptions(matchType, _selectedSlot);
            }
            else {
                SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.uiPanelOut), 0, MatchManager.EntityRelation.None, null);
                EventSystem.current.SetSelectedGameObject(null);
                animator.SetBool("Options", false);
            }
        }
    }

    /// <summary>
    /// The skin select intros run as a coroutine alongside the animator switch to the SkinSelect
    /// state.
    /// </summary>
    public void StartSkinSelection() {
        StartCoroutine(skinSelectUI.PlayIntros());
        animator.SetBool("SkinSelect", true);
    }

    public void UpdateSkinSelect(GameManager gameManager, MatchManager matchManager, GameState gameState) {
        skinSelectUI.UpdateState(gameManager, matchManager, gameState, avatarManager);
    }

    public void ProcessSkinSelectLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID) {
        skinSelectUI.ProcessLocalCommand(matchManager, localCommand, actorNr, inputID);
    }

    /// <summary>
    /// Starts the outro once, when a scene load begins during skin select. playingOutro stops a new
    /// coroutine starting on every later frame.
    /// </summary>
    private void Update() {
        if (GameManager.GMInstance.loadingScene && animator.GetBool("SkinSelect") && !playingOutro) {
            StartCoroutine(PlayOutro());
        }
    }

    /// <summary>
    /// Colours the overlay from the first map in the current pool; if no image comes back, the
    /// overlay is left as it was. It then waits 1.5 s of real time, which is unaffected by
    /// timeScale, before triggering the animator and slot outros.
    /// </summary>
    private IEnumerator PlayOutro() {
        playingOutro = true;

        Level level = Level.GetLevelById(MatchManager.Instance.currentGameState.mapPool[0]);
        
        var img = LevelUtility.GetColoredBackgroundImage(LevelUtility.Color.Purple, level, out var bkgData);
        if (img != null) {
            outroOverlay.sprite = img;
            bkgData.PushValues(outroOverlay);
        }

        yield return new WaitForSecondsRealtime(1.5f);
        
        animator.SetTrigger("Outro");
        skinSelectUI.PlayOutros();
    }

    /// <summary>
    /// -1000 clears the bot marker. Any other value marks the input as handled and sends a
    /// not-ready command for that index, which makes CheckInteractable lock controller users out.
    /// </summary>
    public void SetBotIndex(int index) {
        _botPlayerIndex = index;

        if (_botPlayerIndex != -1000) {
            localInputHandled = true;
            SetBotReady(_botPlayerIndex, false);
        }
    }

    /// <summary>
    /// Flips the selected slot between empty and bot. An empty slot gets a bot, and in the
    /// unselected row that slot is also recorded through SetBotIndex. A bot is removed. A human
    /// occupant is left alone. ToggleHexOptions then flips the options panel, closing it when it
    /// was open.
    /// </summary>
    public void AddBot() {
        if (_selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Empty) {
            AddBot(_selectedSlot.slotVal, _selectedSlot.team);
            if (_selectedSlot.team == Team.Color.None) {
                SetBotIndex(_selectedSlot.slotVal);
            }
        }
        else if (_selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Bot) {
            RemovePlayerBySlot(_selectedSlot.slot);
        }
        ToggleHexOptions();
    }

    /// <summary>
    /// On an empty slot, this opens the friends list to invite someone. On a slot held by a human,
    /// it removes them. In every case it then flips the options panel.
    /// </summary>
    public void AddPlayer() {
        if (_selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Empty) {
            ShowFriendsList();
        }
        else if (_selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Player) {
            RemovePlayerBySlot(_selectedSlot.slot);
        }
        ToggleHexOptions();
    }

    public void ShuffleTeams() {

        CustomMatchLobbyControlShuffleTeams cmd = new CustomMatchLobbyControlShuffleTeams();
        // Every lobby command in this class is issued as input id 0, the input AssignControls
        // gives the UI to.
        cmd.inputID = 0;
        gameManager.currentClient.networkManager.SendCommand(cmd.Pack(), SendCommandFlags.Reliable);
        ToggleHexOptions();
    }

    public void FillBots() {
        CustomMatchLobbyControlFillWithBots cmd = new CustomMatchLobbyControlFillWithBots();
        cmd.inputID = 0;
        gameManager.currentClient.networkManager.SendCommand(cmd.Pack(), SendCommandFlags.Reliable);
        ToggleHexOptions();
    }

    /// <summary>
    /// Sends the row colour and the index within that row. The server decides the resulting lobby
    /// state, which returns through UpdateCustomMatchLobby.
    /// </summary>
    private void AddBot(int slotIndex, Team.Color team) {
        CustomMatchLobbyControlAddBot addBot = new CustomMatchLobbyControlAddBot();
        addBot.inputID = 0;
        addBot.slotIndex = slotIndex;
        addBot.team = team;
        gameManager.currentClient.networkManager.SendCommand(addBot.Pack(), SendCommandFlags.Reliable);
    }

    void RemovePlayerBySlot(CustomMatchLobbyState.Player slot) {
        // In local matches a human is removed by dropping that local input, not by a server
        // command; bots always go through a remove-by-index command.
        if (matchType == MatchType.Local 
            && !slot.IsBot) {
            RemoveLocalPlayer(slot.internalPlayerId.inputID);
        } else {
            RemovePlayerByIndex(slot.playerIndex);
        }
    }

    /// <summary>
    /// Drops the local input itself rather than telling the server.
    /// </summary>
    public void RemoveLocalPlayer(int inputId) {
        gameManager.inputManager.DropPlayer(inputId);
    }
    
    /// <summary>
    /// Also used when a pending invite times out, to free the reserved slot.
    /// </summary>
    void RemovePlayerByIndex(int playerIndex) {
        CustomMatchLobbyControlRemovePlayer removePlayer = new CustomMatchLobbyControlRemovePlayer();
        removePlayer.inputID = 0;
        removePlayer.playerIndex = playerIndex;
        gameManager.currentClient.networkManager.SendCommand(removePlayer.Pack(), SendCommandFlags.Reliable);
    }
    
    /// <summary>
    /// The sound matches the requested state (lock for ready, unlock otherwise) and plays before
    /// the command is sent.
    /// </summary>
    public void SetBotReady(int playerIndex, bool ready) {
        if (ready) {
            SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchLock), 0, MatchManager.EntityRelation.None, null);
        } else {
            SoundManager.PlaySFX(gameManager.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchUnlock), 0, MatchManager.EntityRelation.None, null);
        }
        CustomMatchLobbyControlSetReady setReady = new CustomMatchLobbyControlSetReady();
        setReady.inputID = 0;
        setReady.playerIndex = playerIndex;
        setReady.ready = ready;
        gameManager.currentClient.networkManager.SendCommand(setReady.Pack(), SendCommandFlags.Reliable);
    }
    
    /// <summary>
    /// A team of None moves the bot into the unselected row.
    /// </summary>
    public void MoveBot(int playerIndex, int slotIndex, Team.Color team) {
        CustomMatchLobbyControlMovePlayer movePlayer = new CustomMatchLobbyControlMovePlayer();
        movePlayer.inputID = 0;
        movePlayer.playerIndex = playerIndex;
        movePlayer.slotIndex = slotIndex;
        movePlayer.team = team;
        gameManager.currentClient.networkManager.SendCommand(movePlayer.Pack(), SendCommandFlags.Reliable);
    }

    /// <summary>
    /// Slot outros start locally before the server confirms the skin select step.
    /// </summary>
    private void StartSkinSelect() {
        for (int i = 0; i < totalSlots.Length; i++) {
            totalSlots[i].PlayOutro();
        }

        var cmd = CustomMatchLobbyControl.Create(CustomMatchLobbyControl.Type.StartSkinSelect);
        cmd.inputID = 0;
        gameManager.currentClient.networkManager.SendCommand(cmd.Pack(), SendCommandFlags.Reliable);
    }

    /// <summary>
    /// Nothing changes unless a client exists and it is party leader. Then the input module stops
    /// listening to every Rewired player and, if input id 0 is mapped, follows only that player's
    /// Rewired id. OnDestroy restores listening to all players.
    /// </summary>
    private void AssignControls() {
        MatchClient client = gameManager.currentClient;
        if (client != null) {
            if (client.IsPartyLeader()) {
                var inputModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();
                inputModule.UseAllRewiredGamePlayers = false;
                InputManager.PlayerMap player = gameManager.inputManager.PlayerByInputId(0);
                if (player != null) {
                    inputModule.RewiredPlayerIds = new[] { player.rewiredPlayerId };
                }
            }
        }
    }

    public void ShowFriendsList() {
        StartCoroutine(ShowFriendsListEnumerator());
    }
    
    /// <summary>
    /// Works as a toggle. It opens only if the list is inactive and fully closed; otherwise it asks
    /// the list to go back, unless an outro is already running. friendsListClosed is reset by the
    /// callback given to Init. Profiles are listed only after the intro finishes and the platform
    /// friends refresh calls back.
    /// </summary>
    public IEnumerator ShowFriendsListEnumerator() {
        if (!_friendsList.gameObject.activeSelf && friendsListClosed) {
            EventSystem.current.SetSelectedGameObject(null);
            overlayBG.SetBool("Enabled", true);
            _friendsList.gameObject.SetActive(true);
            _friendsList.Init(FriendsList.MenuType.CustomMatch, this, CloseFriendsList(), () => {
                friendsListClosed = true;
                friendsListClosing = false;
            });
            friendsListClosed = false;
            yield return _friendsList.PlayIntro();
            gameManager.platformClient.RefreshFriendsList(() => {
                gameManager.platformClient.GetFriends();
                _friendsList.ListProfiles();
            });
        }
        else {
            if (!friendsListClosing) {
                friendsList.BackPressed();
            }
        }
    }

    /// <summary>
    /// Marks the list as closing, hides the overlay and triggers the outro, then waits 0.33 s of
    /// scaled time. This method does not deactivate the list.
    /// </summary>
    public IEnumerator CloseFriendsList() {
        friendsListClosing = true;
        overlayBG.SetBool("Enabled", false);
        _friendsList.GetComponent<Animator>().SetTrigger("Outro");
        yield return new WaitForSeconds(0.33f);
    }

    public void ExitMatch() {
        GameManager.GMInstance.Quit();
    }

    /// <summary>
    /// Removes only the first invite with this combinedId.
    /// </summary>
    private void RemovePendingInvite(string combinedId) {
        for (int i = 0; i < pendingInvites.Count; i++) {
            if (pendingInvites[i].friend.combinedId == combinedId) {
                pendingInvites.RemoveAt(i);
                break;
            }
        }
    }
    
    /// <summary>
    /// Returns null when no invite matches. Invite relies on this to ignore repeat invites for the
    /// same friend.
    /// </summary>
    PendingInvite GetPendingInvite(string combinedId) {
        foreach (var invite in pendingInvites) {
            if (invite.friend.combinedId == combinedId) {
                return invite;
            }
        }
        return null;
    }

    /// <summary>
    /// Tracks one friend invite. timeout is an absolute realtimeSinceStartup deadline, and 0 means
    /// no deadline. For example, SetTimeout(60) at time 100 gives 160.
    /// </summary>
    public class PendingInvite {
        /// <summary>
        /// Normal order: AddingToServer, then WaitingForInvite once the reserved lobby entry
        /// appears, then WaitingToAddOtherControllers when the friend joins the party, then
        /// Authorizing, then WaitingForConnection, then Finished.
        /// </summary>
        public enum State {
            AddingToServer,
            WaitingForInvite,
            WaitingToAddOtherControllers,
            Authorizing,
            WaitingForConnection,
            Finished,
        }

        public State state = State.AddingToServer;
        public GameLogic.Profile friend = null;
        /// <summary>
        /// Stays -1 until the reserved lobby entry is seen. A timeout removes a lobby slot only
        /// when this is 0 or more.
        /// </summary>
        public int playerIndex = -1;
        public float timeout = 0;
        public void SetTimeout(float seconds) {
            timeout = Time.realtimeSinceStartup + seconds;
        }
        public void ClearTimeout() {
            timeout = 0;
        }
    }
    
    /// <summary>
    /// A new invite has no deadline, so AddingToServer waits until the reserved player appears in
    /// the lobby state.
    /// </summary>
    void AddPendingInvite(GameLogic.Profile friend) {
        PendingInvite invite = new PendingInvite();
        invite.friend = friend;
        invite.state = PendingInvite.State.AddingToServer;
        pendingInvites.Add(invite);
    }
    
    /// <summary>
    /// True when every party member under the friend's user id already has a lobby entry. A user
    /// with no members counts as done (0 == 0).
    /// </summary>
    bool AllControllersAdded(CustomMatchLobbyState state, PendingInvite invite) {
        List<PartyMember> members = partyManager.GetActiveParty().GetPartyMembersByUserId(invite.friend.combinedId);
        
        int count = 0;
        foreach (var member in members) {
            if (state.GetPlayer(member.combinedId) != null) {
                count++;
            }
        }
        
        return count == members.Count;
    }
    
    /// <summary>
    /// The first pass runs backwards so RemoveAt does not skip entries. It discards finished
    /// invites and expires overdue ones, dropping the friend from the party and freeing their slot.
    /// The second pass advances the survivors. WaitingForInvite and Authorizing have no case here:
    /// they move on from OnFriendPartyStatusChanged and the MatchFinder callback, or they expire.
    /// </summary>
    void ProcessPendingInvites(Game game, CustomMatchLobbyState state) {
        for (int i = pendingInvites.Count - 1; i >= 0; --i) {
            var invite = pendingInvites[i];
            if (invite.state == PendingInvite.State.Finished) {
                pendingInvites.RemoveAt(i);
                continue;
            }
            if (invite.timeout != 0.0f) {
                if (Time.realtimeSinceStartup > invite.timeout) {
                    pendingInvites.RemoveAt(i);
                    partyManager.DropPlayer(invite.friend.playerId);
                    if (invite.playerIndex >= 0) {
                        RemovePlayerByIndex(invite.playerIndex);
                    }
                    continue;
                }
            }
        }
        for (int i = 0; i < pendingInvites.Count; ++i) {
            var invite = pendingInvites[i];
            switch (invite.state) {
                case PendingInvite.State.AddingToServer: {
                    var playerState = state.GetPlayer(invite.friend.combinedId);
                    if (playerState != null) {
                        invite.state = PendingInvite.State.WaitingForInvite;
                        invite.playerIndex = playerState.playerIndex;
                        // The friend gets 60 s to accept the party invite.
                        invite.SetTimeout(60);
                        partyManager.InviteFriendToParty(invite.friend);
                    }
                    break;
                } 
                case PendingInvite.State.WaitingToAddOtherControllers: {
                    if (AllControllersAdded(state, invite)) {
                        invite.state = PendingInvite.State.Authorizing;
                        // Authorization gets 30 s.
                        invite.SetTimeout(30);
                        partyManager.NotifyPartyStartedMatchmaking(0, 0, 0);
                        // On success, a fresh 30 s window starts for the friend to connect. On
                        // failure, the invite becomes Finished and is removed on the next pass
                        // without dropping anyone.
                        matchFinder.AddUserToCustomMatch(invite.friend.playerId, success => {
                            if (success) {
                                invite.state = PendingInvite.State.WaitingForConnection;
                                invite.SetTimeout(30);
                                partyManager.NotifyUserCustomMatchReady(invite.friend.playerId);
                            } else {
                                invite.state = PendingInvite.State.Finished;
                            }
                        });
                    } 
                    break;
                }
                case PendingInvite.State.WaitingForConnection: {
                    // Done once the friend's player exists in the game state. The deadline is
                    // cleared so the first pass cannot expire it.
                    var player = game.gameState.GetPlayerByPlayerId(invite.friend.combinedId);
                    if (player != null) {
                        invite.ClearTimeout();
                        invite.state = PendingInvite.State.Finished;
                    }
                    break;
                }
            }
        }
    }

    /// <summary>
    /// When an invited friend becomes a party Member, a slot is reserved for each of their other
    /// local inputs, and they get 10 s for those to appear. A profile reported as Online that still
    /// has a lobby entry loses its invite and its slot.
    /// </summary>
    void OnFriendPartyStatusChanged(GameLogic.Profile profile) {
        if (profile.status == GameLogic.Profile.Status.Member) {
            PendingInvite invite = GetPendingInvite(profile.combinedId);
            if (invite != null) {
                foreach (var member in partyManager.GetActiveParty().GetPartyMembersByUserId(profile.playerId)) {
                    // we handle the leader, don't double add it.
                    if (member.inputId != 0) {
                        GameLogic.ServerCommands.CustomMatchLobbyControlAddReservedPlayer addPlayer = new GameLogic.ServerCommands.CustomMatchLobbyControlAddReservedPlayer();
                        addPlayer.inputID = 0;
                        addPlayer.playerId.stringValue = member.combinedId;
                        gameManager.currentClient.networkManager.SendCommand(addPlayer.Pack(), SendCommandFlags.Reliable);
                    }
                }
                invite.SetTimeout(10);
                invite.state = PendingInvite.State.WaitingToAddOtherControllers;
            }
        } else if (profile.status == GameLogic.Profile.Status.Online) {
            var customMatch = gameManager.currentClient.gameLogic.customMatchLobbyState;
            if (customMatch != null) {
                var playerState = customMatch.GetPlayer(profile.combinedId);
                if (playerState != null) {
                    RemovePendingInvite(profile.combinedId);
                    RemovePlayerBySlot(playerState);
                }
            }
        }
    }

    /// <summary>
    /// Only a leader of a remote party drops anyone, and only members whose playerId is absent from
    /// the lobby state.
    /// </summary>
    void DropPlayersFromPartyNotInMatch(CustomMatchLobbyState customMatchState) {
        Party party = partyManager.GetActiveParty();
        if (partyManager.isPartyLeader && party.isRemoteParty) {
            if (customMatchState != null) {
                foreach (PartyMember member in party.partyMembers) {
                    if (!customMatchState.UserPresent(member.playerId)) {
                        partyManager.DropPlayer(member.playerId);
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Repeat invites for a friend already pending are ignored. Otherwise the lobby slot is
    /// reserved first and the invite is tracked in AddingToServer until that slot appears.
    /// </summary>
    public void Invite(GameLogic.Profile profile) {
        if (GetPendingInvite(profile.combinedId) == null) {
            var addPlayer = new GameLogic.ServerCommands.CustomMatchLobbyControlAddReservedPlayer();
            addPlayer.inputID = 0;
            addPlayer.playerId.stringValue = profile.combinedId;
            gameManager.currentClient.networkManager.SendCommand(addPlayer.Pack(), SendCommandFlags.Reliable);
            AddPendingInvite(profile);
        }
    }

    /// <summary>
    /// The local profile is reset to Online with no party count before the player is dropped from
    /// the party.
    /// </summary>
    public void RemoveFromParty(GameLogic.Profile profile) {
        profile.status = GameLogic.Profile.Status.Online;
        profile.partyCount = 0;
        partyManager.DropPlayer(profile.playerId);
    }

    public void ViewProfile(GameLogic.Profile profile) {
        
    }
}

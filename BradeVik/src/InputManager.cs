/*
 * Tracks which Rewired players have joined as local inputs and turns each joined player's buttons
 * and axes into one InputCommand per poll. It also switches each player's map categories between
 * the assign, UI, modal-dialog and gameplay sets. A PlayerMap links a Rewired player id to a game
 * input id; maps live in an object pool, and AssignNextPlayer and DropPlayer keep activeInputIds
 * and playersWithControllers in step with that pool. Controller connect and pre-disconnect events
 * only count refresh requests, and UpdateMappingsIfNeeded later runs RefreshActiveMappings one
 * frame later to drop, join and rebalance players. Per frame the order is PollInput, then
 * GetInput, then FlushInput; without the flush, commands pile up in inputQueue.
 */
using GameLogic;
using Rewired;
using Player = Rewired.Player;
using Rewired.Integration.UnityUI;
using Rewired.UI.ControlMapper;
using BradeVik.KillerQueenX.Utility;
using Logger = BradeVik.KillerQueenX.Utility.Logger;
using UE = UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using GameLogic.ServerCommands;
using GameLogic.Utility;

public class InputManager
{
    public delegate void ControllerDisconnectEvent(int inputId);
    public event ControllerDisconnectEvent OnControllerDisconnect;

    public delegate void ControllerReconnectEvent();
    public event ControllerReconnectEvent OnControllerReconnect;

    public delegate void ControllerAvailableEvent(bool available);
    public event ControllerAvailableEvent OnControllerAvailable;

    public delegate void PlayerJoinedEvent(int inputId);
    public event PlayerJoinedEvent OnPlayerJoined;

    public delegate void PlayerLeftEvent(int inputId);
    /// <summary>
    /// Raised by DropPlayer after the map is freed and the counters are updated, so handlers
    /// already see the reduced player count.
    /// </summary>
    public event PlayerLeftEvent OnPlayerLeft;

    public enum SupportedControllerTypes
    {
        Generic,
        Xbox360,
        XboxOne,
        DualShock4,
        JoyConL,
        JoyConR,
        JoyConDual,
        SwitchConsole,
        SwitchPro
    }

    // Rewired map categories
    private const int GameplayCategory = 2;
    private const int UICategory = 3;
    private const int AssignCategory = 8;
    private const int ModalDialogCategory = 9;

    // Rewired actions
    private const int Button = 1;
    private const int MoveHorizontal = 2;
    private const int MoveVertical = 4;
    private const int UIHorizontal = 5;
    private const int Button2 = 13;
    private const int Button5 = 14;
    private const int Button6 = 15;
    private const int Start = 16;
    private const int Triggers = 20;
    private const int Button3 = 21;
    private const int DPadRight = 22;
    private const int DPadDown = 23;
    private const int DPadUp = 24;
    private const int DPadLeft = 25;
    private const int MoveRightHorizontal = 26;
    private const int MoveRightVertical = 27;
    private const int Button4 = 29;
    private const int Back = 30;
    private const int ToggleDiagnosticPanel = 31;
    private const int Alert = 41;
    private const int Emotes = 42;

    public const float CancelButtonHoldInterval = 2.0f;

    private const string PLAYER_PREFS_XINPUT_KEY = "XInput";
    /// <summary>
    /// Reads the stored preference; on the first read, when no key exists, it writes 1 and returns
    /// true, so the default is true and is persisted.
    /// </summary>
    public static bool xInput
    {
        get
        {
            if (PlatformPlayerPrefs.HasKey(PLAYER_PREFS_XINPUT_KEY))
            {
                return PlatformPlayerPrefs.GetInt(PLAYER_PREFS_XINPUT_KEY, 0) == 1;
            }
            else
            {
                PlatformPlayerPrefs.SetInt(PLAYER_PREFS_XINPUT_KEY, 1);
                return true;
            }
        }
        set
        {
            int x = value ? 1 : 0;
            PlatformPlayerPrefs.SetInt(PLAYER_PREFS_XINPUT_KEY, x);
        }
    }

    /// <summary>
    /// Links one Rewired player to the game-facing inputId; rewiredPlayerId and player always refer
    /// to the same Rewired player once AssignNextPlayer fills them.
    /// </summary>
    public class PlayerMap
    {
        public int rewiredPlayerId;
        public int inputId;
        public Rewired.Player player;
    }

    /// <summary>
    /// Matches the joystick's hardware GUID against the loaded controller definitions, taking the
    /// last entry whose guid matches; entry 0 serves as the fallback device.
    /// </summary>
    public SupportedControllerTypes CheckSupportedController(Rewired.Joystick joystick)
    {
        var device = rewiredControllers[0];
        var type = SupportedControllerTypes.Generic;
        for (int i = 0; i < rewiredControllers.Length; i++)
        {
            if (rewiredControllers[i].guid == joystick.hardwareTypeGuid.ToString())
            {
                device = rewiredControllers[i];
            }
        }

        // A joystick that matches no entry, or matches the GUID of entry 0, stays Generic; a
        // matched device whose name hits none of the cases also stays Generic.
        if (device.guid != rewiredControllers[0].guid)
        {
            switch (device.name)
            {
                case "Xbox 360 Controller":
                    type = SupportedControllerTypes.Xbox360;
                    break;
                case "Xbox One Controller":
                    type = SupportedControllerTypes.XboxOne;
                    break;
                case "Sony DualShock 4":
                    type = SupportedControllerTypes.DualShock4;
                    break;
                case "Joy-Con? (L)":
                    type = SupportedControllerTypes.JoyConL;
                    break;
                case "Joy-Con? (R)":
                    type = SupportedControllerTypes.JoyConR;
                    break;
                case "Joy-Con? (Dual)":
                    type = SupportedControllerTypes.JoyConDual;
                    break;
                case "Nintendo Switch Console?":
                    type = SupportedControllerTypes.SwitchConsole;
                    break;
                case "Pro Controller":
                    type = SupportedControllerTypes.SwitchPro;
                    break;
                default:
                    break;
            }
        }

        return type;
    }

    /// <summary>
    /// Filled by PollInput with one command per joined player per poll, and emptied only by
    /// FlushInput.
    /// </summary>
    public List<InputCommand> inputQueue;
    public List<InputCommand> lastInputQueue = new List<InputCommand>();
    
    /// <summary>
    /// Per-Rewired-player latch for the dive (down) state, indexed by player.id, so Rewired player
    /// ids must stay below 8.
    /// </summary>
    bool[] dive = new bool[8];
    /// <summary>
    /// Layout seen at the last poll; PollInput compares it with the live configuration to detect a
    /// change.
    /// </summary>
    int controllerLayout = Game.gameConfiguration.controllerLayout;
    private ObjectPool<PlayerMap> playerMaps = ObjectPoolFactory.Create<PlayerMap>();
    private RewiredController[] rewiredControllers;
    /// <summary>
    /// Kept in step with the pool: AssignNextPlayer adds the id and DropPlayer removes it.
    /// </summary>
    private List<int> activeInputIds = new List<int>();
    /// <summary>
    /// Advances only when a map is created with an empty free list, so ids of dropped players come
    /// back through pooled maps.
    /// </summary>
    private int nextInputId;
    private int controllersConnected;
    /// <summary>
    /// Starts at 1 for Rewired player 0, which AssignNextPlayer never counts, and then rises and
    /// falls with every other join and drop.
    /// </summary>
    private int playersWithControllers;
    /// <summary>
    /// Last scheme applied by EnableUIControlsForPlayer or EnableGameControlsForPlayer;
    /// SetLastControllerScheme reapplies it when a controller connects.
    /// </summary>
    private ControllerScheme lastAssignedControllerScheme;

    /// <summary>
    /// Requested cursor state; ToggleMouseInput reapplies it whenever mouse permission changes.
    /// </summary>
    private bool showCursor;

    /// <summary>
    /// Count of connect and pre-disconnect events since the last refresh; UpdateMappingsIfNeeded
    /// turns any nonzero count into one refresh.
    /// </summary>
    private int refreshMappingRequests;

    /// <summary>
    /// Subscribes to Rewired's connection events, loads the controller definition table used by
    /// CheckSupportedController, then joins Rewired player 0 as the first map.
    /// </summary>
    public InputManager()
    {
        inputQueue = new List<InputCommand>();
        ReInput.ControllerConnectedEvent += OnControllerConnected;
        ReInput.ControllerPreDisconnectEvent += OnControllerPreDisconnect;

        // Load rewired controller definitions
        var stream = GamePlatform.Instance.LoadResource("RewiredControllers.json", "");
        string json = null;
        using (var sr = new System.IO.StreamReader(stream))
        {
            json = sr.ReadToEnd();
        }
        // CheckSupportedController indexes element 0, so this array must not be empty.
        rewiredControllers = JsonHelper.FromJson<RewiredController>(json);

        // Set before AssignNextPlayer(0) because that call skips the increment for player 0, yet
        // player 0 counts as holding a controller.
        playersWithControllers = 1;
        AssignNextPlayer(0);
        RefreshActiveMappings();
    }
    // check for input to create new players
    public void PollPlayerJoin()
    {
        // Joining is only considered while fewer than 8 maps exist and no remote party is active.
        if (PlayersCanJoin() && !GameManager.GMInstance.partyManager.InRemoteParty())
        {
            for (int i = 0; i < ReInput.players.playerCount; i++)
            {
                var player = ReInput.players.GetPlayer(i);
                if (player.controllers.joystickCount > 0)
                {
                    var joystick = player.controllers.Joysticks[0];
                    // Only players whose assign-category map is enabled can join. AssignNextPlayer
                    // switches a joined player to UI maps, which disables the assign map, so a
                    // held button does not join the same player again.
                    var map = player.controllers.maps.GetFirstMapInCategory(joystick.type, joystick.id, AssignCategory);
                    if (map != null && map.enabled)
                    {
                        if (joystick.GetAnyButtonDown())
                        {
                            AssignNextPlayer(i);
                            SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.menuSelect));
                        }
                    }
                }
            }
        }
    }

    public bool PlayersCanJoin()
    {
        // The cap of 8 matches the size of the dive array.
        return PlayersJoined() < 8;
    }

    public int ControllersConnected()
    {
        return controllersConnected;
    }

    public int PlayersJoined()
    {
        return playerMaps.Count;
    }

    public int PlayersWithControllers()
    {
        return playersWithControllers;
    }

    public bool ControllerAvailable()
    {
        // Example: 3 joysticks connected with playersWithControllers at 2 gives true while fewer
        // than 8 players are joined.
        return controllersConnected > playersWithControllers && PlayersCanJoin();
    }

    /// <summary>
    /// Frees the map for inputId, puts its Rewired player back on assign controls, and updates the
    /// counters and id list before raising OnPlayerLeft; an unknown id does nothing.
    /// </summary>
    public void DropPlayer(int inputId)
    {
        var maps = playerMaps.AsList();
        foreach (var map in maps)
        {
            if (map.inputId == inputId)
            {
                // The loop breaks right after this match, so at most one map is removed per call.
                playerMaps.Free(map);
                UE.Debug.Log("Map removed: " + inputId);

                Rewired.Player player = ReInput.players.GetPlayer(map.rewiredPlayerId);
                // Re-enabling the assign map lets this Rewired player rejoin through
                // PollPlayerJoin.
                EnableAssignControlsForPlayer(player);

                playersWithControllers--;
                activeInputIds.Remove(inputId);
                NotifyControllerAvailable();
                OnPlayerLeft(inputId);
                break;
            }
        }
    }

    /// <summary>
    /// Prefers the first joystick and falls back to the keyboard when the player has none.
    /// </summary>
    public Rewired.Controller GetActiveController(Rewired.Player player)
    {
        Rewired.Controller controller = null;
        if (player.controllers.joystickCount > 0)
        {
            controller = player.controllers.Joysticks[0];
        }
        else
        {
            controller = player.controllers.Keyboard;
        }
        return controller;
    }

    public List<ActionElementMap> GetActionMappings(PlayerMap player, Rewired.Controller controller, int action)
    {
        var actionMaps = new System.Collections.Generic.List<ActionElementMap>();
        player.player.controllers.maps.GetElementMapsWithAction(controller, action, false, actionMaps);
        return actionMaps;
    }
    /// <summary>
    /// Returns the element name of the first enabled map binding the action, or null when no
    /// enabled map binds it.
    /// </summary>
    public string GetActionMappingName(PlayerMap player, int action)
    {
        string name = null;
        bool skipDisabledMaps = true;
        var actionMap = player.player.controllers.maps.GetFirstElementMapWithAction(action, skipDisabledMaps);
        if (actionMap != null)
        {
            name = actionMap.elementIdentifierName;
        }
        return name;
    }

    /// <summary>
    /// Unlike the getters below, this one and GetButtonHeld do not check for null, so player must
    /// be non-null.
    /// </summary>
    public bool GetButtonUp(PlayerMap player, int action)
    {
        return player.player.GetButtonUp(action);
    }

    /// <summary>
    /// True once the button has been held for at least timeHeld seconds; with timeHeld 2.0, a hold
    /// of 1.9 gives false and 2.0 gives true.
    /// </summary>
    public bool GetButtonHeld(PlayerMap player, int action, float timeHeld)
    {
        var value = false;
        var t = player.player.GetButtonTimePressed(action);
        if (t >= timeHeld)
        {
            value = true;
        }

        return value;
    }

    public bool GetButtonDown(PlayerMap player, int action)
    {
        var value = false;
        if (player != null)
        {
            value = player.player.GetButtonDown(action);
        }
        return value;
    }

    public bool GetButton(PlayerMap player, int action)
    {
        var value = false;
        if (player != null)
        {
            value = player.player.GetButton(action);
        }
        return value;
    }

    public bool GetButtonPrev(PlayerMap player, int action)
    {
        var value = false;
        if (player != null)
        {
            value = player.player.GetButtonPrev(action);
        }
        return value;
    }

    public bool GetNegativeButtonDown(PlayerMap player, int action)
    {
        var value = false;
        if (player != null)
        {
            value = player.player.GetNegativeButtonDown(action);
        }
        return value;
    }

    /// <summary>
    /// Builds one InputCommand per joined player, with gameplay inputs first and UI inputs OR-ed in
    /// after, and appends it to inputQueue.
    /// </summary>
    public void PollInput(float deltaTime)
    {
        var activePlayers = playerMaps.AsList();

        foreach (var map in activePlayers)
        {
            var player = map.player;

            // Not the best place to put this, but called frequently enough that is should be guaranteed to execute when the STG menu configuration changes
            if (controllerLayout != Game.gameConfiguration.controllerLayout)
            {
                // When the configured layout differs from the last poll, gameplay maps are
                // disabled for every player in this pass; the stored layout only updates after the
                // loop, so each player sees the change.
                player.controllers.maps.SetMapsEnabled(false, GameplayCategory);
            }

            var inputID = map.inputId;
            var command = new InputCommand() {
                    inputID = inputID, 
                    deltaTime = deltaTime
            };

            // Both populate calls only set flags to true, so a flag set by gameplay input is never
            // cleared by the UI pass.
            PopulateCommandWithGameplayInputs(player, ref command);
            PopulateCommandWithUIInputs(player, ref command);
            
            inputQueue.Add(command);
        }
        // Example: the layout changes from 0 to 1, every player's gameplay maps are turned off
        // once, and the next poll sees no difference.
        controllerLayout = Game.gameConfiguration.controllerLayout;
    }
    /// <summary>
    /// Replaces the caller's list with a copy of the queued commands and leaves inputQueue intact
    /// until FlushInput.
    /// </summary>
    public void GetInput(List<InputCommand> commands)
    {
        commands.Clear();
        commands.AddRange(inputQueue);
    }
    /// <summary>
    /// Keeps this frame's commands in lastInputQueue and empties inputQueue for the next poll.
    /// </summary>
    public void FlushInput()
    {
        lastInputQueue.Clear();
        lastInputQueue.AddRange(inputQueue);
        inputQueue.Clear();
    }

    /// <summary>
    /// Turns off all four map categories for each joined player; nothing happens before Rewired is
    /// ready.
    /// </summary>
    public void DisableAllInput()
    {
        if (ReInput.isReady)
        {
            var activePlayers = ActivePlayers();
            foreach (var map in activePlayers)
            {
                Player p = ReInput.players.GetPlayer(map.rewiredPlayerId);
                p.controllers.maps.SetMapsEnabled(false, AssignCategory);
                p.controllers.maps.SetMapsEnabled(false, UICategory);
                p.controllers.maps.SetMapsEnabled(false, ModalDialogCategory);
                p.controllers.maps.SetMapsEnabled(false, GameplayCategory);
            }
        }
    }

    public void EnableGameControlsForAllControllers()
    {
        if (ReInput.isReady)
        {
            var activePlayers = ActivePlayers();
            foreach (var map in activePlayers)
            {
                Player p = ReInput.players.GetPlayer(map.rewiredPlayerId);
                EnableGameControlsForPlayer(p);
            }
        }
    }

    /// <summary>
    /// Rewired player 0 is treated as the main controller here and in
    /// EnableUIControlsForMainController.
    /// </summary>
    public void EnableGameControlsForMainController()
    {
        if (ReInput.isReady)
        {
            Player p = ReInput.players.GetPlayer(0);
            EnableGameControlsForPlayer(p);
        }
    }

    public void EnableUIControlsForAllControllers()
    {
        if (ReInput.isReady)
        {
            var activePlayers = ActivePlayers();
            foreach (var map in activePlayers)
            {
                Player p = ReInput.players.GetPlayer(map.rewiredPlayerId);
                EnableUIControlsForPlayer(p);
            }
        }
    }

    public void EnableUIControlsForMainController()
    {
        if (ReInput.isReady)
        {
            Player p = ReInput.players.GetPlayer(0);
            EnableUIControlsForPlayer(p);
        }
    }

    public List<int> ActiveInputIds()
    {
        return activeInputIds;
    }

    public List<PlayerMap> ActivePlayers()
    {
        return playerMaps.AsList();
    }

    /// <summary>
    /// inputId must belong to a joined player, because PlayerByInputId returns null otherwise.
    /// </summary>
    public Rewired.Player GetRewiredPlayerByInputId(int inputId)
    {
        var playerMap = PlayerByInputId(inputId);
        return ReInput.players.GetPlayer(playerMap.rewiredPlayerId);
    }

    public PlayerMap PlayerByInputId(int inputId)
    {
        var maps = ActivePlayers();
        foreach (var value in maps)
        {
            if (value.inputId == inputId)
            {
                return value;
            }
        }
        return null;
    }

    /// <summary>
    /// Recounts connected joysticks, drops non-system players that lost their joystick, joins or
    /// prepares unmapped players, makes sure Rewired player 0 holds a joystick, then reports
    /// availability.
    /// </summary>
    public void RefreshActiveMappings(bool autoAssignAllMappings=false)
    {
        // Only joysticks count; keyboard and mouse entries in the controller list are skipped.
        controllersConnected = 0;
        foreach (var joystick in ReInput.controllers.Controllers)
        {
            if (joystick.type == ControllerType.Joystick)
            {
                controllersConnected += 1;
            }
        }

        // delete each rewired player that no longer has a controller attached
        var maps = ActivePlayers();
        // Walks backward so indices stay valid if dropping a player shrinks the list; player 0 is
        // never dropped here.
        for (var i = maps.Count - 1; i >= 0; i--)
        {
            var map = maps[i];
            Player player = ReInput.players.GetPlayer(map.rewiredPlayerId);
            if (player.id != 0 && player.controllers.joystickCount == 0)
            {
                DropPlayer(map.inputId);
            }
        }
        // for each rewired player without a map, join it when auto assigning
        //  and a controller is attached, otherwise
        //  enable its assign controls.
        foreach (var player in ReInput.players.AllPlayers)
        {
            // Already-mapped players are left alone; the rest are joined when auto-assigning and
            // have a joystick, or get assign maps so they can join by pressing a button.
            if (PlayerMapByRewiredPlayerId(player.id) == null)
            {
                if (autoAssignAllMappings)
                {
                    if (player.controllers.joystickCount > 0)
                    {
                        AssignNextPlayer(player.id);
                    }
                }
                else
                {
                    EnableAssignControlsForPlayer(player);
                }
            }
        }

        // ReInput.players.GetPlayer(0).controllers.joystickCount seems to be incorrect at its findings, this is here as a "just in case" to guarantee rewired player 0 always has a controller
        var systemPlayer = ReInput.players.GetPlayer(0);
        // When player 0 has no joystick, it takes the first joystick held by an unmapped player;
        // if there is none, it takes the joystick of the last joined non-system player, who is
        // dropped first.
        if (systemPlayer.controllers.joystickCount == 0)
        {
            var canAdd = true;
            // Passing true to AddController removes the joystick from its current Rewired player
            // before giving it to player 0.
            foreach (var player in ReInput.players.AllPlayers)
            {
                if (player.id != 0 && player.controllers.joystickCount>0 && PlayerMapByRewiredPlayerId(player.id) == null)
                {
                    var joystick = player.controllers.Joysticks[0];
                    systemPlayer.controllers.AddController(joystick, true);
                    canAdd = false;
                    break;
                }
            }

            if (canAdd)
            {
                maps = ActivePlayers();
                for (var i = maps.Count - 1; i >= 0; i--)
                {
                    var map = maps[i];
                    Player player = ReInput.players.GetPlayer(map.rewiredPlayerId);
                    if (player.id != 0 && player.controllers.joystickCount > 0)
                    {
                        DropPlayer(map.inputId);
                        var joystick = player.controllers.Joysticks[0];
                        systemPlayer.controllers.AddController(joystick, true);
                        break;
                    }
                }
            }
        }

        NotifyControllerAvailable();
    }

    /// <summary>
    /// Writes one log message listing every joystick, every Rewired player with its joysticks, the
    /// active input ids and player maps, and the active party members.
    /// </summary>
    public static void LogState()
    {
        var i = 0;
        var message = string.Empty;

        if (ReInput.controllers != null)
        {
            foreach (var value in ReInput.controllers.Controllers)
            {
                if (value.type == ControllerType.Joystick)
                {
                    message += "Controller " + i + ": " + value.hardwareName + " | " + value.id + "\n";
                }
                // The index counts every controller, including non-joysticks, so printed
                // controller numbers can skip values.
                i += 1;
            }
            message += "\n";
        }
        if (ReInput.players != null)
        {
            for (var j = 0; j < ReInput.players.Players.Count; j++)
            {
                var player = ReInput.players.Players[j];
                message += "Player {" + player.id + "}: " + player.controllers.joystickCount + "\n";
                for (var k = 0; k < player.controllers.joystickCount; k++)
                {
                    var controller = player.controllers.Joysticks[k];
                    message += "    Controller " + k + ": " + controller.hardwareName + ", " + controller.id + "\n";
                }
            }
        }
        if (GameManager.GMInstance.inputManager != null)
        {
            var ids = GameManager.GMInstance.inputManager.ActiveInputIds();
            if (ids != null)
            {
                message += "\nActive Input Ids:\n   ";
                foreach (var p in ids)
                {
                    message += p + ", ";
                }
            }
            var players = GameManager.GMInstance.inputManager.ActivePlayers();
            if (players != null)
            {
                message += "\nActive Player Ids:\n";
                foreach (var player in players)
                {
                    message += "   " + player.player.id + ": " + player.inputId + ", " + player.rewiredPlayerId + "\n";
                }
            }
        }
        if (GameManager.GMInstance.partyManager != null)
        {
            var party = GameManager.GMInstance.partyManager.GetActiveParty();
            if (party != null) 
            {
                message += "\nParty:\n";
                foreach (var member in party.partyMembers)
                {
                    message += "   " + member.playerId + ": " + member.inputId + "\n";
                }
            }
        }

        UE.Debug.Log(message);
    }

    private PlayerMap PlayerMapByRewiredPlayerId(int rewiredPlayerId)
    {
        var maps = playerMaps.AsList();
        foreach (var map in maps)
        {
            if (map.rewiredPlayerId == rewiredPlayerId)
            {
                return map;
            }
        }
        return null;
    }

    /// <summary>
    /// Joins a Rewired player by taking a map from the pool; a player that already has a map is
    /// ignored.
    /// </summary>
    private void AssignNextPlayer(int rewiredPlayerId)
    {
        PlayerMap map = null;

        if (PlayerMapByRewiredPlayerId(rewiredPlayerId) != null)
        {
            return;
        }

        // In the first branch inputId is not assigned, so the map keeps whatever id the pooled
        // object holds; nextInputId advances only when the free list is empty.
        if (playerMaps.FreeList().Count > 0)
        {
            map = playerMaps.New();
        }
        else
        {
            map = playerMaps.New();
            map.inputId = nextInputId++;
        }

        activeInputIds.Add(map.inputId);
        map.rewiredPlayerId = rewiredPlayerId;
        map.player = ReInput.players.GetPlayer(rewiredPlayerId);

        NotifyControllerAvailable();

        // Rewired player 0 is not counted, gets no UI switch and raises no join event; it instead
        // watches its last active controller to switch mouse input.
        if (rewiredPlayerId != 0)
        {
            playersWithControllers++;

            Logger.Log.Debug("----- ENABLING UI CONTROLS FOR PLAYER: " + map.inputId);
            EnableUIControlsForPlayer(map.player);


            NotifyPlayerJoined(map.inputId);
        }
        else
        {
            map.player.controllers.AddLastActiveControllerChangedDelegate(ToggleMouseInput);
        }
    }

    /// <summary>
    /// Stores the request, but shows the cursor only when the Rewired input module allows mouse
    /// input; without an EventSystem or that module, nothing changes, not even the stored flag.
    /// </summary>
    private void ShowCursor(bool show)
    {
        if (EventSystem.current != null)
        {
            var rewiredStandaloneInputModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();
            if (rewiredStandaloneInputModule != null)
            {
                showCursor = show;
                if (showCursor)
                {
                    UnityEngine.Cursor.visible = rewiredStandaloneInputModule.allowMouseInput;
                }
                else
                {
                    UnityEngine.Cursor.visible = false;
                }
            }
        }
    }

    /// <summary>
    /// Runs when player 0's last active controller changes; mouse input is allowed when the
    /// controller is the mouse or is null.
    /// </summary>
    private void ToggleMouseInput(Rewired.Player player, Rewired.Controller controller)
    {
        if (EventSystem.current == null)
        {
            return;
        }
        var standaloneInputModule = EventSystem.current.GetComponent<RewiredStandaloneInputModule>();
        if (standaloneInputModule != null)
        {
            if (controller == null)
            {
                standaloneInputModule.allowMouseInput = true;
            } else
            {
                standaloneInputModule.allowMouseInput = (controller.type == ControllerType.Mouse);
            }

            // Reapplies the stored cursor request so visibility follows the new permission;
            // switching to a joystick hides the cursor even when showCursor is true.
            ShowCursor(showCursor);
        }
    }

    private void NotifyControllerAvailable()
    {
        if (OnControllerAvailable != null)
        {
            OnControllerAvailable(ControllerAvailable());
        }
    }

    private void NotifyPlayerJoined(int inputId)
    {
        if (OnPlayerJoined != null)
        {
            OnPlayerJoined(inputId);
        }
    }

    public void EnableUIControlsForInputId(int inputId)
    {
        var player = GetRewiredPlayerByInputId(inputId);
        EnableUIControlsForPlayer(player);
    }

    /// <summary>
    /// enabling ui controls changes the controller to the ui map only
    /// </summary>
    /// <param name="player"></param>
    private void EnableUIControlsForPlayer(Player player)
    {
        // The assign map is turned off, so a player on UI controls cannot trigger a join through
        // PollPlayerJoin.
        player.controllers.maps.SetMapsEnabled(false, AssignCategory);

        player.controllers.maps.SetMapsEnabled(true, UICategory);
        player.controllers.maps.SetMapsEnabled(true, ModalDialogCategory);

        player.controllers.maps.SetMapsEnabled(false, GameplayCategory);

        // This is shared state, so the last player switched sets the scheme for all later
        // reapplies.
        lastAssignedControllerScheme = ControllerScheme.UI;

        // Only Rewired player 0 drives the cursor.
        if (player.id == 0)
        {
            ShowCursor(true);
        }
    }

    /// <summary>
    /// Joins every unmapped Rewired player that holds a joystick through AssignNextPlayer, which
    /// also switches that player to UI maps.
    /// </summary>
    public void EnableAssignControlsForAllPlayers()
    {
        foreach (var player in ReInput.players.AllPlayers)
        {
            if (PlayerMapByRewiredPlayerId(player.id) == null && player.controllers.joystickCount > 0)
            {
                AssignNextPlayer(player.id);
            }
        }
    }

    /// <summary>
    /// enabling game controls changes the controller to the game play map only
    /// </summary>
    /// <param name="player"></param>
    private void EnableGameControlsForPlayer(Player player)
    {
        // The modal-dialog category stays enabled under game controls as well as under UI
        // controls.
        player.controllers.maps.SetMapsEnabled(false, AssignCategory);
        player.controllers.maps.SetMapsEnabled(false, UICategory);

        player.controllers.maps.SetMapsEnabled(true, GameplayCategory);
        player.controllers.maps.SetMapsEnabled(true, ModalDialogCategory);

        // Game controls hide the cursor for player 0 and record the Game scheme for
        // SetLastControllerScheme.
        lastAssignedControllerScheme = ControllerScheme.Game;

        if (player.id == 0)
        {
            ShowCursor(false);
        }
    }

    /// <summary>
    /// Leaves modal-dialog maps on, so a player who is waiting to join can still answer dialogs.
    /// </summary>
    public void EnableAssignControlsForPlayer(Player player)
    {
        player.controllers.maps.SetMapsEnabled(true, AssignCategory);
        player.controllers.maps.SetMapsEnabled(false, UICategory);
        player.controllers.maps.SetMapsEnabled(false, GameplayCategory);

        player.controllers.maps.SetMapsEnabled(true, ModalDialogCategory);
    }

    /// <summary>
    /// Sets command flags from buttons and derives the stick, direction and dive state; flags are
    /// only ever set, never cleared.
    /// </summary>
    private void PopulateCommandWithGameplayInputs(Player player, ref InputCommand command)
    {
        if (player.GetButton(Button))
        {
            command.action = true;
        }
        if (player.GetButton(Button2))
        {
            command.secondaryAction = true;
        }
        if (player.GetButton(Button3))
        {
            command.tertiaryAction = true;
        }
        if (player.GetButton(Button4))
        {
            command.quaternaryAction = true;
        }

        if (Game.gameConfiguration.nonVerbalCommunication.emotesEnabled && player.GetButton(Emotes))
        {
            command.emote = true;
        }
        
        if (Game.gameConfiguration.nonVerbalCommunication.alertsEnabled && player.GetButton(Alert))
        {
            command.alert = true;
        }

        if (player.GetButton(Back))
        {
            command.back = true;
        }

        // The trigger axis doubles as the main action; a throttle of 0.6 sets action, while 0.5
        // does not.
        command.throttle = player.GetAxis(Triggers);
        if (command.throttle > 0.5f)
        {
            command.action = true;
        }

        if (player.GetButton(Button5))
        {
            command.quinaryAction = true;
        }
        if (player.GetButton(Button6))
        {
            command.senaryAction = true;
        }
        if (player.GetButton(Start))
        {
            command.pause = true;
        }

        // D-pad directions are added first; the stick checks below can also set them, so the two
        // sources combine.
        if (Game.gameConfiguration.gameParams.dPadMovement)
        {
            if (player.GetButton(DPadRight))
            {
                command.right = true;
            }
            if (player.GetButton(DPadLeft))
            {
                command.left = true;
            }
            if (player.GetButton(DPadUp))
            {
                command.up = true;
            }
            if (player.GetButton(DPadDown))
            {
                command.down = true;
            }
        }

        // The raw values stay 0 when no controller has been active, which clears the dive latch
        // and sets no direction.
        var rawX = 0f;
        var rawY = 0f;
        var rawRX = 0f;
        var rawRY = 0f;
        if (player.controllers.GetLastActiveController() != null)
        {
            // The keyboard uses unsmoothed axes and zeroes the analog fields, so only digital
            // directions come from keys.
            if (player.controllers.GetLastActiveController().type == ControllerType.Keyboard)
            {
                rawX = player.GetAxisRaw(MoveHorizontal);
                rawY = player.GetAxisRaw(MoveVertical);

                command.leftAnalogX = 0f;
                command.leftAnalogY = 0f;
                command.rightAnalogX = 0f;
                command.rightAnalogY = 0f;
            } 
            else
            {
                // On gamepads the left stick uses Rewired's processed axes and the right stick
                // uses raw axes; both are copied into the command.
                rawX = player.GetAxis(MoveHorizontal);
                rawY = player.GetAxis(MoveVertical);
                rawRX = player.GetAxisRaw(MoveRightHorizontal);
                rawRY = player.GetAxisRaw(MoveRightVertical);

                command.leftAnalogX = rawX;
                command.leftAnalogY = rawY;
                command.rightAnalogX = rawRX;
                command.rightAnalogY = rawRY;
            }
            
        }

        // Any neutral or upward stick clears this player's dive latch.
        if (rawY >= 0)
        {
            dive[player.id] = false;
        }

        // Down is set while the stick is below the dive threshold and stays set afterwards while
        // the stick remains negative, because the latch holds. With rawY under the threshold, down
        // and dive are set; a later frame that is still negative but above the threshold keeps
        // down; 0 clears it.
        if (rawY > 0)
        {
            command.up = true;
        }
        else if (rawY < Game.gameConfiguration.gameParams.diveYStickThreshold)
        {
            command.down = true;
            dive[player.id] = true;
        }
        else if (dive[player.id])
        {
            command.down = true;
        }

        // Horizontal directions trigger beyond 0.5 either way; rawX -0.6 sets left, and 0.4 sets
        // nothing.
        if ((dive[player.id] && rawX < -0.7) || rawX < -0.5f)
        {
            command.left = true;
        }
        else if ((dive[player.id] && rawX > 0.7) || rawX > 0.5f)
        {
            command.right = true;
        }

        // The diagnostic toggle fires on release, so holding the button sets tab only once.
        if (player.GetButtonUp(ToggleDiagnosticPanel))
        {
            command.tab = true;
        }
    }

    /// <summary>
    /// UI horizontal input maps onto the same left and right flags as gameplay; the negative side
    /// gives left.
    /// </summary>
    private void PopulateCommandWithUIInputs(Player player, ref InputCommand command)
    {
        if (player.GetButton(UIHorizontal))
        {
            command.right = true;
        }
        if (player.GetNegativeButton(UIHorizontal))
        {
            command.left = true;
        }
    }

    private IEnumerator DelayRefreshMappings()
    {
        // Yielding null postpones the refresh to the next frame.
        yield return null;
        RefreshActiveMappings();
    }

    /// <summary>
    /// Runs one deferred refresh for all requests counted since the last one; this is skipped
    /// during a match unless allowed, and skipped in a remote party.
    /// </summary>
    public void UpdateMappingsIfNeeded(bool allowInMatch=false)
    {
        var gm = GameManager.GMInstance;
        if ((!gm.inMatch || allowInMatch) && refreshMappingRequests > 0 && !gm.partyManager.InRemoteParty())
        {
            UE.Debug.Log("---- Update Mappings DELAY REFRESH");
            gm.StartCoroutine(DelayRefreshMappings());
            // Resetting here merges several events into one refresh; two controllers connecting
            // give a count of 2 and a single refresh.
            refreshMappingRequests = 0;
        }
    }

    /// <summary>
    /// Gives the last pressed controller to Rewired player 0 unless it is already player 0's last
    /// active controller.
    /// </summary>
    public void ReassignSystemPlayerJoysticks(Controller lastPressedController)
    {
        if (lastPressedController != ReInput.players.GetPlayer(0).controllers.GetLastActiveController())
        {
            Joystick j = null;
            if (ReInput.players.GetPlayer(0).controllers.joystickCount > 0)
            {
                j = ReInput.players.GetPlayer(0).controllers.Joysticks[0];
            }

            // Player 0's previous first joystick is saved above before its joysticks are cleared,
            // so it can be handed on below.
            ReInput.players.GetPlayer(0).controllers.ClearControllersOfType(ControllerType.Joystick);
            ReInput.players.GetPlayer(0).controllers.AddController(lastPressedController, true);

            if (j != null)
            {
                // The displaced joystick goes to the lowest-numbered Rewired player that holds no
                // joystick; if none exists, it stays unassigned.
                for (int i = 0; i < ReInput.players.playerCount; i++)
                {
                    Player player = ReInput.players.GetPlayer(i);
                    if (player.controllers.joystickCount == 0)
                    {
                        player.controllers.AddController(j, true);
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only joysticks that Rewired can resolve count as a request; during gameplay the last scheme
    /// is applied at once so the new joystick gets the right maps before the deferred refresh.
    /// </summary>
    private void OnControllerConnected(Rewired.ControllerStatusChangedEventArgs args)
    {
        UE.Debug.Log("Controller Connected: " + args.name + ", " + args.controllerId);

        if (args.controllerType != ControllerType.Joystick)
        {
            return;
        }

        var joystick = ReInput.controllers.GetJoystick(args.controllerId);
        if (joystick == null)
        {
            return;
        }

        refreshMappingRequests++;

        if (GameManager.GMInstance.inGameplay)
        {
            SetLastControllerScheme();
        }
    }

    /// <summary>
    /// Under the UI scheme during gameplay only the main controller gets UI maps; outside gameplay
    /// every joined player does.
    /// </summary>
    public void SetLastControllerScheme()
    {
        switch (lastAssignedControllerScheme)
        {
            case ControllerScheme.Game:
                EnableGameControlsForAllControllers();
                break;
            case ControllerScheme.UI:
                if (GameManager.GMInstance.inGameplay)
                {
                    EnableUIControlsForMainController();
                }
                else
                {
                    EnableUIControlsForAllControllers();
                }
                break;
        }
    }

    /// <summary>
    /// Only counts a refresh request; the player changes themselves wait for
    /// UpdateMappingsIfNeeded.
    /// </summary>
    private void OnControllerPreDisconnect(Rewired.ControllerStatusChangedEventArgs args)
    {
        UE.Debug.Log("Controller PreDisconnected: " + args.name + ", " + args.controllerId);

        if (args.controllerType != ControllerType.Joystick)
        {
            return;
        }

        var joystick = ReInput.controllers.GetJoystick(args.controllerId);
        if (joystick == null)
        {
            return;
        }

        refreshMappingRequests++;
    }
}

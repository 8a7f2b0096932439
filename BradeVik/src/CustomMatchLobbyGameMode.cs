/*
 * Runs the client side of the custom match lobby. It turns local controller commands into lobby
 * control commands sent reliably to the server, and redraws the lobby screen from the game state
 * and profile data it receives. Start subscribes to party, profile cache and input events, and
 * OnDestroy removes the same four handlers. matchType stays MatchType.End until the first
 * ReceiveGameState that finds the lobby screen uninitialized, so the local-player handlers and
 * join polling do nothing before then. Commands are routed by the state field, which moves from
 * Lobby to SkinSelect once the server reports skin selection. The client never edits lobby state
 * itself; it only sends commands and redraws.
 */
using System.Collections.Generic;
using GameLogic;
using GameLogic.ServerCommands;
using BradeVik.KillerQueenX.Utility;
using UnityEngine;
using Logger = BradeVik.KillerQueenX.Utility.Logger;

public class CustomMatchLobbyGameMode : IMatchGameMode
{
    private bool initialized = false;
    private GameManager gameManager = null;
    private BradeVik.KillerQueenX.Utility.ProfileCache profileCache = null;
    /// <summary>
    /// Set to MatchType.End in Start and taken from the incoming game state once, when the lobby
    /// screen is first initialized; only MatchType.Local turns on controller join and leave
    /// handling.
    /// </summary>
    private MatchType matchType;
        
    private CustomMatchUI _customMatchUI = null;
    /// <summary>
    /// Finds the GameObject named "CustomMatch" on first use and caches its CustomMatchUI. While no
    /// such object exists the getter returns null and searches again on the next access, and
    /// because a destroyed Unity object compares equal to null, a destroyed screen is also looked
    /// up afresh.
    /// </summary>
    private CustomMatchUI customMatchUI
    {
        get
        {
            if(_customMatchUI == null)
            {
                var go = GameObject.Find("CustomMatch");
                
                if(go != null)
                {
                    _customMatchUI = go.GetComponent<CustomMatchUI>();
                }
            }
            
            return _customMatchUI;
        }
    }

    private bool mapSelectEnabled = false;

    /// <summary>
    /// Index order matches the team switch in MovePlayerRel and MoveBotRel (Red 0, None 1, Blue 2),
    /// so a horizontal press steps one team across, with None between the two teams.
    /// </summary>
    private Team.Color[] teamColors = new Team.Color[] { Team.Red, Team.None, Team.Blue };

    
    /// <summary>
    /// Must run before the other members, since the event handlers and ReceiveGameState read the
    /// gameManager and profileCache fields set here.
    /// </summary>
    public void Start(MatchManager matchManager)
    {
        gameManager = GameManager.GMInstance;
        profileCache = gameManager.profileCache;
        gameManager.inGameplay = false;
        
        gameManager.partyManager.OnPartyUpdated += PartyUpdated;
        profileCache.OnProfileCacheUpdated += ProfileCacheUpdated;
        gameManager.inputManager.OnPlayerJoined += OnLocalPlayerJoined;
        gameManager.inputManager.OnPlayerLeft += OnLocalPlayerLeft;

        matchType = MatchType.End;
    }

    /// <summary>
    /// Only local lobby matches tell the server about local controllers leaving; other match
    /// types drop the event.
    /// </summary>
    private void OnLocalPlayerLeft(int inputId)
    {
        if (matchType == MatchType.Local)
        {
            var cmd = new CustomMatchLobbyControlRemoveLocalPlayer();
            cmd.inputID = inputId;
            GameManager.GMInstance.currentClient.networkManager.SendCommand(cmd.Pack(), BradeVik.KillerQueenX.SendCommandFlags.Reliable);
        }
    }

    /// <summary>
    /// Pairs the new input id with the combinedId of the party member the party manager holds for
    /// it, so the add command names both the controller and the player. A member must exist for
    /// that input id, since m is read without a check.
    /// </summary>
    private void OnLocalPlayerJoined(int inputId)
    {
        if (matchType == MatchType.Local)
        {
            var m = gameManager.partyManager.GetPartyMemberFromInputId(inputId);
            var cmd = new CustomMatchLobbyControlAddLocalPlayer();
            cmd.inputID = inputId;
            cmd.playerId.stringValue = m.combinedId;
            GameManager.GMInstance.currentClient.networkManager.SendCommand(cmd.Pack(), BradeVik.KillerQueenX.SendCommandFlags.Reliable);
        }
    }

    /// <summary>
    /// Redraws the whole lobby from the current client's game logic whenever the profile cache
    /// reports new data, so profiles requested by PartyUpdated show up; with no client there is
    /// nothing to draw.
    /// </summary>
    void ProfileCacheUpdated()
    {
        var client = gameManager.currentClient;
        if (client != null)
        {
            customMatchUI.UpdateCustomMatchLobby(client.gameLogic, true);
        }
    }

    /// <summary>
    /// Collects each party member's playerId into a set, so a player listed twice is requested
    /// once, and asks the profile cache for them; the redraw happens later, through
    /// ProfileCacheUpdated, not here.
    /// </summary>
    void PartyUpdated(BradeVik.KillerQueenX.Party party)
    {
        var playerIds = new HashSet<string>();

        foreach (var p in party.partyMembers)
        {
            playerIds.Add(p.playerId);
        }

        GameManager.GMInstance.profileCache.GetProfiles(playerIds);
    } 

    /// <summary>
    /// The UI scheme is used for the whole lobby, skin selection included.
    /// </summary>
    public ControllerScheme GetControllerScheme()
    {
        return ControllerScheme.UI;
    }

    /// <summary>
    /// Dispatches on the state field: Lobby commands go through the lobby rules, SkinSelect
    /// commands are handed to the lobby screen.
    /// </summary>
    public void ProcessLocalCommand(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {
        switch(state)
        {
            case State.Lobby:
                ProcessLobbyLocalCommands(matchManager, localCommand, actorNr, inputID);
                break;
            
            case State.SkinSelect:
                ProcessSkinSelectLocalCommands(matchManager, localCommand, actorNr, inputID);
                break;
        }
    }

    private enum State
    {
        Lobby,
        SkinSelect,
    }

    /// <summary>
    /// Starts at Lobby and is switched to SkinSelect by StartSkinSelection; it decides both how
    /// commands are routed and whether a SkinSelection game state opens or updates the skin screen.
    /// </summary>
    State state = State.Lobby;

    /// <summary>
    /// A team paired with a slot index on that team.
    /// </summary>
    public struct Cursor
    {
        public Team.Color team;
        public int slotIndex;
    }

    /// <summary>
    /// The lobby screen is initialized at most once here, with the match type of the first game
    /// state received while it is uninitialized; matchType is not changed again after that unless
    /// the screen clears its initialized flag.
    /// </summary>
    public void ReceiveGameState(GameManager gameManager, MatchManager matchManager, GameState currentGameState, GameState newGameState)
    {
        var client = this.gameManager.currentClient;

        // Without the lobby screen (no art ships) there is nothing to show.
        if(client != null && customMatchUI != null)
        {
            if (!customMatchUI.initialized)
            {
                matchType = newGameState.matchType;
                customMatchUI.Init(matchType);
            }

            switch (currentGameState.gameMode)
            {
                case GameState.GameMode.SkinSelection:
                {
                    // The first SkinSelection update only switches state and opens skin selection;
                    // each later one passes newGameState to the screen.
                    if(state == State.Lobby)
                    {
                        StartSkinSelection();
                    }
                    else
                    {
                        UpdateSkinSelection(gameManager, matchManager, newGameState);
                    }
                }
                break;

                case GameState.GameMode.CustomMatchLobby:
                {
                    // Any update in CustomMatchLobby mode redraws the whole lobby from
                    // client.gameLogic.
                    customMatchUI.UpdateCustomMatchLobby(client.gameLogic, true);
                }
                break;
            }
        }
    }

    /// <summary>
    /// Joining a controller mid-lobby is only polled for local lobby matches.
    /// </summary>
    public void Update(float dT)
    {
        if(matchType == MatchType.Local)
        {
            gameManager.inputManager.PollPlayerJoin();
            gameManager.inputManager.UpdateMappingsIfNeeded();
        }
    }

    public void Reset() {}
    
    /// <summary>
    /// Removes exactly the four handlers Start added; without this the party, profile cache and
    /// input managers would keep calling into a game mode that is gone.
    /// </summary>
    public void OnDestroy()
    {
        gameManager.partyManager.OnPartyUpdated -= PartyUpdated;
        profileCache.OnProfileCacheUpdated -= ProfileCacheUpdated;
        gameManager.inputManager.OnPlayerJoined -= OnLocalPlayerJoined;
        gameManager.inputManager.OnPlayerLeft -= OnLocalPlayerLeft;
    }

    void ToggleMapSelect()
    {
        customMatchUI.ToggleMapSelect();
    }

    /// <summary>
    /// Converts a directional press into a move request for a human player. Horizontal moves change
    /// team; vertical moves step between slots and are only allowed on a team.
    /// </summary>
    void MovePlayerRel(int actorNr, int inputID, int xDir, int yDir)
    {
        var client = gameManager.currentClient;

        if (client != null)
        {
            var game = client.gameLogic;
            // Both the game state player and its lobby entry must exist; a press from an input
            // with no lobby player is dropped.
            var gameStatePlayer = game.gameState.GetPlayer(actorNr, inputID);

            if (gameStatePlayer != null)
            {
                var customMatchPlayer = game.customMatchLobbyState.GetPlayer(new Player.ID(actorNr, inputID));

                if (customMatchPlayer != null)
                {
                    var nextTeam = customMatchPlayer.team;
                    // -3 stays when the press is horizontal and means no slot movement, as in
                    // MoveBotRel; for a vertical press this field carries a SlotMovement value
                    // rather than a slot number.
                    int nextSlotIndex = -3;

                    if (xDir != 0)
                    {
                        int nextTeamIdx;
                        switch (nextTeam)
                        {
                            case Team.Color.Red: nextTeamIdx = 0; break;
                            case Team.Color.None: nextTeamIdx = 1; break;
                            case Team.Color.Blue: nextTeamIdx = 2; break;
                            default: return;
                        }

                        // Example: on Red (0), a left press gives -1, which clamps back to 0; the
                        // team is still Red, so the method returns without sending.
                        nextTeamIdx += xDir;
                        nextTeamIdx = GameLogic.Math.Mathf.Clamp(0, nextTeamIdx, teamColors.Length - 1);
                        nextTeam = teamColors[nextTeamIdx];

                        if (nextTeam == customMatchPlayer.team)
                        {
                            return;
                        }
                    }
                    else if (customMatchPlayer.team != Team.None)
                    {
                        // A yDir of zero would count as Down; the callers in this file only pass
                        // yDir 1 or -1 with xDir 0.
                        var nextSlotMovement = yDir > 0 ? CustomMatchLobbyState.SlotMovement.Up : CustomMatchLobbyState.SlotMovement.Down;
                        nextSlotIndex = (int)nextSlotMovement;

                        // Slot 0 is the top edge and slot 3 the bottom edge, so Up from 0 or Down
                        // from 3 is dropped on the client.
                        if ((customMatchPlayer.slotIndex == 0 && nextSlotMovement == CustomMatchLobbyState.SlotMovement.Up) ||
                            (customMatchPlayer.slotIndex == 3 && nextSlotMovement == CustomMatchLobbyState.SlotMovement.Down))
                        {
                            return;
                        }
                    }
                    else
                    {
                        // player is spectating

                        return;
                    }

                    // Only inputID, team and slotIndex are set; unlike MoveBotRel, no playerIndex
                    // is given.
                    var cmd = new CustomMatchLobbyControlMovePlayer();
                    cmd.inputID = inputID;
                    cmd.team = nextTeam;
                    cmd.slotIndex = nextSlotIndex;

                    SendCommand(cmd);
                }
            }
        }
    }

    /// <summary>
    /// Sends an absolute team and slot for an input, skipping every client-side check MovePlayerRel
    /// makes; the slot passed goes straight into slotIndex.
    /// </summary>
    public void MovePlayer(int inputID, int slot, Team.Color team)
    {
        var cmd = new CustomMatchLobbyControlMovePlayer();
        cmd.inputID = inputID;
        cmd.team = team;
        cmd.slotIndex = slot;
        SendCommand(cmd);
    }

    /// <summary>
    /// Same team and slot rules as MovePlayerRel, but the target is the bot at playerIndex in the
    /// lobby state, with no game state player lookup.
    /// </summary>
    void MoveBotRel(int playerIndex, int xDir, int yDir)
    {
        var client = gameManager.currentClient;

        if(client != null)
        {
            var player = client.gameLogic.customMatchLobbyState.GetPlayer(playerIndex);
        
            if(player != null)
            {
                var nextTeam = player.team;
                int nextSlotMovement = -3;   // NOT A VALID SLOT MOVEMENT this indicates to the server that there's no slot movement requested

                if (xDir != 0)
                {
                    int nextTeamIdx;
                    switch (nextTeam)
                    {
                        case Team.Color.Red: nextTeamIdx = 0; break;
                        case Team.Color.None: nextTeamIdx = 1; break;
                        case Team.Color.Blue: nextTeamIdx = 2; break;
                        default: return;
                    }

                    // Example: a bot on None (1) with xDir 1 gets index 2, Blue, which differs
                    // from its team, so the move is sent.
                    nextTeamIdx += xDir;
                    nextTeamIdx = GameLogic.Math.Mathf.Clamp(0, nextTeamIdx, teamColors.Length - 1);
                    nextTeam = teamColors[nextTeamIdx];

                    if (nextTeam == player.team)
                    {
                        return;
                    }
                }
                else if (player.team != Team.None)
                {
                    var nextMove = yDir > 0 ? CustomMatchLobbyState.SlotMovement.Up : CustomMatchLobbyState.SlotMovement.Down;
                    nextSlotMovement = (int)nextMove;

                    if ((player.slotIndex == 0 && nextMove == CustomMatchLobbyState.SlotMovement.Up) ||
                        (player.slotIndex == 3 && nextMove == CustomMatchLobbyState.SlotMovement.Down))
                    {
                        return;
                    }
                }
                else
                {
                    // player is spectating

                    return;
                }

                var cmd = new CustomMatchLobbyControlMovePlayer();
                cmd.inputID = 0; // commands may not get processed on the server in the order we sent them so we need to make sure that entity mode commands happen first
                cmd.team = nextTeam;
                // Unlike MovePlayerRel, the command names its target by playerIndex.
                cmd.playerIndex = playerIndex;
                cmd.slotIndex = nextSlotMovement;

                SendCommand(cmd);
            }
        }
    }

    /// <summary>
    /// Returns true only if a ready command was sent; bots with no team cannot be readied and
    /// return false.
    /// </summary>
    bool SetBotReady(int playerIndex, bool ready)
    {
        var client = gameManager.currentClient;

        if (client != null)
        {
            var player = client.gameLogic.customMatchLobbyState.GetPlayer(playerIndex);

            if (player != null && player.team != Team.None)
            {
                if (ready)
                {
                    // The lock or unlock sound plays on the client before the command is sent,
                    // whatever the server then does with it.
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchLock));
                }
                else
                {
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchUnlock));
                }

                var cmd = new CustomMatchLobbyControlSetReady();

                cmd.inputID = 0; // commands may not get processed on the server in the order we sent them so we need to make sure that entity mode commands happen first
                cmd.playerIndex = playerIndex;
                cmd.ready = ready;
                // Sent straight through the network manager instead of SendCommand; the client is
                // already known to be non-null here.
                client.networkManager.SendCommand(cmd.Pack(), BradeVik.KillerQueenX.SendCommandFlags.Reliable);
                
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Readies or unreadies a human player, checked only for existence in the game state; unlike
    /// SetBotReady there is no team check and no result.
    /// </summary>
    public void SetReady(int actorNr, int inputID, bool ready)
    {
        var client = gameManager.currentClient;

        if (client != null)
        {
            if (client.gameLogic.gameState.GetPlayer(actorNr, inputID) != null)
            {
                if (ready)
                {
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchLock));
                }
                else
                {
                    SoundManager.PlaySFX(GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.customMatchUnlock));
                }

                var cmd = new CustomMatchLobbyControlSetReady();

                cmd.inputID = inputID;
                cmd.ready = ready;
                SendCommand(cmd);
            }
        }
    }

    /// <summary>
    /// Switching state first means the very next local command is already routed to skin selection.
    /// </summary>
    void StartSkinSelection()
    {
        state = State.SkinSelect;
        customMatchUI.StartSkinSelection();
    }

    void UpdateSkinSelection(GameManager gameManager, MatchManager matchManager, GameState gameState)
    {
        customMatchUI.UpdateSkinSelect(gameManager, matchManager, gameState);
    }

    /// <summary>
    /// Handles lobby input in priority order: an open add-controller panel first, then the party
    /// leader's rules, then the rules for everyone else. A ready leader works the menus and the
    /// selected bot; a leader who is not ready moves and readies like anyone else and can also open
    /// the add-controller panel.
    /// </summary>
    void ProcessLobbyLocalCommands(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {
        var client = gameManager.currentClient;

        // Checked before the client lookup, so Cancel closes the add-controller panel even without
        // a client; localInputHandled is cleared so the next command is not swallowed.
        if(localCommand == MatchManager.LocalCommand.Cancel && customMatchUI.AddControllerActive())
        {
            customMatchUI.ToggleAddController(false);
            customMatchUI.localInputHandled = false;
            return;
        }

        if(client != null)
        {
            var game = client.gameLogic;
            var player = game.gameState.GetPlayer(actorNr, inputID);

            // A game state player must exist for actorNr and inputID, since player is read without
            // a check.
            if(player.partyLeader)
            {
                // localInputHandled acts as a one-shot flag: when the screen has already acted on
                // this input, the flag is cleared and the command is otherwise ignored.
                if(customMatchUI.localInputHandled)
                {
                    Logger.Log.Debug("----- EARLY OUT AFTER SETTING LOCAL INPUT HANDLED TO FALSE");

                    customMatchUI.localInputHandled = false;
                }
                else
                {
                    var customMatchPlayer = game.customMatchLobbyState.GetPlayer(player.id);

                    if (customMatchPlayer != null && customMatchPlayer.IsReady)
                    {
                        // While canInteract is false only Cancel is handled, closing the first
                        // active one of map select (only if canClose), friends list or options;
                        // other commands are dropped.
                        if (customMatchUI.canInteract == false)
                        {
                            if(localCommand == MatchManager.LocalCommand.Cancel)
                            {
                                if(customMatchUI.mapSelect.gameObject.activeSelf && customMatchUI.mapSelect.canClose)
                                {
                                    ToggleMapSelect();
                                }
                                else if(customMatchUI.friendsList.gameObject.activeSelf)
                                {
                                    customMatchUI.ShowFriendsList();
                                }
                                else if(customMatchUI.options.gameObject.activeSelf)
                                {
                                    customMatchUI.ToggleHexOptions();
                                }
                            }
                        }
                        else if(customMatchUI.canvasGroup.interactable)
                        {
                            // With the canvas interactive, the ready leader drives the lobby menus
                            // instead of moving.
                            switch (localCommand)
                            {
                                case MatchManager.LocalCommand.PlayAgain:
                                {
                                    customMatchUI.ToggleHexOptions();
                                }
                                break;

                                case MatchManager.LocalCommand.Cancel:
                                {
                                    if (customMatchUI.selectedSlot != null)
                                    {
                                        // Cancel does nothing on an unassigned or empty slot, or when the
                                        // last input came from a keyboard.
                                        if (customMatchUI.selectedSlot.team == Team.None
                                            || customMatchUI.selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.None
                                            || gameManager.inputManager.GetRewiredPlayerByInputId(inputID).controllers.GetLastActiveController().type == Rewired.ControllerType.Keyboard)
                                        {
                                            return;
                                        }

                                        // On a bot slot, Cancel passes that bot's playerIndex to
                                        // SetBotIndex, and the bot branch below acts on
                                        // customMatchUI.botPlayerIndex; on the leader's own player
                                        // slot it unreadies the leader.
                                        if (customMatchUI.selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Bot)
                                        {
                                            customMatchUI.SetBotIndex(customMatchUI.selectedSlot.slot.playerIndex);
                                        }
                                        else if (customMatchUI.selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Player
                                                 && customMatchUI.selectedSlot.player.id == player.id)
                                        {
                                            SetReady(player.actorNr, player.inputID, false);
                                        }
                                    }
                                }
                                break;
                                
                                case MatchManager.LocalCommand.TertiaryAction:
                                {
                                    ToggleMapSelect();
                                }
                                break;
                                
                                case MatchManager.LocalCommand.Submit:
                                {
                                    // selectedSlot is null-checked on this path, as in the
                                    // Cancel case.
                                    if (customMatchUI.selectedSlot != null
                                        && customMatchUI.selectedSlot.occupantType == CustomMatchUI_Slot.OccupantTypes.Player
                                        && customMatchUI.selectedSlot.slot.internalPlayerId == player.id)
                                    {
                                        // The selection is cleared before the unready command goes
                                        // out.
                                        customMatchUI.SetSelected(null);
                                        SetReady(actorNr, inputID, false);
                                    }
                                }
                                break;
                            }
                        }
                        else
                        {
                            // -1000 marks that no bot is selected; any other value is the
                            // playerIndex that the directions and Submit act on.
                            if(customMatchUI.botPlayerIndex != -1000)
                            {
                                switch (localCommand)
                                {
                                    case MatchManager.LocalCommand.SelectRight:
                                    {
                                        MoveBotRel(customMatchUI.botPlayerIndex, 1, 0);
                                    }
                                    break;
                                    
                                    case MatchManager.LocalCommand.SelectLeft:
                                    {
                                        MoveBotRel(customMatchUI.botPlayerIndex, -1, 0);
                                    }
                                    break;
                                    
                                    case MatchManager.LocalCommand.SelectUp:
                                    {
                                        MoveBotRel(customMatchUI.botPlayerIndex, 0, 1);
                                    }
                                    break;
                                    
                                    case MatchManager.LocalCommand.SelectDown:
                                    {
                                        MoveBotRel(customMatchUI.botPlayerIndex, 0, -1);
                                    }
                                    break;
                                    
                                    case MatchManager.LocalCommand.Submit:
                                    {
                                        // A bot on no team is refused and stays selected. On
                                        // success the selection is reset to -1000, except when the
                                        // last input came from a keyboard, where the bot stays
                                        // selected.
                                        if(SetBotReady(customMatchUI.botPlayerIndex, true))
                                        {
                                            if(gameManager.inputManager.GetRewiredPlayerByInputId(inputID).controllers.GetLastActiveController().type != Rewired.ControllerType.Keyboard)
                                            {
                                                customMatchUI.SetBotIndex(-1000); 
                                            }
                                        }
                                    }
                                    break;
                                }
                            }
                        }
                    }
                    else if (customMatchUI.canInteract)
                    {
                        // PlayAgain, TertiaryAction and Cancel do nothing for a leader who is not
                        // ready.
                        switch (localCommand)
                        {
                            case MatchManager.LocalCommand.AddController:
                            {
                                customMatchUI.ToggleAddController(true);
                            }
                            break;
                            
                            case MatchManager.LocalCommand.SelectRight:
                            {
                                MovePlayerRel(actorNr, inputID, 1, 0);
                            }
                            break;

                            case MatchManager.LocalCommand.SelectLeft:
                            {
                                MovePlayerRel(actorNr, inputID, -1, 0);
                            }
                            break;

                            case MatchManager.LocalCommand.SelectUp:
                            {
                                MovePlayerRel(actorNr, inputID, 0, 1);
                            }
                            break;

                            case MatchManager.LocalCommand.SelectDown:
                            {
                                MovePlayerRel(actorNr, inputID, 0, -1);
                            }
                            break;

                            case MatchManager.LocalCommand.Submit:
                            {
                                SetReady(actorNr, inputID, true);
                            }
                            break;
                        }
                    }
                }
            }
            else
            {
                // Other players can only move, ready and unready, and only while the screen
                // accepts input.
                if(customMatchUI.canInteract)
                {
                    switch (localCommand)
                    {
                        case MatchManager.LocalCommand.SelectRight:
                        {
                            MovePlayerRel(actorNr, inputID, 1, 0);
                        }
                        break;

                        case MatchManager.LocalCommand.SelectLeft:
                        {
                            MovePlayerRel(actorNr, inputID, -1, 0);
                        }
                        break;

                        case MatchManager.LocalCommand.SelectUp:
                        {
                            MovePlayerRel(actorNr, inputID, 0, 1);
                        }
                        break;

                        case MatchManager.LocalCommand.SelectDown:
                        {
                            MovePlayerRel(actorNr, inputID, 0, -1);
                        }
                        break;

                        case MatchManager.LocalCommand.Submit:
                        {
                            SetReady(actorNr, inputID, true);
                        }
                        break;

                        case MatchManager.LocalCommand.Cancel:
                        {
                            {
                                // don't unready if controller is mapped to spectate
                                if (gameManager.inputManager.GetRewiredPlayerByInputId(inputID).controllers.GetLastActiveController().type != Rewired.ControllerType.Keyboard)
                                {
                                    SetReady(actorNr, inputID, false);
                                }
                            }
                        }
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Skin selection input is handled entirely by the lobby screen.
    /// </summary>
    void ProcessSkinSelectLocalCommands(MatchManager matchManager, MatchManager.LocalCommand localCommand, int actorNr, int inputID)
    {
        customMatchUI.ProcessSkinSelectLocalCommand(matchManager, localCommand, actorNr, inputID);
    }

    /// <summary>
    /// Every lobby control command goes out reliably; with no current client it is dropped without
    /// notice.
    /// </summary>
    void SendCommand(CustomMatchLobbyControl command)
    {
        var client = gameManager.currentClient;

        if (client != null)
        {
            client.networkManager.SendCommand(command.Pack(), BradeVik.KillerQueenX.SendCommandFlags.Reliable);
        }
    }
}

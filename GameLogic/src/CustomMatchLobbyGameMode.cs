/*
 * Runs the custom-match lobby: it tracks which reserved players, humans and bots hold team slots,
 * applies lobby control commands from clients, and hands off to skin selection when the party
 * leader starts. Start rebuilds CustomMatchLobbyState on the game and carries over levels, slot
 * positions and ready bots from any earlier state. Join and leave hooks then add or remove lobby
 * entries as reserved players arrive or go. Each Tick checks the matchmaker timeout and sends the
 * state to clients when it is dirty. Commands that change bots, levels or other players are gated
 * on IsPartyLeader.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GameLogic.ServerCommands;
using GameLogic.Utility;

namespace GameLogic {
	internal static class CustomMatchLobbyGameMode {

		/// <summary>
		/// Unpauses clients before rebuilding the lobby state so they can act on the lobby as soon
		/// as it is sent.
		/// </summary>
		public static void Start (Game game) {
			game.gameState.clientPaused = false;
			InitializeState(game);
		}

		/// <summary>
		/// Only CustomMatchLobbyControl commands are handled here; any other command type is
		/// ignored by this mode.
		/// </summary>
		public static void ProcessServerCommand (Game game, ServerCommand command, Actor actor) {
			if (command.type == ServerCommand.Type.CustomMatchLobbyControl) {
				ProcessCustomMatchLobbyControlCommand(game, actor, (CustomMatchLobbyControl)command.command);
			}
		}

		/// <summary>
		/// A lobbyTimeoutTime of -1, set for non-matchmaker matches, disables the timeout. Once the
		/// timeout passes, the server shuts down with a Timeout reason and returns before sending
		/// any state.
		/// </summary>
		public static void Tick (Game game, float dT) {
			if (
				game.customMatchLobbyState.lobbyTimeoutTime >= 0 &&
				game.gameState.totalTime >= game.customMatchLobbyState.lobbyTimeoutTime
			) {
				game.platform.ShutdownWithReason(NetLib.NetChannelError.Timeout);
				return;
			}

			var state = game.customMatchLobbyState;
			// Sending first and clearing afterwards means all changes made since the last tick go
			// out as one snapshot, not one message per change.
			if (state.dirty) {
				SendStateToClients(game);
				state.dirty = false;
			}
		}

        /// <summary>
        /// One actor can own several game players, one per input ID. Each one whose actorNr matches
        /// is re-run through ReservedPlayerJoined so its lobby entry can leave
        /// WaitingForConnection. No previous state is passed, so no earlier slot is restored.
        /// </summary>
        public static void ActorJoined(Game game, Actor actor)
        {
            for (int i = 0; i < game.gameState.playerCount; i++)
            {
                var player = game.gameState.players[i];
                if (player.actorNr == actor.actorNr)
                {
                    var reservedPlayer = game.ReservedPlayerByPlayerID(player.playerId);
                    ReservedPlayerJoined(game, null, reservedPlayer);
                }
            }
        }

		/// <summary>
		/// Each reserved player gets a lobby entry, or its existing entry is refreshed. No previous
		/// state is passed, so no old slot is restored.
		/// </summary>
		public static void AddReservedPlayers (Game game, List<ReservedPlayer> reservedPlayers) {
			foreach (var reservedPlayer in reservedPlayers) {
				ReservedPlayerJoined(game, null, reservedPlayer);
			}
		}

		/// <summary>
		/// Looks up the lobby entry by playerId and removes it from the lobby state.
		/// </summary>
		public static void RemoveReservedPlayer (Game game, ReservedPlayer reservedPlayer) {
			var state = game.customMatchLobbyState;
			var lobbyPlayer = state.GetPlayer(reservedPlayer.playerId);

			state.RemovePlayer(lobbyPlayer);
		}

		public static void RemovePlayer (Game game, Player player) {
			var state = game.customMatchLobbyState;
			var lobbyPlayer = state.GetPlayer(player.playerId);

			state.RemovePlayer(lobbyPlayer);
		}


		/// <summary>
		/// Reserved players are rejoined before levels and bots are restored, with oldState passed
		/// so each returning player is moved back to its old team and slot. On the first run
		/// (oldState null) every level starts active. On later runs the old level list is reused
		/// and only bots that were Ready are re-added at their old team and slot. Example: at
		/// totalTime 120 with a configured lobby timeout of 60, a matchmaker lobby shuts down once
		/// totalTime reaches 180.
		/// </summary>
		private static void InitializeState (Game game) {
			var oldState = game.customMatchLobbyState;
			var state = game.customMatchLobbyState = CustomMatchLobbyState.Create();

			if (game.IsMatchmakerMatch()) {
				state.lobbyTimeoutTime = game.gameState.totalTime + Game.gameConfiguration.gameParams.customMatchLobbyTimeout;
			} else {
				state.lobbyTimeoutTime = -1;
			}

			for (int i = 0; i < game.reservedPlayers.Count; i++) {
				var reservedPlayer = game.reservedPlayers[i];
				ReservedPlayerJoined(game, oldState, reservedPlayer);
			}

			if (oldState == null) {
				foreach (var level in state.levels) {
					level.active = true;
				}
			} else {
				state.levels = oldState.levels;
				
				for (int i = 0; i < oldState.players.Count; i++) {
					var player = oldState.players[i];
					if (player.IsReady && player.IsBot) {
						AddBot(game, state, player.team, player.slotIndex);
					}
				}
			}
			
		}


		/// <summary>
		/// Casts the command to the concrete subtype matching its type tag. An unrecognised type
		/// does nothing. StartSkinSelect needs only the base command's inputID.
		/// </summary>
		private static void ProcessCustomMatchLobbyControlCommand (Game game, Actor actor, CustomMatchLobbyControl command) {
			switch (command.type) {
				case CustomMatchLobbyControl.Type.MovePlayer:
					{
						var moveCommand = (CustomMatchLobbyControlMovePlayer)command;
						MovePlayer(game, game.customMatchLobbyState, actor, moveCommand.inputID, moveCommand.playerIndex, moveCommand.team, moveCommand.slotIndex);
					}
					break;
				case CustomMatchLobbyControl.Type.SetReady:
					{
						var readyCommand = (CustomMatchLobbyControlSetReady)command;
						SetPlayerReady(game, game.customMatchLobbyState, actor, readyCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.AddBot:
					{
						var addBotCommand = (CustomMatchLobbyControlAddBot)command;
						AddBot(game, game.customMatchLobbyState, actor, addBotCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.FillBots:
					{
						var fillWithBotsCommand = (CustomMatchLobbyControlFillWithBots)command;
						FillBots(game, game.customMatchLobbyState, actor, fillWithBotsCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.ShuffleTeams:
					{
						var shuffleTeamsCommand = (CustomMatchLobbyControlShuffleTeams)command;
						ShuffleTeams(game, game.customMatchLobbyState, actor, shuffleTeamsCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.RemovePlayer:
					{
						var removePlayerCommand = (CustomMatchLobbyControlRemovePlayer)command;
						RemovePlayer(game, game.customMatchLobbyState, actor, removePlayerCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.SetLevelsActive:
					{
						var setLevelsActiveCommand = (CustomMatchLobbyControlSetLevelsActive)command;
						SetLevelsActive(game, game.customMatchLobbyState, actor, setLevelsActiveCommand.inputID, setLevelsActiveCommand.activeLevels);
					}
					break;
				case CustomMatchLobbyControl.Type.StartSkinSelect:
					StartSkinSelect(game, actor.actorNr, command.inputID, game.customMatchLobbyState);
					break;
				case CustomMatchLobbyControl.Type.AddReservedPlayer:
					{
						var addReservedPlayerCommand = (CustomMatchLobbyControlAddReservedPlayer)command;
						AddReservedPlayer(game, actor.actorNr, addReservedPlayerCommand);
					}
					break;
				case CustomMatchLobbyControl.Type.AddLocalPlayer:
					{
						var addLocalPlayerCommand = (CustomMatchLobbyControlAddLocalPlayer)command;
						AddLocalPlayer(game, actor.actorNr, addLocalPlayerCommand);
					}
					break;
                case CustomMatchLobbyControl.Type.RemoveLocalPlayer:
                    {
                        var removeLocalPlayerCommand = (CustomMatchLobbyControlRemoveLocalPlayer)command;
                        RemoveLocalPlayer(game, actor.actorNr, removeLocalPlayerCommand);
                    }
                    break;
            }
		}

		/// <summary>
		/// Finds or creates the lobby entry for a reserved player. Entries start with the
		/// placeholder ID (-1, -1) until a connected game player is known. If AddPlayer returns
		/// null, one bot found by GetBot is removed and the add is retried once. A player not yet
		/// in the game state stays WaitingForConnection and returns early, so it skips slot
		/// restoring. A connected player gets its real internal ID and the Placing state, and a
		/// party leader's actor becomes the game owner.
		/// </summary>
		private static void ReservedPlayerJoined (Game game, CustomMatchLobbyState previousState, ReservedPlayer reservedPlayer) {
			game.logger.Debug("Custom Match: Reserved player " + reservedPlayer.playerId + " joined");

			var state = game.customMatchLobbyState;
			var player = state.GetPlayer(reservedPlayer.playerId);
			if (player == null) {
				player = state.AddPlayer(reservedPlayer.playerId, new Player.ID(-1, -1), reservedPlayer.partyLeader);
				if (player == null) {
					var bot = state.GetBot();
					if (bot != null) {
						state.RemovePlayer(bot);
						player = state.AddPlayer(reservedPlayer.playerId, new Player.ID(-1, -1), reservedPlayer.partyLeader);
					}
				}
			}

			if (player != null) {
				var gamePlayer = game.gameState.GetPlayerByPlayerId(reservedPlayer.playerId);
				if (gamePlayer == null) {
					state.SetPlayerState(player, CustomMatchLobbyState.Player.State.WaitingForConnection);
					return;
				} else {
					state.SetPlayerInternalId(player, gamePlayer.id);
					state.SetPlayerState(player, CustomMatchLobbyState.Player.State.Placing);

					if (gamePlayer.partyLeader) {
						game.SetOwnerActorNr(gamePlayer.actorNr);
					}
				}

				// The old entry is matched by internal ID, so this restore works only after
				// SetPlayerInternalId above has run.
				if (previousState != null) {
					var prevPlayer = previousState.GetPlayer(player.internalPlayerId);
					if (prevPlayer != null) {
						state.MovePlayer(player, prevPlayer.team, prevPlayer.slotIndex);
					}
				}
			}
		}

		/// <summary>
		/// Party leader only. In the first pass every human is unslotted, given team None and moved
		/// from Ready back to Placing, and every bot is counted and removed.
		/// </summary>
		private static void ShuffleTeams (Game game, CustomMatchLobbyState state, Actor actor, CustomMatchLobbyControlShuffleTeams command) {
			if (!IsPartyLeader(game, actor.actorNr, command.inputID)) {
				return;
			}

			var humanPlayers = new List<CustomMatchLobbyState.Player>();
			int botCount = 0;
			for (int i = 0; i < state.players.Count; i++) {
				var player = state.players[i];
				switch (player.type) {
					case CustomMatchLobbyState.Player.Type.Player:
						humanPlayers.Add(player);

						state.MarkTeamSlotOccupied(player.team, player.slotIndex, false);
						player.team = Team.None;

						var newState = player.state == CustomMatchLobbyState.Player.State.Ready ? CustomMatchLobbyState.Player.State.Placing : player.state;
						state.SetPlayerState(player, newState);
						break;

					case CustomMatchLobbyState.Player.Type.Bot:
						botCount++;
						state.RemovePlayer(player);
						break;
				}
			}

			int humanPlayerCount = humanPlayers.Count;
			// The team flips before each use, so picks alternate starting with Blue. Each team
			// numbers its slots from 0. Example: three humans land as Blue 0, Red 0, Blue 1, and
			// one bot then takes Red 1.
			var team = Team.Red;
			int redSlotIndex = 0;
			int blueSlotIndex = 0;
			for (int i = 0; i < humanPlayerCount; i++) {
				// Picks a random remaining human and removes them after placing, so each human is
				// placed exactly once. StartSkinSelect makes slot 0 the Queen, so the first pick
				// on each team becomes its queen.
				int playerIndex = game.random.Next(humanPlayers.Count);
				var player = humanPlayers.ElementAt(playerIndex);

				team = team.OtherTeam();
				int slotIndex;
				if (team == Team.Red) {
					slotIndex = redSlotIndex++;
				} else {
					slotIndex = blueSlotIndex++;
				}

				player.team = team;
				player.slotIndex = slotIndex;

				// A Placing human becomes Ready straight away. Humans in any other state keep it.
				var playerState = player.state == CustomMatchLobbyState.Player.State.Placing ? CustomMatchLobbyState.Player.State.Ready : player.state;
				state.SetPlayerState(player, playerState);
				state.MarkTeamSlotOccupied(player.team, player.slotIndex, true);

				humanPlayers.RemoveAt(playerIndex);
			}

			// Recreates as many bots as were removed, continuing the same alternation and slot
			// counters after the humans.
			for (int i = 0; i < botCount; i++) {
				var newTeam = team.OtherTeam();

				int slotIndex;
				if (newTeam == Team.Red) {
					slotIndex = redSlotIndex++;
				} else {
					slotIndex = blueSlotIndex++;
				}

				AddBot(game, state, newTeam, slotIndex);
				team = newTeam;
			}
		}

        /// <summary>
        /// Party leader only. Tries slots 0 to 3 on both teams; any slot where the bot cannot be
        /// moved in is left without a new bot.
        /// </summary>
        private static void FillBots(Game game, CustomMatchLobbyState state, Actor actor, CustomMatchLobbyControlFillWithBots command)
        {
			if (!IsPartyLeader(game, actor.actorNr, command.inputID)) {
				return;
			}

            for (int i = 0; i < 4; i++)
            {
                AddBot(game, state, Team.Red, i);
                AddBot(game, state, Team.Blue, i);
            }
        }

        private static void AddBot (Game game, CustomMatchLobbyState state, Actor actor, CustomMatchLobbyControlAddBot command) {
			if (IsPartyLeader(game, actor.actorNr, command.inputID)) {
				AddBot(game, state, command.team, command.slotIndex);
			}
		}

		/// <summary>
		/// For team None, the slot index goes straight to the state's own AddBot overload. For Red
		/// or Blue, a new bot is moved into the slot and marked Ready so it counts toward the
		/// start. If the move fails the bot is removed again so no unslotted bot is left. If the
		/// state cannot create a bot, nothing changes.
		/// </summary>
		private static void AddBot (Game game, CustomMatchLobbyState state, Team.Color team, int slotIndex) {
			switch (team) {
				case Team.Color.None:
					state.AddBot(slotIndex);
					break;

				case Team.Color.Blue:
				case Team.Color.Red:
					{
						var bot = state.AddBot();
						if (bot != null) {
							if (state.MovePlayer(bot, team, slotIndex)) {
								bot.state = CustomMatchLobbyState.Player.State.Ready;
							} else {
								state.RemovePlayer(bot);
							}
						}
					}
					break;
			}
		}

		/// <summary>
		/// A non-negative playerIndex is the party-leader path. The target is kept only if it is a
		/// bot or the leader's own entry, so a leader cannot move other humans. A negative
		/// playerIndex moves the sender's own entry, found by actor number and input ID.
		/// </summary>
		private static void MovePlayer (Game game, CustomMatchLobbyState state, Actor actor, int inputID, int playerIndex, Team.Color team, int slotIndex) {
			CustomMatchLobbyState.Player player = null;
			if (playerIndex >= 0) {
				// Move bot or other player as party leader
				if (IsPartyLeader(game, actor.actorNr, inputID)) {
					player = state.GetPlayer(playerIndex);

					if (
						player != null &&
						player.type != CustomMatchLobbyState.Player.Type.Bot &&
						player.internalPlayerId != new Player.ID(actor.actorNr, inputID)
					) {
						player = null;
					}
				}
			} else {
				// Move self (non-party leader move)
				player = state.GetPlayer(new Player.ID(actor.actorNr, inputID));
			}

			// Only allow moves when in the placing state
			if (player != null && player.state == CustomMatchLobbyState.Player.State.Placing) {
				switch (team) {
					// Spectate
					case Team.Color.None:
						// Spectating uses the player's playerIndex as the slot index.
						state.MovePlayer(player, team, player.playerIndex);
						break;

					// Move to a specific team
					case Team.Color.Blue:
					case Team.Color.Red:
						int playerSlotIndex;
						// A negative slotIndex is read as a SlotMovement relative to the current
						// slot. A change of team forces FirstOpen, because a relative move from a
						// slot on the other team has no meaning.
						if (slotIndex < 0) {
							var movement = (CustomMatchLobbyState.SlotMovement)slotIndex;
							if (team != player.team) {
								movement = CustomMatchLobbyState.SlotMovement.FirstOpen;
							}

							playerSlotIndex = state.GetFreeSlot(team, movement, player.slotIndex);
						} else {
							playerSlotIndex = slotIndex;
						}

						state.MovePlayer(player, team, playerSlotIndex);
						break;
				}
			}
		}

		/// <summary>
		/// Party leader only, and never against the leader's own actor. A connected human (state at
		/// or above Placing) is disconnected with a Dropped error. An unconnected human above the
		/// enum's zero value has its reserved players removed by userId. Human lobby entries are
		/// not removed here, while bots are removed from the state directly.
		/// </summary>
		private static void RemovePlayer (Game game, CustomMatchLobbyState state, Actor actor, CustomMatchLobbyControlRemovePlayer command) {
			if (IsPartyLeader(game, actor.actorNr, command.inputID)) {
				var player = state.GetPlayer(command.playerIndex);
				if (player != null) {
					switch (player.type) {
					case CustomMatchLobbyState.Player.Type.Player:
                            if (player.internalPlayerId.actorNr != actor.actorNr)
                            {
                                if (player.state >= CustomMatchLobbyState.Player.State.Placing)
                                {
                                    var ultimatePlayer = game.gameState.GetPlayer(player.internalPlayerId);
                                    if (ultimatePlayer != null)
                                    {
                                        var connectedActorNr = ultimatePlayer.actorNr;
                                        game.platform.DisconnectActorWithError(connectedActorNr, NetLib.NetChannelError.Dropped);
                                    }
                                }
                                else if (player.state > 0)
                                {
                                    game.RemoveReservedPlayersByUserId(player.userId);
                                }
                            }
							break;
					case CustomMatchLobbyState.Player.Type.Bot:
						state.RemovePlayer(player);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Requires the party leader and CanStartSkinSelect. Each ready bot first gets an AI player
		/// on its team, which is marked ready, and the bot's internalPlayerId is set to that AI
		/// player's ID so lookups by internal ID resolve to it.
		/// </summary>
		private static void StartSkinSelect (Game game, int actorNr, int inputID, CustomMatchLobbyState state) {
			if (IsPartyLeader(game, actorNr, inputID) && state.CanStartSkinSelect()) {
				// Create AI for bots
				foreach (var player in state.players) {
					if (player.IsReady && player.IsBot) {
						var aiPlayer = game.aiManager.CreateAIPlayer(game, player.team);
						player.internalPlayerId = aiPlayer.id;
						aiPlayer.ready = true;
					}
				}

				for (int i = 0; i < game.gameState.playerCount; i++) {
					var player = game.gameState.players[i];
					var lobbyPlayer = state.GetPlayer(player.id);
					if (lobbyPlayer != null) {
						player.team = lobbyPlayer.team;

						// Slot 0 on a team becomes the Queen with no skin. Every other slot is a
						// Runner that keeps any skin it has or gets the team's next available
						// skin.
						if (lobbyPlayer.slotIndex == 0) {
							player.type = Entity.EntityType.Queen;
							player.entitySkin = Entity.EntitySkin.None;
						} else {
							player.type = Entity.EntityType.Runner;

							if (player.entitySkin == Entity.EntitySkin.None) {
								player.entitySkin = game.gameState.GetNextAvailableSkinForTeam(player.team);
							}
						}
					} else {
						game.logger.Debug("Could not find custom match player " + player.playerId);
					}
				}

				// The map pool is set before skin selection starts, so it is in place when the
				// match begins.
				var activeLevels = state.GetActiveLevels();
				SetLevelsForMatch(game, state, activeLevels);

				game.StartCustomMatchSkinSelection();
			}
		}

		/// <summary>
		/// A playerIndex of -1 targets the sender's own entry. Any other index needs the party
		/// leader. Ready true sets Ready and false sets Placing, and a player on team None is never
		/// changed.
		/// </summary>
		private static void SetPlayerReady (Game game, CustomMatchLobbyState state, Actor actor, CustomMatchLobbyControlSetReady command) {
			CustomMatchLobbyState.Player player = null;
			if (command.playerIndex == -1) {
				player = state.GetPlayer(new Player.ID(actor.actorNr, command.inputID));
			} else {
				if (IsPartyLeader(game, actor.actorNr, command.inputID)) {
					player = state.GetPlayer(command.playerIndex);
				}
			}

			// Player on team None can't become ready
			if (player != null && player.team != Team.None) {
				var newState = command.ready ? CustomMatchLobbyState.Player.State.Ready : CustomMatchLobbyState.Player.State.Placing;
				state.SetPlayerState(player, newState);
			}
		}

		private static void SetLevelsActive (Game game, CustomMatchLobbyState state, Actor actor, int inputID, List<int> activeLevels) {
			if (IsPartyLeader(game, actor.actorNr, inputID)) {
				state.SetLevelsActive(activeLevels);
			}
		}

        /// <summary>
        /// Local matches only. The sender's game player is found by actor number and input ID. Its
        /// reserved entry is removed first, then the game-state player by index. Nothing happens if
        /// no player matches.
        /// </summary>
        private static void RemoveLocalPlayer(Game game, int actorNr, CustomMatchLobbyControlRemoveLocalPlayer command)
        {
            if (game.gameState.matchType == MatchType.Local)
            {
                var player = game.gameState.GetPlayer(actorNr, command.inputID);
                if (player == null)
                {
                    return;
                }
                game.RemoveReservedPlayer(player.playerId, false);
                game.gameState.RemovePlayer(player.playerIndex);
            }
        }

        /// <summary>
        /// Local matches only. The new player shares the sender's actor and takes its input ID from
        /// the reserved player built from the command's player ID. It joins on team None, takes a
        /// nickname based on the nickname of the actor's input-0 player, and is registered as
        /// reserved last.
        /// </summary>
        private static void AddLocalPlayer(Game game, int actorNr, CustomMatchLobbyControlAddLocalPlayer command)
        {
            if (game.gameState.matchType == MatchType.Local)
            {
                var resPlayer = new ReservedPlayer();
                resPlayer.SetPlayerId(command.playerId.stringValue);
                resPlayer.actorNr = actorNr;

                // Find the host player to get the nickname.
                var hostPlayer = game.gameState.GetPlayer(actorNr, 0);

                var newPlayer = game.gameState.AddPlayer(actorNr, resPlayer.inputId, Team.None, false, false);
                newPlayer.playerId = resPlayer.playerId;
                game.AssignNickname(newPlayer, hostPlayer.nickname);

                game.AddReservedPlayer(resPlayer);
            }
        }

		/// <summary>
		/// Party leader only. Wraps the single player ID from the command in a one-item list for
		/// Game.AddReservedPlayers.
		/// </summary>
		private static void AddReservedPlayer (Game game, int actorNr, CustomMatchLobbyControlAddReservedPlayer command) {
			if (IsPartyLeader(game, actorNr, command.inputID)) {
				var reservedPlayers = new List<ReservedPlayer>();

				var tempReservedPlayer = new ReservedPlayer();
				tempReservedPlayer.SetPlayerId(command.playerId.stringValue);
				reservedPlayers.Add(tempReservedPlayer);

				game.AddReservedPlayers(reservedPlayers);
			}
		}

		/// <summary>
		/// Shuffles the active list in place with Count random swaps, where both indexes may be the
		/// same, then fills a fixed five-map pool. Example: [A, B] gives A, A, A, B, B; three
		/// levels give A, B, C, C, C; four give A, B, C, D, D; five or more use the first five
		/// after shuffling. An empty list reaches the default case and throws
		/// ArgumentOutOfRangeException on activeLevels[0].
		/// </summary>
		private static void SetLevelsForMatch (Game game, CustomMatchLobbyState state, List<int> activeLevels) {
			var random = game.random;

			// Swap some random level orders
			for (int i = 0; i < activeLevels.Count; i++) {
				int index1 = random.Next(0, activeLevels.Count);
				int index2 = random.Next(0, activeLevels.Count);
				int levelTemp = activeLevels[index2];

				activeLevels[index2] = activeLevels[index1];
				activeLevels[index1] = levelTemp;
			}

			// Get levels by setting the order of the 5 maps
			var levels = new int[5];
			switch (activeLevels.Count) {
				case 1:
					levels[0] = activeLevels[0];
					levels[1] = activeLevels[0];
					levels[2] = activeLevels[0];
					levels[3] = activeLevels[0];
					levels[4] = activeLevels[0];
					break;

				case 2:
					levels[0] = activeLevels[0];
					levels[1] = activeLevels[0];
					levels[2] = activeLevels[0];
					levels[3] = activeLevels[1];
					levels[4] = activeLevels[1];
					break;

				case 3:
					levels[0] = activeLevels[0];
					levels[1] = activeLevels[1];
					levels[2] = activeLevels[2];
					levels[3] = activeLevels[2];
					levels[4] = activeLevels[2];
					break;

				case 4:
					levels[0] = activeLevels[0];
					levels[1] = activeLevels[1];
					levels[2] = activeLevels[2];
					levels[3] = activeLevels[3];
					levels[4] = activeLevels[3];
					break;

				default:
					levels[0] = activeLevels[0];
					levels[1] = activeLevels[1];
					levels[2] = activeLevels[2];
					levels[3] = activeLevels[3];
					levels[4] = activeLevels[4];
					break;
			}

			game.gameState.mapPool = levels;
		}

		/// <summary>
		/// Serialises the whole lobby state to JSON and queues it on the game state as a
		/// CustomMatchLobbyState client command.
		/// </summary>
		private static void SendStateToClients (Game game) {
			var clientCommand = new GameLogic.ClientCommands.ClientCommand(-1, GameLogic.ClientCommands.ClientCommand.Type.CustomMatchLobbyState, JsonSerializer.Serialize(game.customMatchLobbyState));
			game.gameState.AddClientCommand(clientCommand);
		}

		/// <summary>
		/// Returns false when no reserved player matches the actor number and input ID. Otherwise
		/// it returns that reserved player's partyLeader flag.
		/// </summary>
		private static bool IsPartyLeader (Game game, int actorNr, int inputID) {
			var isPartyLeader = false;
			var reservedPlayer = game.ReservedPlayerByActorNrInputID(actorNr, inputID);
			if (reservedPlayer != null) {
				isPartyLeader = reservedPlayer.partyLeader;
			}

			return isPartyLeader;
		}
	}
}

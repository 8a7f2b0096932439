/*
 * Keeps the lobby of a custom match: a fixed list of player seats, a short list of pickable
 * levels, and which team slots are taken. Create builds the seats and levels. The Add methods fill
 * an Empty seat and put it in Placing, MovePlayer then assigns a team and slot, and RemovePlayer
 * resets the seat. Slot occupancy lives in two bitmasks that MovePlayer and RemovePlayer update
 * together with each player's team and slotIndex, and GetFreeSlot reads them. Only players and
 * levels go into JSON; the dirty flag, masks and timeout are excluded.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace GameLogic {
	[JsonObject(MemberSerialization.OptOut)]
	public class CustomMatchLobbyState {
		public const int LevelCount = 6;

		public List<Player> players;
		public List<Level> levels;

		/// <summary>
		/// Raised by Create and by changes to seats, teams or levels; nothing in this class lowers
		/// it.
		/// </summary>
		[JsonIgnore]
		public bool dirty;

		/// <summary>
		/// Bit i set means slot i of Team.Color.Blue is taken. Only MarkTeamSlotOccupied writes it.
		/// </summary>
		[JsonIgnore]
		public byte blueTeamSlotOccupied;
		/// <summary>
		/// Same layout for Team.Color.Red. GetFreeSlot reads this mask for any team other than
		/// Blue.
		/// </summary>
		[JsonIgnore]
		public byte goldTeamSlotOccupied;

		[JsonIgnore]
		public double lobbyTimeoutTime;

		[JsonObject(MemberSerialization.OptOut)]
		public class Player {
			/// <summary>
			/// CanStartSkinSelect relies on this numeric order: a value strictly between Empty and
			/// Ready counts as still joining or placing.
			/// </summary>
			public enum State {
				Empty = 0,
				WaitingForInvite = 1,
				WaitingForConnection = 2,
				Placing = 3,
				Ready = 4,
			}
			public enum Type {
				None = 0,
				Player = 1,
				Bot = 2,
			}

			public Type type;
			public State state;
			/// <summary>
			/// The nested Player shadows GameLogic.Player, so the outer ID type must be fully
			/// qualified.
			/// </summary>
			public GameLogic.Player.ID internalPlayerId;
            public string externalPlayerId;
            public string userId;

            public int playerIndex;
			public Team.Color team;
			/// <summary>
			/// While team is None, AddPlayerToSpecificSlot and MovePlayer set this to playerIndex.
			/// </summary>
			public int slotIndex;

			public bool IsReady			{ get { return state == State.Ready; } }
			public bool IsPlayer		{ get { return type == Type.Player; } }
			public bool IsBot			{ get { return type == Type.Bot; } }
		}
        [JsonObject(MemberSerialization.OptOut)]
		public class Level {
			public int levelId;
			public bool active;
		}


        /// <summary>
        /// Builds teamSlotCount * 2 Empty seats whose playerIndex equals their list position. It
        /// then copies, in configuration order, up to LevelCount levels that are both playable and
        /// available for the pool, all inactive.
        /// </summary>
        public static CustomMatchLobbyState Create() {
			CustomMatchLobbyState lobby = new CustomMatchLobbyState();

			lobby.players = new List<Player>(Game.teamSlotCount * 2);
			for (int i = 0; i < Game.teamSlotCount * 2; i++) {
				Player newPlayer = new Player();
				newPlayer.playerIndex = i;
				lobby.players.Add(newPlayer);
			}

			// Add levels
			int levelCounter = 0;
			lobby.levels = new List<Level>(LevelCount);
			List<GameLogic.Level> levelOrder = Game.gameConfiguration.levels;
			for (int i = 0; i < levelOrder.Count; i++) {
				// With eight qualifying levels, only the first six are offered.
				if (levelCounter >= LevelCount) break;
				GameLogic.Level level = levelOrder[i];
				if (level.playable && level.availableForPool) {
					Level levelEntry = new Level();
					levelEntry.levelId = level.id;
					levelEntry.active = false;
					++levelCounter;

					lobby.levels.Add(levelEntry);
				}
			}

			lobby.dirty = true;

			return lobby;
		}

		/// <summary>
		/// Needs at least one active level and every seat Empty or Ready; a lobby of only Empty
		/// seats also passes.
		/// </summary>
		public bool CanStartSkinSelect() {
			if (GetActiveLevels().Count == 0) return false;
			
			foreach (Player player in players) {
				if (player.state > Player.State.Empty && player.state < Player.State.Ready) {
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Returns the first externalPlayerId match or null; unlike the other lookups it does not
		/// skip Empty seats.
		/// </summary>
		public Player GetPlayer(string playerId) {
			Player player = null;
			foreach(Player aPlayer in players) {
				if (aPlayer.externalPlayerId == playerId) {
					player = aPlayer;
					break;
				}
			}
			return player;
		}

		public Player GetPlayer(int playerIndex) {
			Player player = null;
			if (playerIndex >= 0 && playerIndex < players.Count) {
				Player p = players[playerIndex];
				if (p.state != Player.State.Empty) player = p;
			}
			return player;
		}
        public Player GetPlayer(GameLogic.Player.ID playerId) {
			Player player = null;
			foreach (Player p in players) {
				if (p.internalPlayerId == playerId && p.state != Player.State.Empty) {
					player = p;
					break;
				}
			}
			return player;
		}

		/// <summary>
		/// Team None matches on playerIndex; a real team must match both team and slotIndex.
		/// </summary>
		public Player GetPlayer(Team.Color team, int slotIndex) {
			Player player = null;
			if (team == Team.Color.None) {
				foreach (Player p in players) {
					if (p.playerIndex == slotIndex) {
						player = p;
						break;
					}
				}
			} else {
	            foreach (Player p in players) {
	                    if (p.team == team && p.slotIndex == slotIndex) {
	                        player = p;
	                        break;
	                }
	            }			
			}
            return player;
        }

		public Player GetBot() {
			Player bot = null;
			foreach (Player player in players) {
				if (player.IsBot) {
					bot = player;
					break;
				}
			}
			return bot;
		}

		public bool UserPresent(string userId) {
			foreach(Player p in players) {
				if (p.userId == userId) {
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Only a real change raises dirty.
        /// </summary>
        public void SetPlayerState(Player player, Player.State state) {
			if (state != player.state) {
				player.state = state;
				dirty = true;
			}
		}

		public void SetPlayerInternalId(Player player, GameLogic.Player.ID internalId) {
			player.internalPlayerId = internalId;
		}

		/// <summary>
		/// IndexOf compares references, because Player has no Equals override. The slot bit is
		/// cleared first, then a fresh Empty Player with the same playerIndex replaces the seat;
		/// old references keep their former values.
		/// </summary>
		public void RemovePlayer(Player player) {
			int playerIndex = players.IndexOf(player);
			if (playerIndex >= 0) {
				MarkTeamSlotOccupied(player.team, player.slotIndex, false);

				player = new Player();
				player.playerIndex = playerIndex;

				players[playerIndex] = player;
				dirty = true;
			}
		}

        /// <summary>
        /// Indexing stays valid because RemovePlayer replaces seats in place. Every seat of the
        /// user is cleared, not only the first.
        /// </summary>
        public void RemoveUser(string userId) {
			for (int i = 0; i < players.Count; i++) {
				Player p = players[i];
				if (p.userId == userId) RemovePlayer(p);
			}
		}

        public Player AddPlayer(string externalPlayerId, GameLogic.Player.ID internalPlayerId, bool partyLeader) {
			return AddPlayerToFirstOpenSlot(Player.Type.Player, externalPlayerId, internalPlayerId, partyLeader);
		}

		public Player AddBot() {
			return AddPlayerToFirstOpenSlot(Player.Type.Bot, "", new GameLogic.Player.ID(-1, -1), false);
        }

		public Player AddBot(int playerIndex) {
			return AddPlayerToSpecificSlot(Player.Type.Bot, playerIndex, "", new GameLogic.Player.ID(-1, -1), false);
		}

		private Player AddPlayerToFirstOpenSlot(Player.Type type, string externalPlayerId, GameLogic.Player.ID internalPlayerId, bool partyLeader) {
			Player addedPlayer = null;
			// Only a party leader's search starts at seat 0; everyone else, bots included, starts
			// at seat 1. Returns null if no Empty seat is found.
			int playerIndex = partyLeader ? 0 : 1;
			for (; playerIndex < players.Count; playerIndex++) {
				addedPlayer = AddPlayerToSpecificSlot(type, playerIndex, externalPlayerId, internalPlayerId, partyLeader);
				if (addedPlayer != null) {
					break;
				}
			}
			return addedPlayer;
		}

		/// <summary>
		/// Returns null for an out-of-range index or a seat that is not Empty.
		/// </summary>
		private Player AddPlayerToSpecificSlot(Player.Type type, int playerIndex, string externalPlayerId, GameLogic.Player.ID internalPlayerId, bool partyLeader) {
			Player other = null;
			if (playerIndex >= 0 && playerIndex < players.Count) {
				Player p = players[playerIndex];
				if (p.state == Player.State.Empty) {
					other = p;
					other.team = Team.Color.None;
                    other.state = Player.State.Placing;
					other.type = type;
					other.slotIndex = other.playerIndex;
                    other.externalPlayerId = externalPlayerId;
                    // String.Split returns at least one element, so userId is the text before the
                    // first '-': "abc-2" gives "abc", and a bot's "" gives "".
                    string[] split = externalPlayerId.Split('-');
                    if (split.Length > 0) other.userId = split[0];
					other.internalPlayerId = internalPlayerId;
                    dirty = true;
				}
			}
			return other;
		}

		/// <summary>
		/// Team None always succeeds and sets slotIndex to playerIndex. Blue or Red succeeds only
		/// for an in-range slot whose bit is clear. Any other team, an out-of-range slot, or the
		/// player's own current slot leaves the player unchanged.
		/// </summary>
		public bool MovePlayer(Player player, Team.Color team, int slotIndex) {
			bool changed = false;
			bool slotOccupied = true;

			Team.Color prevTeam = player.team;
			int prevSlot = player.slotIndex;
			if (team == Team.Color.None) {
				slotOccupied = false;
				slotIndex = player.playerIndex;
			} else if ((team == Team.Color.Blue || team == Team.Color.Red)) {
				if (slotIndex >= 0 && slotIndex < Game.teamSlotCount) {
					slotOccupied = IsTeamSlotOccupied(team, slotIndex);
				}
			}

			// The old bit is cleared before the new one is set. MarkTeamSlotOccupied ignores team
			// None, so moving to or from no team changes just one bit.
			if (slotOccupied == false) {
				// Unmark slot occupied
				MarkTeamSlotOccupied(player.team, player.slotIndex, false);

				player.team = team;
				player.slotIndex = slotIndex;

				// Mark slot occupied
				MarkTeamSlotOccupied(player.team, player.slotIndex, true);
			}

			// Returns true, and raises dirty, only if team or slot actually changed.
			changed = prevTeam != player.team || prevSlot != player.slotIndex;
			dirty |= changed;
			return changed;
		}

		public enum SlotMovement {
			Up = -1,
			Down = -2,
			FirstOpen = -3
		}

		/// <summary>
		/// Walks the mask looking for a clear bit and returns -1 if none is found. Up checks
		/// currentSlot-1 down to 0, Down checks currentSlot+1 up to teamSlotCount-1, and FirstOpen
		/// checks from 0 upward. Example: mask 0b0101 (slots 0 and 2 taken), Up from 3 checks 2 and
		/// then 1, returning 1.
		/// </summary>
		public int GetFreeSlot(Team.Color team, SlotMovement movement, int currentSlot) {
			int freeSlot = -1;
			int limit = currentSlot;
			byte statusByte = team == Team.Color.Blue ? blueTeamSlotOccupied : goldTeamSlotOccupied;
			int end = currentSlot;
			int direction = 0;

			if (movement == SlotMovement.Up) {
				limit = currentSlot - 1;
				end = -1;
				direction = -1;
			} else if (movement == SlotMovement.Down) {
				limit = currentSlot + 1;
				end = Game.teamSlotCount;
				direction = 1;
			} else if (movement == SlotMovement.FirstOpen) {
				limit = 0;
				end = Game.teamSlotCount;
				direction = 1;
			}

			int loop = limit;
			// For an unrecognised movement, limit equals end, so the loop never runs.
			while (loop != end) {
				if ((1 << loop & statusByte) == 0) {
					// free slot
					freeSlot = loop;
					break;
				}

				loop += direction;
			}

			return freeSlot;
		}

		/// <summary>
		/// Levels listed in activeLevels become active and all others inactive; unknown ids are
		/// ignored. dirty is raised even if nothing changed.
		/// </summary>
		public void SetLevelsActive(List<int> activeLevels) {
			foreach (Level level in levels) {
				level.active = activeLevels.Contains(level.levelId) ? true : false;
			}
			dirty = true;
		}

		public List<int> GetActiveLevels() {
			List<int> levelIDs = new List<int>(levels.Count);
			foreach (Level level in levels) {
				if (level.active) {
					levelIDs.Add(level.levelId);
				}
			}
			return levelIDs;
		}

		/// <summary>
		/// True when some Ready player holds slot 0 on Blue and some Ready player holds slot 0 on
		/// Red.
		/// </summary>
		public bool EachTeamHasOneQueen() {
			Player blueQueen = null;
            Player goldQueen = null;
			foreach(Player player in players) {
				if (player.IsReady && player.slotIndex == 0) {
					if (player.team == Team.Color.Blue) {
						blueQueen = player;
					} else if (player.team == Team.Color.Red) {
						goldQueen = player;
					}
				}
			}
			return blueQueen != null && goldQueen != null;
		}

		/// <summary>
		/// Out-of-range slots and teams other than Blue and Red are ignored.
		/// </summary>
		public void MarkTeamSlotOccupied(Team.Color team, int slotIndex, bool occupied) {
			if (slotIndex >= 0 && slotIndex < Game.teamSlotCount) {
				if (team == Team.Color.Blue) {
					MarkTeamSlotOccupied_(occupied, ref blueTeamSlotOccupied, slotIndex);
				} else if (team == Team.Color.Red) {
					MarkTeamSlotOccupied_(occupied, ref goldTeamSlotOccupied, slotIndex);
				}
			}
		}

		private void MarkTeamSlotOccupied_(bool occupied, ref byte statusByte, int slotIndex) {
			if (occupied) {
				statusByte |= (byte)(1 << slotIndex);
			} else {
				// Example: clearing slot 2 turns 0b0111 into 0b0011.
				statusByte &= (byte)~(1 << slotIndex);
			}
		}

		/// <summary>
		/// An out-of-range slot or a team other than Blue and Red reports occupied, which is why
		/// MovePlayer refuses such targets.
		/// </summary>
		private bool IsTeamSlotOccupied(Team.Color team, int slotIndex) {
			bool occupied = true;
			if (slotIndex >= 0 && slotIndex < Game.teamSlotCount) {
				if (team == Team.Color.Blue) {
					occupied = (blueTeamSlotOccupied & (1 << slotIndex)) != 0;
				} else if (team == Team.Color.Red) {
					occupied = (goldTeamSlotOccupied & (1 << slotIndex)) != 0;
				}
			}
			return occupied;
		}
	}
}

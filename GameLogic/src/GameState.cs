/*
 * Keeps the whole shared game state in fixed pools that the constructor fills once, then reuses:
 * entities, actors, players, transform gates and the red and blue teams. Players, actors and gates
 * are live only below their counts, and removal moves the last live slot into the gap. Entities
 * are live by their inUse flag: static ones take slots in order from index 0, dynamic ones take
 * the first free slot. CopyTo writes a state into another instance's existing objects instead of
 * building new ones. Player keeps a ring buffer of input commands that GetInputDown and
 * GetInputCommandForSimTick read back against an actor's simulation tick.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using GameLogic.Utility.Extensions;
using GameLogic.ClientCommands;
using GameLogic.Interfaces;

namespace GameLogic
{
    /// <summary>
    /// The constructor builds every pooled object, and CopyTo writes into those objects instead of
    /// replacing them. A copy target therefore has to be a GameState built by this constructor.
    /// </summary>
    [GameStateSerializerObject]
    public class GameState : ICopyable<GameState>
    {
        [GameStateSerializerField]
        public int levelId;
        [GameStateSerializerField]
        public int selectedLevelId;
        [GameStateSerializerField]
        public int[] mapPool;
        [GameStateSerializerField]
        public MatchType matchType;
        [GameStateSerializerField]
        public GameMode gameMode;
        /// <summary>
        /// Counts the entities placed by AddStaticEntity. They fill entities from index 0 upward,
        /// and GetEntityByActorNr begins its search just after them.
        /// </summary>
        [GameStateSerializerField]
        public int staticEntityCount;
        /// <summary>
        /// Raised by AddEntity and lowered by RemoveEntity. The add methods assert that this count
        /// plus staticEntityCount, plus the new entity, stays below MaxEntities.
        /// </summary>
        [GameStateSerializerField]
        public int dynamicEntityCount;
        [GameStateSerializerField]
        public int actorCount;
        /// <summary>
        /// Only players[0] through players[playerCount - 1] are live. Slots at or past this count
        /// keep pooled Player objects, which may still hold a removed player's data.
        /// </summary>
        [GameStateSerializerField]
        public int playerCount;
        /// <summary>
        /// GetGateByEntityID searches only the first gateCount gates. GateForEntityId searches
        /// every slot of gates.
        /// </summary>
        [GameStateSerializerField]
        public int gateCount;
        /// <summary>
        /// AddPlayer stamps this into a new player's lastActiveInputCommandServerTime, and
        /// SpawnLocation.InUse compares respawn times against it.
        /// </summary>
        [GameStateSerializerField]
        public float serverTime;
        [GameStateSerializerField]
        public bool paused;
        [GameStateSerializerField]
        public int startGameCountdown;
        [GameStateSerializerField]
        public int totalMatchCount;
        [GameStateSerializerField]
        public int levelBreak;
        [GameStateSerializerField]
        public bool inMatch;
        [GameStateSerializerField]
        public bool audioEnabled;
        [GameStateSerializerField]
        public bool clientPaused;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public float serverTimeToStartGame;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public float serverTimeForSnailLook;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public float resetDelay;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public float resetDuration;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public double totalTime;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public int lastPacketSize;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public bool nearWinCondition;

        public const int MaxEntities = 500;
        public const int MaxPlayers = 8;
        public const int MaxSpectators = 12;
        /// <summary>
        /// Equals MaxPlayers plus MaxSpectators (8 + 12). It sizes the players pool, and AddPlayer
        /// asserts against it.
        /// </summary>
        public const int MaxTotalPlayers = 20;
        /// <summary>
        /// NumberOfOpenSlotsOnTeam subtracts a team's current player count from this value, AI
        /// players included.
        /// </summary>
        public const int MaxPlayersPerTeam = 4;
        public const int MaxActors = 21;
        public const int MaxGateCount = 8;

        /// <summary>
        /// Each slot's entityIndex is fixed to its array position in the constructor. Whether a
        /// slot is live depends on its inUse flag, not on a count.
        /// </summary>
        public Entity[] entities;
        public Actor[] actors;
        public Player[] players;
        public TransformGate[] gates;
        public Team[] teams;
        public MatchState matchState;
        /// <summary>
        /// Set to a new GUID string by GenerateID and carried over by CopyTo.
        /// </summary>
        public string id;
        public Level lastRandomLevel;
        public TutorialLevel tutorialLevel;
        /// <summary>
        /// Filled by AddClientCommand and emptied by ClearClientCommands. CopyTo does not copy this
        /// list, so a copy target keeps its own commands.
        /// </summary>
        public List<ClientCommand> clientCommands;

        /// <summary>
        /// WinCondition.End is 4 in the enum below, and this field holds one more than the bit
        /// index FindMostSignificantBit returns for it. Adding a condition before End can raise the
        /// count.
        /// </summary>
        public static int maxBitsForWinCondition = Extensions.FindMostSignificantBit((int)WinCondition.End).index + 1;

        public enum EndGameSnapshot
        {
            None,
            ThatsAmore,
            FamilyReunion,
            FamilyPortrait,
            NonStopSnail,
            HesOnFire,
            HeadShot,
            HatTrick,
            End
        }

        /// <summary>
        /// Unlike the fields above them, snailId and killingEntityPos carry no
        /// GameStateSerializerField attribute.
        /// </summary>
        [GameStateSerializerObject]
        public struct EndGameState
        {
            [GameStateSerializerField]
            public WinCondition winCondition;

            [GameStateSerializerField]
            public Team.Color team;

            [GameStateSerializerField]
            public uint winningEntityId;

            [GameStateSerializerField]
            public Math.Vector2 hexCenter;

            [GameStateSerializerField]
            public EndGameSnapshot endGameSnapshot;

            public uint snailId;

            public Math.Vector2 killingEntityPos;
        }

        [GameStateSerializerObject]
        public struct MatchState
        {
            public EndGameState endGameState;
            public List<GlanceInfo> glances;
            public string id;

            /// <summary>
            /// This is the only place here that gives glances a list. A default MatchState leaves
            /// glances null, and CopyTo needs the target's list to exist.
            /// </summary>
            public static MatchState Create()
            {
                return new MatchState
                {
                    glances = new List<GlanceInfo>()
                };
            }

            public void GenerateID()
            {
                id = Guid.NewGuid().ToString();
            }

            /// <summary>
            /// Copies this match state into other but keeps other's own glances list, refilling it
            /// with this state's entries. The two states therefore never share one list.
            /// other.glances must not be null, or the Clear call fails.
            /// </summary>
            public void CopyTo(ref MatchState other)
            {
                var glances = other.glances;
                // Struct assignment copies every field, including the glances reference, so the
                // list saved just above is put back afterwards.
                other = this;
                glances.Clear();

                foreach ( var old in this.glances )
                {
                    glances.Add( old );
                }

                other.glances = glances;
                other.id = id;
            }
        }

        public enum WinCondition
        {
            None,
            Military,
            Economy,
            Snail,
            End
        }

        public enum GameMode
        {
            None,
            TeamSelectionGallery,
            Match,
            PostMatch,
            NextLevel,
            WaitingForConnections,
            SkinSelection,
            Tutorial,
            RoleSelect,
            WaitingForRankedScoreUpdate,
            SpectateRandomLoading,
            CustomMatchLobby,
            /// <summary>
            /// Modes the client checks for that the server does not enter; kept last so the numbers above keep.
            /// </summary>
            Intro,
            Live,
            Trios
        }

        /// <summary>
        /// Sums both teams' match points, so red on 2 and blue on 1 gives 3.
        /// </summary>
        public int gameCount
        {
            get
            {
                return redTeam.matchPoints + blueTeam.matchPoints;
            }
        }


        /// <summary>
        /// Looks the level up on every access from the current levelId. Changing levelId changes
        /// the result at once.
        /// </summary>
        public Level level
        {
            get
            {
                return Level.GetLevelById(levelId);
            }
        }
        /// <summary>
        /// teams is indexed by Team.Red.Index() and Team.Blue.Index(), and the constructor fills
        /// exactly those two slots.
        /// </summary>
        public Team redTeam
        {
            get
            {
                return teams[Team.Red.Index()];
            }
        }

        public Team blueTeam
        {
            get
            {
                return teams[Team.Blue.Index()];
            }
        }

        public bool inTutorial
        {
            get
            {
                return gameMode == GameMode.Tutorial;
            }
        }

        /// <summary>
        /// Built per state, kept outside teams, and not copied by CopyTo.
        /// </summary>
        public Team NoneTeam;

        /// <summary>
        /// Allocates every pool at full size up front, so the add methods later only hand out and
        /// reinitialise pooled objects.
        /// </summary>
        public GameState()
        {
            NoneTeam = new Team(Team.Color.None);

            levelId = 0;
            entities = new Entity[MaxEntities];
            actors = new Actor[MaxActors];
            players = new Player[MaxTotalPlayers];
            teams = new Team[2];
            gates = new TransformGate[MaxGateCount];
            mapPool = new int[5];

            // Set all entities to inactive.
            for (var entityIndex = 0U; entityIndex < MaxEntities; entityIndex++)
            {
                // The loop counter is a uint, so each entity gets a uint entityIndex matching its
                // slot for the life of the state.
                var entity = new Entity();
                entity.entityIndex = entityIndex;
                entities[entityIndex] = entity;
            }

            for (var i = 0; i < MaxActors; i++)
            {
                actors[i] = new Actor();
            }

            for (var i = 0; i < MaxTotalPlayers; i++)
            {
                var player = new Player();
                // Pooled players start on no team, so a stray scan past playerCount does not count
                // them toward red or blue.
                player.team = Team.None;
                players[i] = player;
            }

            teams[Team.Red.Index()] = new Team(Team.Red);
            teams[Team.Blue.Index()] = new Team(Team.Blue);

            // Reads the global game configuration, so Game.gameConfiguration must be set before
            // any GameState is constructed. Only the blue team is marked.
            if (Game.gameConfiguration.gameParams.forceBlackTeam)
            {
                teams[Team.Blue.Index()].blackTeam = true;
            }

            for (var i = 0; i < MaxGateCount; i++)
            {
                var gate = new TransformGate();
                gates[i] = gate;
            }

            startGameCountdown = 0;

            clientCommands = new List<ClientCommand>();

            // Gives matchState a glances list, so this state can be the target of
            // MatchState.CopyTo.
            matchState = MatchState.Create(); 
            audioEnabled = true;
        }

        public void GenerateID()
        {
            id = Guid.NewGuid().ToString();
        }

        /// <summary>
        /// Add a new player to the game state.
        /// </summary>
        /// <param name="actorNr">A unique identifier for a network peer. An actor can have multiple player objects with unique inputIDs.</param>
        /// <param name="inputID">A unique player identifier for a peer.</param>
        /// <returns>The new player.</returns>
        public Player AddPlayer(int actorNr, int inputID, Team.Color team, bool assignPlayerClass, bool aiControlled)
        {
            // Takes the pooled Player at index playerCount, resets it, and sets its identity, team
            // and AI flag. Returns that same object, now counted as live.
            Game.staticPlatform.Assert(playerCount < MaxTotalPlayers, "Player count > maxTotalPlayers");

            Player player = this.players[this.playerCount];

            // New player defaults.
            player.Reset();
            player.playerIndex = this.playerCount;
            player.id = new Player.ID(actorNr, inputID);
            player.team = team;
            player.lastActiveInputCommandServerTime = serverTime;
            player.aiControlled = aiControlled;

            // Runs before playerCount is raised, so QueenCountOnTeam and the skin scan in
            // SetAvailablePlayerClass do not see the new player itself.
            if (assignPlayerClass)
            {
                SetAvailablePlayerClass(player);
            }

            this.playerCount++;

            return player;
        }

        public bool IsLobbyMatch()
        {
            return matchType == MatchType.Local;
        }

        /// <summary>
        /// True only when each team has exactly one queen. Zero queens or two queens on either side
        /// gives false.
        /// </summary>
        public bool EachTeamHasOneQueen()
        {
            var redQueenCount = QueenCountOnTeam(Team.Color.Red);
            var blueQueenCount = QueenCountOnTeam(Team.Color.Blue);

            if (redQueenCount == 1 && blueQueenCount == 1)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Counts AI-controlled players too, so one AI player on each team is enough for true.
        /// </summary>
        public bool EachTeamHasPlayers()
        {
            var redCount = NumberOfPlayersOnTeam(Team.Color.Red);
            var blueCount = NumberOfPlayersOnTeam(Team.Color.Blue);

            if ( redCount >= 1 && blueCount >= 1 )
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Scans only live players and matches on team colour and the Queen type.
        /// </summary>
        public int QueenCountOnTeam(Team.Color team)
        {
            int queenCount = 0;

            for (var i = 0; i < playerCount; i++)
            {
                var player = players[i];

                if (player.IsQueen && player.team == team)
                {
                    queenCount++;
                }
            }

            return queenCount;
        }

        /// <summary>
        /// Returns the team of the first live non-spectator player belonging to the actor, or
        /// Team.Color.None if there is none.
        /// </summary>
        public Team.Color GetTeamColorForActor(int actorNr)
        {
            var result = Team.Color.None;

            for (var i = 0; i < playerCount; i++)
            {
                var player = players[i];

                if (!player.isSpectator && player.actorNr == actorNr)
                {
                    result = player.team;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Decides whether the player spawns as queen or as a runner. In a tutorial, an AI player
        /// becomes queen only when its team has no queen and at least one of the team's queen spawn
        /// locations is marked ai. A human player becomes queen when spawnAs reads "queen" in any
        /// letter case.
        /// </summary>
        public void SetAvailablePlayerClass(Player player)
        {
            bool needQueen = false;

            if (gameMode == GameMode.Tutorial)
            {
                if (player.aiControlled)
                {
                    if (QueenCountOnTeam(player.team) == 0)
                    {
                        foreach (var spawnLocation in teams[player.team.Index()].queenSpawnLocations)
                        {
                            if (spawnLocation.ai)
                            {
                                needQueen = true;
                                break;
                            }
                        }
                    }
                }
                else if (!tutorialLevel.spawnAs.IsNullOrWhitespace() && tutorialLevel.spawnAs.ToLower() == "queen")
                {
                    needQueen = true; // player is forced to choose queen because tutorialLevel.spawnAs == "queen"
                }
            }
            else if (QueenCountOnTeam(player.team) == 0)
            {
                // Outside the tutorial, whichever player first joins a team that has no queen
                // becomes its queen.
                needQueen = true;
            }

            // Queens get no skin. Runners take the lowest skin not already used on their team.
            if (needQueen)
            {
                player.type = Entity.EntityType.Queen;
                player.entitySkin = Entity.EntitySkin.None;
            }
            else
            {
                player.entitySkin = GetNextAvailableSkinForTeam(player.team);
                player.type = Entity.EntityType.Runner;
            }
        }

        /// <summary>
        /// Returns None for spectators. Otherwise it starts from skin values 1 to 4, strikes out
        /// those held by live teammates, and returns the first left. For example, if teammates hold
        /// skins 1 and 3, it returns skin 2. If all four are taken, it returns Stripes.
        /// </summary>
        public Entity.EntitySkin GetNextAvailableSkinForTeam(Team.Color team)
        {
            Entity.EntitySkin skin = Entity.EntitySkin.None;

            if (team != Team.Color.Spectator)
            {
                Entity.EntitySkin[] skins = new Entity.EntitySkin[4];
                for (int i = 0; i < skins.Length; ++i)
                {
                    skins[i] = (Entity.EntitySkin)(i + 1);
                }

                for (int i = 0; i < playerCount; ++i)
                {
                    var player = this.players[i];
                    if (player.entitySkin != Entity.EntitySkin.None && player.team == team)
                    {
                        // Assumes every assigned skin has a value from 1 to 4. This maps skin
                        // value v to slot v - 1.
                        skins[(int)player.entitySkin - 1] = Entity.EntitySkin.None;
                    }
                }

                for (int i = 0; i < skins.Length; ++i)
                {
                    if (skins[i] != Entity.EntitySkin.None)
                    {
                        skin = skins[i];
                        break;
                    }
                }

                // Shouldn't happen, but if we don't have a skin assigned, default to stripes
                if (skin == Entity.EntitySkin.None)
                {
                    skin = Entity.EntitySkin.Stripes;
                }
            }

            return skin;
        }

        /// <summary>
        /// Counts every live player with that colour, AI included.
        /// </summary>
        public int NumberOfPlayersOnTeam(Team.Color team)
        {
            var count = 0;
            for (var i = 0; i < this.playerCount; i++)
            {
                if (this.players[i].team == team)
                {
                    count++;
                }
            }
            return count;
        }

        public int NumberOfAIPlayersOnTeam(Team.Color team)
        {
            var count = 0;
            for (var i = 0; i < playerCount; i++)
            {
                var player = players[i];
                if (player.team == team && player.aiControlled)
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// Clamped at zero, so a team holding 5 players reports 0 open slots rather than -1.
        /// </summary>
        public int NumberOfOpenSlotsOnTeam(Team.Color team)
        {
            return System.Math.Max(0, MaxPlayersPerTeam - NumberOfPlayersOnTeam(team));
        }

        /// <summary>
        /// Counts every live player not on the spectator team, AI players included.
        /// </summary>
        public int NumberOfPlayers()
        {
            var countOfPlayers = 0;
            for (int i = 0; i < playerCount; i++)
            {
                if (!players[i].isSpectator)
                {
                    countOfPlayers++;
                }
            }

            return countOfPlayers;
        }

        public int NumberOfHumanMatchPlayers()
        {
            var countOfPlayers = 0;
            for (int i = 0; i < playerCount; i++)
            {
                var player = players[i];

                if (PlayerIsHumanMatchPlayer(player))
                {
                    countOfPlayers++;
                }
            }

            return countOfPlayers;
        }

        /// <summary>
        /// A human match player is one that is neither a spectator nor AI-controlled.
        /// </summary>
        public bool PlayerIsHumanMatchPlayer(Player player)
        {
            return !player.isSpectator && !player.aiControlled;
        }

        /// <summary>
        /// Remove player at index.
        /// </summary>
        /// <param name="playerIndex">The player's index in the players array.</param>
        public void RemovePlayer(int playerIndex)
        {
            // Removes the player by moving the last live player's data into the freed slot, so
            // player order is not kept.
            Game.staticPlatform.Assert(playerCount > 0, "playercount <= 0");
            Game.staticPlatform.Assert(playerIndex < playerCount, "playerIndex (" + playerIndex + ") >= playerCount (" + playerCount + ")");

            // Shift players.
            if (playerIndex != playerCount - 1)
            {
                // Copies data rather than swapping objects. The object that was last stays past
                // playerCount, and any reference still held to it now points at a dead slot.
                // Example: with 4 players, removing index 1 copies slot 3 into slot 1, and
                // playerCount becomes 3.
                Player lastPlayer = this.players[playerCount - 1];
                Player playerToRemove = this.players[playerIndex];
                lastPlayer.CopyTo(playerToRemove);
                // Player.CopyTo also copies playerIndex, so the moved player's index is set back
                // to its new slot.
                playerToRemove.playerIndex = playerIndex;
            }

            this.playerCount--;
        }

        /// <summary>
        /// Matches on the full actorNr and inputID pair among live players, and returns null when
        /// nothing matches.
        /// </summary>
        public Player GetPlayer(Player.ID id)
        {
            for (var i = 0; i < this.playerCount; i++)
            {
                var player = this.players[i];
                if (player.id == id)
                {
                    return player;
                }
            }

            return null;
        }

        public Player GetPlayer(int actorNr, int inputID)
        {
            for (var i = 0; i < this.playerCount; i++)
            {
                var player = this.players[i];
                if (player.actorNr == actorNr && player.inputID == inputID)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Compares the full playerId string, not the part GetUserId extracts.
        /// </summary>
        public Player GetPlayerByPlayerId(string playerId)
        {
            for (var i = 0; i < playerCount; i++)
            {
                var player = players[i];
                if (player.playerId == playerId)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Only ready teammates other than the player block a skin. Unready teammates and players
        /// on other teams never make a skin unavailable.
        /// </summary>
        public bool SkinAvailableForPlayer(Player player, Entity.EntitySkin skin)
        {
            bool available = true;
            for (int i = 0; i < playerCount; i++)
            {
                var sub = players[i];
                if (player.id != sub.id && sub.team == player.team && sub.ready && sub.entitySkin == skin)
                {
                    available = false;
                    break;
                }
            }
            return available;
        }

        /// <summary>
        /// Returns a new list of live players on the same team, leaving out the one whose actorNr
        /// and inputID pair equals currentPlayer's. AI players are included.
        /// </summary>
        public IEnumerable<Player> GetTeammates(Player currentPlayer)
        {
            var teammates = new List<Player>();
            for (var i = 0; i < this.playerCount; i++)
            {
                var player = this.players[i];
                if (player.actorNr != currentPlayer.actorNr || player.inputID != currentPlayer.inputID)
                {
                    if (player.team == currentPlayer.team)
                    {
                        teammates.Add(player);
                    }
                }
            }

            return teammates;
        }

        /// <summary>
        /// Unlike GetTeamColorForActor, this scans every slot of players, not just the first
        /// playerCount, and it does not skip spectators.
        /// </summary>
        public Team.Color GetActorTeamColor(int actorNr)
        {
            Team.Color teamColor = Team.Color.None;
            foreach(var player in players)
            {
                if( player.actorNr == actorNr )
                {
                    teamColor = player.team;
                    break;
                }
            }
            return teamColor;
        }
        /// <summary>
        /// Returns the lowest-index entity whose inUse flag is false, searching every slot,
        /// including those below staticEntityCount.
        /// </summary>
        Entity GetFreeEntity()
        {
            Entity result = null;
            // Find an empty slot.
            foreach (var entity in entities)
            {
                if (!entity.inUse)
                {
                    result = entity;
                    break;
                }
            }

            Game.staticPlatform.Assert(result != null, "GetFreeEntity returned a null result");
            
            return result;
        }

        /// <summary>
        /// Places the entity at index staticEntityCount without checking inUse. Static entities are
        /// therefore expected to be added while the low slots are still free of dynamic entities.
        /// </summary>
        public Entity AddStaticEntity(int actorNr = 0, int inputID = -1)
        {
            // The check is strictly less than, so at most 499 entities can be added. With 499
            // already counted, the next add fails the assert.
            Game.staticPlatform.Assert(staticEntityCount + dynamicEntityCount + 1 < MaxEntities, "AddEntity is at maxEntites");

            var entity = entities[staticEntityCount++];
            
            entity.Initialize();
            // Raises the slot's instance number each time the slot is handed out, so later holders
            // of one slot carry different instance numbers.
            entity.instanceNr = System.Math.Max(0U, entity.instanceNr + 1);
            entity.actorNr = actorNr;
            entity.inputID = inputID;
            return entity;
        }

        /// <summary>
        /// Reinitialises the first free slot and counts it as dynamic. The returned object belongs
        /// to the pool, so it is reused after RemoveEntity.
        /// </summary>
        public Entity AddEntity(int actorNr = 0, int inputID = -1)
        {
            Game.staticPlatform.Assert(dynamicEntityCount + staticEntityCount + 1 < MaxEntities, "AddEntity is at maxEntites");

            var entity = this.GetFreeEntity();

            entity.Initialize();
            entity.instanceNr = System.Math.Max(0U, entity.instanceNr + 1);
            entity.actorNr = actorNr;
            entity.inputID = inputID;

            dynamicEntityCount++;

            return entity;
        }

        /// <summary>
        /// Searches only the first gateCount gates. GateForEntityId below searches the whole pool.
        /// </summary>
        public TransformGate GetGateByEntityID(uint entityID)
        {
            TransformGate result = null;
            for (int i = 0; i < gateCount; ++i)
            {
                var gate = gates[i];
                if (gate.entityID == entityID)
                {
                    result = gate;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Id 0 always gives null. Otherwise it maps the id to a slot and returns that entity only
        /// if the slot is in use and its id equals the one asked for. An id that no longer matches
        /// the slot's current id therefore finds nothing.
        /// </summary>
        public Entity GetEntityByEntityID(uint entityID)
        {
            Entity ent = null;
            if ( entityID != 0 )
            {
                var entityIndex = Entity.EntityIndex(entityID);

                if ( entityIndex >= 0 && entityIndex < MaxEntities )
                {
                    var entity = entities[entityIndex];
                    if ( entity.inUse && entityID == entity.id )
                    {
                        ent = entity;
                    }
                }
            }

            return ent;
        }

        /// <summary>
        /// Returns the first in-use entity with the tag, searching all 500 slots in order.
        /// </summary>
        public Entity GetEntityByTag(byte tag)
        {
            for ( int i = 0; i < MaxEntities; ++i )
            {
                var entity = entities[i];
                if ( entity.inUse && entity.tag == tag )
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// Starts at staticEntityCount, so only entities past the static range are searched.
        /// </summary>
        public Entity GetEntityByActorNr(int actorNr, int inputID)
        {
            for (int i = staticEntityCount; i < MaxEntities; ++i)
            {
                var entity = entities[i];
                if (entity.inUse && entity.actorNr == actorNr && entity.inputID == inputID )
                {
                    return entity;
                }
            }

            return null;
        }

        /// <summary>
        /// index counts only resolving references of the requested type. For example, with
        /// references rock, gate, gate and type gate, index 1 returns the second gate. References
        /// whose ids no longer resolve are skipped and not counted.
        /// </summary>
        public Entity GetEntityReferenceOfType(Entity parent, Entity.EntityType entityType, int index = 0)
        {
            var result = (Entity)null;
            var found = 0;

            for ( int i = 0; i < parent.entityReferenceCount; ++i )
            {
                var entityReference = GetEntityByEntityID( parent.entityReferenceIds[ i ] );

                if ( entityReference != null && entityReference.entityType == entityType )
                {
                    if ( found == index )
                    {
                        result = entityReference;
                        break;
                    }
                    found++;
                }
            }

            return result;
        }

        /// <summary>
        /// Returns the first live player on the team whose type is Queen, or null.
        /// </summary>
        public Player GetQueenPlayerForTeam(Team.Color team)
        {
            for (int i = 0; i < playerCount; ++i)
            {
                var player = players[i];

                if (player.team == team && player.IsQueen)
                {
                    return player;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the queen's entity by the queen player's actorNr and inputID. It returns null when
        /// the team has no queen player or no such entity is in use.
        /// </summary>
        public Entity GetQueenEntityForTeam(Team.Color team)
        {
            Player player = GetQueenPlayerForTeam(team);
            if (player != null)
            {
                return GetEntityByActorNr(player.actorNr, player.inputID);
            }

            return null;
        }

        /// <summary>
        /// Marks the slot free and clears its interaction layer, but does not check inUse. It
        /// always lowers dynamicEntityCount, so it is meant for entities made by AddEntity.
        /// </summary>
        public void RemoveEntity(uint id)
        {
            var entityIndex = (int)Entity.EntityIndex(id);
            Game.staticPlatform.Assert(entityIndex < MaxEntities && entityIndex >= 0);

            var entity = entities [entityIndex];
            entity.inUse = false;
            entity.interactionLayer = Entity.InteractionLayer.None;
            dynamicEntityCount--;
        }

        /// <summary>
        /// Hands out the pooled Actor at index actorCount, with its index, actorNr and both sim
        /// ticks reset.
        /// </summary>
        public Actor AddActor(int actorNr)
        {
            Game.staticPlatform.Assert( actorCount < MaxActors );

            var actor = actors[actorCount];
            actor.actorIndex = actorCount;
            actor.actorNr = actorNr;
            actor.simTick = 0;
            actor.serverSimTick = 0;

            actorCount++;

            return actor;
        }

        /// <summary>
        /// Works like RemovePlayer: the last live actor's data is copied into the freed slot, its
        /// actorIndex is restored, and the count drops.
        /// </summary>
        public void RemoveActorByActorIndex(int actorIndex)
        {
            Game.staticPlatform.Assert(actorCount > 0);
            Game.staticPlatform.Assert(actorIndex < actorCount);

            // Shift players.
            if (actorIndex != actorCount - 1)
            {
                Actor lastActor = this.actors[actorCount - 1];
                Actor actorToRemove = this.actors[actorIndex];
                lastActor.CopyTo(actorToRemove);
                actorToRemove.actorIndex = actorIndex;
            }

            this.actorCount--;
        }

        /// <summary>
        /// Returns the first live actor with the actorNr, or null.
        /// </summary>
        public Actor GetActor(int actorNr)
        {
            for (var i = 0; i < actorCount; i++)
            {
                var actor = actors[i];
                if (actor.actorNr == actorNr)
                {
                    return actor;
                }
            }

            return null;
        }

        public void AddClientCommand(ClientCommand command)
        {
            clientCommands.Add(command);
        }

        public void ClearClientCommands()
        {
            clientCommands.Clear();
        }

        /// <summary>
        /// Copies this state into gameState's pooled objects. Fields not assigned here, such as
        /// clientCommands, tutorialLevel, resetDuration and clientPaused, keep the target's values.
        /// </summary>
        public void CopyTo(GameState gameState)
        {
            gameState.levelId = levelId;
            gameState.selectedLevelId = selectedLevelId;
            gameState.gameMode = gameMode;
            gameState.matchType = matchType;

            gameState.dynamicEntityCount = dynamicEntityCount;
            // Entities not in use are only flagged free in the target, so their other fields there
            // are left as they were.
            for (var entityIndex = 0; entityIndex < MaxEntities; entityIndex++)
            {
                var entity = entities[entityIndex];

                if (entity.inUse)
                {
                    entity.CopyTo(gameState.entities[entityIndex]); // actually makes a copy of the entities array, instead of returning a reference
                }
                else
                {
                    gameState.entities[entityIndex].inUse = false;
                }
            }

            gameState.actorCount = actorCount;
            // Actors, players and gates copy every pool slot, not only those below their counts.
            for (var actorIndex = 0; actorIndex < actors.Length; actorIndex++)
            {
               actors[actorIndex].CopyTo(gameState.actors[actorIndex]);
            }

            gameState.playerCount = playerCount;
            for (var playerIndex = 0; playerIndex < players.Length; playerIndex++)
            {
                players[playerIndex].CopyTo(gameState.players[playerIndex]);
            }

            redTeam.CopyTo(gameState.redTeam);
            blueTeam.CopyTo(gameState.blueTeam);

            gameState.gateCount = gateCount;
            for ( int i = 0; i < gates.Length; ++i )
            {
                gates[i].CopyTo(gameState.gates[i]);
            }

            for ( int i = 0; i < mapPool.Length; ++i )
            {
                gameState.mapPool[i] = mapPool[i];
            }

            gameState.serverTime = serverTime;
            gameState.paused = paused;
            gameState.startGameCountdown = startGameCountdown;
            gameState.totalMatchCount = totalMatchCount;
            gameState.levelBreak = levelBreak;
            // Goes through MatchState.CopyTo, so the target keeps its own glances list.
            matchState.CopyTo(ref gameState.matchState);
            gameState.staticEntityCount = staticEntityCount;
            gameState.serverTimeToStartGame = serverTimeToStartGame;
            gameState.serverTimeForSnailLook = serverTimeForSnailLook;
            gameState.resetDelay = resetDelay;
            // Level is copied as a reference, so both states point at the same object.
            gameState.lastRandomLevel = lastRandomLevel;
            gameState.inMatch = inMatch;
            gameState.audioEnabled = audioEnabled;
            gameState.totalTime = totalTime;
            gameState.id = id;
            gameState.lastPacketSize = lastPacketSize;
            gameState.nearWinCondition = nearWinCondition;
        }

        public TransformGate GateForEntityId(uint entityID)
        {
            TransformGate result = null;
            for ( int i = 0; i < gates.Length; ++i )
            {
                var gate = gates[i];
                if ( gate.entityID == entityID )
                {
                    result = gate;
                    break;
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Holds one participant's identity, team, role, skin and lobby flags, plus a ring buffer of
    /// recent input commands that the server reads back by simulation tick.
    /// </summary>
    [GameStateSerializerObject]
    public class Player : ICopyable<Player>
    {
        public const string DefaultNickname = "noname";

        /// <summary>
        /// Returns the text before the first '-', so "abc-2" gives "abc". A string with no '-' is
        /// returned whole.
        /// </summary>
        public static string GetUserId(string playerId)
        {
            return playerId.Split('-')[0];
        }

        /// <summary>
        /// Parses the text after the last '-', so "abc-def-3" gives 3. int.Parse throws if that
        /// part is not a number.
        /// </summary>
        public static int GetInputId(string playerId)
        {
            var tokens = playerId.Split('-');
            return int.Parse(tokens[tokens.Length - 1]);
        }

        [GameStateSerializerField]
        public int playerIndex;
        public ID id;
        public string nickname;
        public string displayNickname;
        [GameStateSerializerField]
        public bool ready;
        [GameStateSerializerField]
        public bool partyLeader;
        [GameStateSerializerField]
        public Entity.EntityType type;
        [GameStateSerializerField]
        public Entity.EntitySkin entitySkin;
        [GameStateSerializerField]
        public Team.Color team;
        [GameStateSerializerField]
        public int superlativeVote;
        [GameStateSerializerField]
        public WebService.Model.PreferredRole preferredRole;
        [GameStateSerializerField]
        public bool aiControlled;
        [GameStateSerializerField]
        public bool wantsRematch;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public string partyId;

        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public uint lastInputCommandBufferSimTick;
        /// <summary>
        /// Starts at -1 on a new object, but Reset sets it to 0.
        /// </summary>
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public double lastInputCommandServerTime = -1;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public double lastActiveInputCommandServerTime;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public bool activeInputCommandThisGame;
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public bool presentAtStartOfGame;
        /// <summary>
        /// Ring buffer of the last 60 commands. The write position is inputCommandBufferCount
        /// modulo 60.
        /// </summary>
        public ServerCommands.InputCommand[] inputCommandBuffer = new ServerCommands.InputCommand[60];
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public int inputCommandBufferCount;
        /// <summary>
        /// Starts at Team.Color.End, and Reset does not change it.
        /// </summary>
        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public Team.Color teamComms = Team.Color.End;

        public string playerId;
        public double skill;

        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public bool inParty;

        [GameStateSerializerField(false, 0, false, 0, Utility.GameStateSerializer.DeltaEncodingType.Normal)]
        public double lastEmoteTime;

        /// <summary>
        /// Null when playerId is null. Otherwise it is the GetUserId part of playerId.
        /// </summary>
        public string externalPlayerId
        {
            get
            {
                if ( playerId != null )
                {
                    return GetUserId( playerId );
                }

                return null;
            }
        }

        public int actorNr
        {
            get
            {
                return id.actorNr;
            }
        }

        public int inputID
        {
            get
            {
                return id.inputID;
            }
        }

        public bool IsQueen
        {
            get
            {
                return type == Entity.EntityType.Queen;
            }
        }

        public bool isSpectator
        {
            get
            {
                return team == Team.Color.Spectator;
            }
        }

        /// <summary>
        /// Leaves id, team, playerIndex, displayNickname, skill, superlativeVote, preferredRole,
        /// teamComms and lastActiveInputCommandServerTime untouched. AddPlayer sets the first three
        /// right after calling it.
        /// </summary>
        public void Reset()
        {
            ready = false;
            playerId = "";
            inputCommandBufferCount = 0;
            lastInputCommandBufferSimTick = 0;
            lastInputCommandServerTime = 0;
            activeInputCommandThisGame = false;
            presentAtStartOfGame = false;
            type = Entity.EntityType.Runner;
            nickname = "";
            entitySkin = Entity.EntitySkin.None;
            inParty = false;
            partyLeader = false;
            wantsRematch = false;
            aiControlled = false;
            lastEmoteTime = 0;

            partyId = "";
        }

        /// <summary>
        /// Copies the buffer's contents into the target's own array with Array.CopyTo, so the two
        /// players never share one buffer.
        /// </summary>
        public void CopyTo(Player player)
        {
            player.playerIndex = playerIndex;
            player.id.actorNr = id.actorNr;
            player.id.inputID = id.inputID;
            player.playerId = playerId;
            player.nickname = nickname;
            player.displayNickname = displayNickname;
            player.skill = skill;
            player.ready = ready;
            player.superlativeVote = superlativeVote;
            player.type = type;
            player.entitySkin = entitySkin;
            player.team = team;
            player.teamComms = teamComms;
            player.aiControlled = aiControlled;
            player.inputCommandBufferCount = inputCommandBufferCount;
            inputCommandBuffer.CopyTo(player.inputCommandBuffer, 0);
            player.lastInputCommandBufferSimTick = lastInputCommandBufferSimTick;
            player.lastInputCommandServerTime = lastInputCommandServerTime;
            player.lastActiveInputCommandServerTime = lastActiveInputCommandServerTime;
            player.activeInputCommandThisGame = activeInputCommandThisGame;
            player.presentAtStartOfGame = presentAtStartOfGame;
            player.inParty = inParty;
            player.partyLeader = partyLeader;
            player.wantsRematch = wantsRematch;
            player.lastEmoteTime = lastEmoteTime;
            player.preferredRole = preferredRole;
            player.partyId = partyId;
        }

        /// <summary>
        /// Accepts a command only if its clientSimTick is strictly greater than the last one
        /// stored. Duplicate and out-of-order commands are dropped.
        /// </summary>
        public void AddInputCommandToInputBuffer(ServerCommands.InputCommand inputCommand, double serverTime)
        {
            if (inputCommand.clientSimTick > lastInputCommandBufferSimTick)
            {
                // Add to Queue.
                inputCommandBuffer[inputCommandBufferCount % inputCommandBuffer.Length] = inputCommand;
                // The count keeps rising past 60. Readers wrap it with a modulo, and the newest
                // command is at index (count - 1) mod 60.
                inputCommandBufferCount++;
                lastInputCommandBufferSimTick = inputCommand.clientSimTick;
            }
        }

        /// <summary>
        /// Walks back from the newest command to find the latest press of any key in
        /// commandKeyMask: a command with those bits set whose previous command had none of them.
        /// It returns null when the buffer holds 2 or fewer commands, or when no press is found.
        /// </summary>
        public ServerCommands.InputCommand? GetInputDown(Game game, int commandKeyMask, float timeInPast = 0)
        {
            ServerCommands.InputCommand? inputCommand = null;

            // Looks the actor up in game.gameState by this player's actorNr. That actor must
            // exist, because its simTick is read below.
            var actor = game.gameState.GetActor(actorNr);
            if (inputCommandBufferCount > 2)
            {
                var lastInputCommandIndex = inputCommandBufferCount - 1;
                // The lower bound of 1 keeps i - 1 valid. Stopping 58 below the newest command
                // keeps i - 1 inside the 60 stored commands. For example, with count 100: last is
                // 99, first is 41, and the oldest command read, 40, is still stored.
                var firstInputCommandIndex = System.Math.Max(1, lastInputCommandIndex - (inputCommandBuffer.Length - 2));
                var sum = 0.0f;
                // The loop stops once the summed deltaTime of the commands it has checked passes
                // timeInPast. With the default of 0 and a positive deltaTime, only the newest
                // applicable command is tested.
                for (var i = lastInputCommandIndex; i >= firstInputCommandIndex && sum <= timeInPast; i--)
                {
                    var canonicalIndex = i % inputCommandBuffer.Length;
                    var command = inputCommandBuffer[canonicalIndex];

                    // Commands ahead of the actor's simTick are skipped, and their time is not
                    // added to the sum.
                    if( command.clientSimTick <= actor.simTick )
                    {
                        sum += command.deltaTime;
                        if ((command.mask & commandKeyMask) != 0)
                        {
                            var oldCanonicalIndex = (i - 1) % inputCommandBuffer.Length;
                            if ((inputCommandBuffer[oldCanonicalIndex].mask & commandKeyMask) == 0)
                            {
                                inputCommand = command;
                                break;
                            }
                        }
                    }
                }
            }

            return inputCommand;
        }

        /// <summary>
        /// Returns the newest stored command whose clientSimTick is at or before simTick. For
        /// example, with ticks 10, 11 and 12 stored, asking for 11 gives tick 11. If there is no
        /// such command, or the buffer is empty, it returns a default InputCommand.
        /// </summary>
        public ServerCommands.InputCommand GetInputCommandForSimTick(uint simTick)
        {
            var lastInputCommandIndex = inputCommandBufferCount - 1;
            // Bounds the search to the last 60 commands, which are all the ring still holds.
            var firstInputCommandIndex = System.Math.Max(0, lastInputCommandIndex - (inputCommandBuffer.Length-1));
            for (var i = lastInputCommandIndex; i >= firstInputCommandIndex; i--)
            {
                var canonicalIndex = i % inputCommandBuffer.Length;
                var command = inputCommandBuffer[canonicalIndex];

                if( command.clientSimTick <= simTick )
                {
                    return command;
                }
            }

            return new ServerCommands.InputCommand();
        }

        public ServerCommands.InputCommand LastInputCommand()
        {
            // Passes int.MaxValue as the tick, so in practice the newest stored command is
            // returned.
            return GetInputCommandForSimTick( int.MaxValue );
        }

        /// <summary>
        /// Identifies a player by its actorNr together with its inputID. Equality and hashing use
        /// both numbers.
        /// </summary>
        public struct ID : IEquatable<ID>
        {

            public int actorNr;
            public int inputID;

            /// <summary>
            /// Calling this constructor with no arguments gives -1 and -1, which IsValid rejects. A
            /// default(ID), in contrast, holds 0 and 0, which IsValid accepts.
            /// </summary>
            public ID(int actorNr = -1, int inputID = -1)
            {
                this.actorNr = actorNr;
                this.inputID = inputID;
            }

            public bool IsValid
            {
                get
                {
                    return (actorNr >= 0) && (inputID >= 0);
                }
            }

            public bool Equals(ID other)
            {
                return other.actorNr == actorNr && other.inputID == inputID;
            }

            public override bool Equals(object other)
            {
                return Equals((ID)other);
            }

            /// <summary>
            /// Mixes both numbers with the multiplier 31. For example, actorNr 2 and inputID 0: 527
            /// * 31 + 2 = 16339, then 16339 * 31 + 0 = 506509.
            /// </summary>
            public override int GetHashCode()
            {
                unchecked
                {
                    int hash = 17 * 31;
                    hash = (hash * 31) + this.actorNr;
                    return (hash * 31) + this.inputID;
                }
            }

            public static bool operator ==(ID lhs, ID rhs)
            {
                return lhs.Equals(rhs);
            }

            public static bool operator !=(ID lhs, ID rhs)
            {
                return !(lhs.Equals(rhs));
            }
        }
    }

    /// <summary>
    /// One spawn point, with its team, position, order and respawn timing, plus tutorial AI
    /// settings.
    /// </summary>
    public class SpawnLocation
    {
        public Team.Color teamColor;
        public Math.Vector2 pos;
        public int order;
        public float respawnTime;
        public uint entityId;
        public bool ai;
        public Tutorial.AIObjective.Type aiObjective;

        /// <summary>
        /// A location counts as in use until serverTime reaches its respawnTime.
        /// </summary>
        public bool InUse(Game game)
        {
            return respawnTime > game.gameState.serverTime;
        }

        /// <summary>
        /// Clears only the tutorial AI settings. Position, team, order, respawn time and entity id
        /// keep their values.
        /// </summary>
        public void Reset()
        {
            ai = false;
            aiObjective = Tutorial.AIObjective.Type.None;
        }
    }
}

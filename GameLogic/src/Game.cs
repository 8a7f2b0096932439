/*
 * Runs one game session's simulation. A server instance (isClient false) is authoritative and a
 * client instance loads only static level geometry. Map JSON is turned into a fixed pool of
 * entities, and incoming commands become player input or mode changes. Each Tick advances clocks
 * and the current game mode. Input commands flow through ProcessInputCommand into PlayerThink,
 * while the game-mode classes call back into the Add*, Remove*, Spawn* and Start* methods here.
 * Most state lives in gameState; configuration and animation states are static and shared by every
 * instance in the process. Constructor order matters: Reset creates the World that AddEntity
 * needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameLogic.Interfaces;
using GameLogic.Utility.Extensions;
using GameLogic.ClientCommands;
using GameLogic.ServerCommands;
using GameLogic.Tutorial;
using GameLogic.Utility;
using GameLogic.AI;
using GameLogic.Stats;
using GameLogic.WebService.Model;
using GameLogic.Animation;
using GameConfiguration = GameLogic.Utility.GameConfigurationSerializer.GameConfiguration;

namespace GameLogic
{
    /// <summary>
    /// Holds one session. Server-only work (dynamic entities, AI, team resets, command handling
    /// that changes players) is guarded by isClient or isServer checks throughout, so the same
    /// class serves both sides.
    /// </summary>
    public class Game
    {
        public static DebugInfo debugInfo = new DebugInfo();
        /// <summary>
        /// Actor number of the server itself. CreateGameState always adds this actor, and
        /// GetEntityActor falls back to it for entities that no player controls.
        /// </summary>
        public static int ServerActorNr = 0;

        /// Game params
        public static GameConfigurationSerializer.GameConfiguration gameConfiguration;
        /// <summary>
        /// Animation state IDs loaded once in the constructor. The Add* methods pass members such
        /// as idle and initial when they set up animators, so these must exist before any entity is
        /// created.
        /// </summary>
        public static Animation.States animationStates;

        /// <summary>
        /// Holds all simulated data: the entity pool, players, actors, teams and timers. The
        /// constructor and ResetForRecording replace it with a fresh instance from CreateGameState.
        /// </summary>
        public GameState gameState;
        /// <summary>
        /// Created in the constructor before Reset, because Reset calls aiManager.Reset.
        /// </summary>
        public AIManager aiManager;
        /// <summary>
        /// Replaced by a new World on every ResetLevel. AddEntity marks entities dirty in it, and
        /// LoadLevel builds it once the entities are loaded.
        /// </summary>
        public World world;
        public ILogger logger;
        public IPlatform platform;
        /// <summary>
        /// Set by the first Game constructed and kept afterwards; later instances leave it as it
        /// is.
        /// </summary>
        public static IPlatform staticPlatform;
        public static IStreamFactory streamFactory;
        public IStringSanitizer stringSanitizer;
        /// <summary>
        /// Seeded from randomSeed. It drives unranked queen picks and the player order in
        /// ShuffleTeams.
        /// </summary>
        public Random random;
        /// <summary>
        /// Low 16 bits of the clock ticks taken at construction, so always in the range 0 to 65535.
        /// </summary>
        public int randomSeed;
        /// <summary>
        /// Created after Reset in the constructor. SetMatchType writes its matchType, so it must
        /// exist before the first SetMatchType call.
        /// </summary>
        public Tracker statTracker;
        public CustomMatchLobbyState customMatchLobbyState;
        public PlayerReadyState playerReadyState;
        public PostMatchState postMatchState;
        /// <summary>
        /// Pools that ClearObjectPools empties at the start of every Tick and every processed input
        /// command.
        /// </summary>
        public Simulation.Memory simulationMemory;
        /// <summary>
        /// While it is playing, Tick lets Play decide whether the simulation steps, and
        /// ReceiveCommandsForActor strips all commands except DEBUGRecording.
        /// </summary>
        public DEBUGGameRecorder debugGameRecorder;
        public SpectateRecorder spectateRecorder;

        /// <summary>
        /// Every expected or admitted player, found by playerId through ReservedPlayerByPlayerID.
        /// When a removal leaves it empty, RemoveReservedPlayer shuts the game down.
        /// </summary>
        public List<ReservedPlayer> reservedPlayers = new List<ReservedPlayer>();
        /// <summary>
        /// IDs removed from the game state at the end of each simulated Tick, after which the list
        /// is emptied.
        /// </summary>
        private List<uint> entityIdsToRemove = new List<uint>();

        /// <summary>
        /// Fixed at construction. Server-only branches throughout test this flag or its inverse
        /// isServer.
        /// </summary>
        public bool isClient { get; private set; }

        public bool isServer
        {
            get
            {
                return !isClient;
            }
        }

        /// <summary>
        /// Besides naming the version, this value of 0.1 is added as extra seconds to the dust and
        /// muzzle flash removal times in AddDustEntity and AddLaserShotEntity.
        /// </summary>
        public const float serverVersion = 0.1f;
        public const int buildNumber = 1;
        public const int teamSlotCount = GameState.MaxPlayersPerTeam;

        /// <summary>
        /// Set by the first constructed Game, in the same way as staticPlatform.
        /// </summary>
        public static ILogger staticLogger = null;
        public static Utility.SplunkLogger splunkLogger = null;
        public const float UpdateHz = 60.0f;
        /// <summary>
        /// At 60 Hz the interval is 1/60, about 0.0167 seconds.
        /// </summary>
        public const float UpdateInterval = 1 / UpdateHz;
        /// <summary>
        /// Only this actor may end the match through ProcessEndMatchCommand, and its departure
        /// shuts the game down in RemoveActor. It stays the server actor until SetOwnerActorNr
        /// changes it.
        /// </summary>
        private int ownerActorNr = Game.ServerActorNr;

        public string spectateRecordingId; // null if not recording
        /// <summary>
        /// Last path segment of the recording id, for example "recordings/match1" gives "match1".
        /// The ToString call makes a read throw while spectateRecordingId is null.
        /// </summary>
        public string spectateRecordingFileName
        {
            get
            {
                return spectateRecordingId.ToString().Split('/').Last();
            }
        }
        public static string mapsDirName = "Maps";

        /// Matchmaker
        public bool isMatchmakerMatch; // matchmaker assigns this

        public Game(ILogger logger, IPlatform platform, IStringSanitizer stringSanitizer, bool isClient = false)
        {
            logger.Debug("Game spinning up");
            this.logger = logger;
            
            // Only the first Game constructed sets the static logger and platform; later instances
            // keep the first ones.
            if (Game.staticLogger == null)
            {
                Game.staticLogger = logger;
            }

            this.platform = platform;
            if (Game.staticPlatform == null)
            {
                Game.staticPlatform = platform;
            }

            this.stringSanitizer = stringSanitizer;

            // Loaded first, because this call also fills the static gameConfiguration that later
            // steps of the constructor read, such as switchDemo below.
            GameConfiguration parameters = LoadGameConfiguration(platform);

            simulationMemory = new Simulation.Memory(4);
            
            // Must happen before any entity setup, since the Add* methods read
            // Game.animationStates. The imported config then adjusts the states just loaded.
            Game.animationStates = States.DeserializeFromResource(platform, "AnimationStates.json");
            ConfigImporter.Import(Game.animationStates, platform, "AnimationConfig.json");

            this.isClient = isClient;
            this.platform.AssignGame(this);
            // CreateGameState adds the server actor, so GetServerActor works from this point on.
            gameState = CreateGameState();
            gameState.GenerateID();

            debugGameRecorder = new DEBUGGameRecorder();
            spectateRecorder = new SpectateRecorder();

            // Applied only after gameState exists, because SnailBrain.UpdateParameters is given
            // this game.
            UpdateGameConfiguration(parameters);

            // Masking with 0xffff keeps only the low 16 bits of the tick count, so the seed ranges
            // from 0 to 65535.
            randomSeed = (int)DateTime.Now.Ticks & 0xffff;
            random = new Random(randomSeed);

            AttackSystem.Initialize(this);

            spectateRecordingId = null;

            aiManager = new AIManager();

            // Reset creates the World through ResetLevel, which AddEntity needs. It also resets
            // the AI manager created just above, so both lines must stay in this order.
            Reset();
            statTracker = new Tracker();
            // Servers leave construction already in a mode. The switchDemo configuration starts a
            // map-pool match in NextLevel mode; otherwise the game becomes a Custom match and
            // SetMatchType picks the lobby or the waiting mode.
            if (!isClient)
            {
                if (gameConfiguration.gameParams.switchDemo)
                {
                    StartMatch(immediate: false, initMapPool: true);
                }
                else
                {
                    SetMatchType(MatchType.Custom);
                }
            }
        }

        /// <summary>
        /// Chooses which actor may end the match and whose disconnect shuts the game down.
        /// </summary>
        public void SetOwnerActorNr(int actorNr)
        {
            ownerActorNr = actorNr;
        }

        /// <summary>
        /// True only for matchmaker matches that SetupGameForRecording gave an id.
        /// UploadRandomSpectateRecording clears the id, which makes this false again.
        /// </summary>
        public bool IsRecordingRandomSpectateMatch()
        {
            return IsMatchmakerMatch() && spectateRecordingId != null;
        }

        /// <summary>
        /// Every fresh state starts with the server actor already added, so GetServerActor never
        /// has to create it.
        /// </summary>
        internal static GameState CreateGameState()
        {
            GameState gameState = new GameState();
            gameState.AddActor(ServerActorNr);
            return gameState;
        }

        /// <summary>
        /// Reads "&lt;prefix&gt;-static.json" and turns its entries into static entities, returning
        /// false only when the platform gives no stream. Warps are skipped here because LoadLevel
        /// builds them afterwards with world.CreateWarps. Runner spawn points and berry deposit
        /// base positions are stored on the team and get no entity. Every other handled type gets a
        /// static entity whose position, size, radius, collider offset, tag, friction and team come
        /// from the JSON. Snail gates made here keep the map's snail ID until AddSnail replaces it.
        /// </summary>
        bool LoadStaticEntities(string levelPrefix = "NightMap")
        {
            bool ok = false;
            using (System.IO.Stream stream = platform.LoadMapResource(levelPrefix + "-static.json"))
            {
                if (stream != null)
                {
                    MapJSONSerializer.Entity[] entities = MapJSONSerializer.Deserialize(stream);
                    int entityLength = entities.Length;
                    int serializedLength = 0;
                    foreach (MapJSONSerializer.Entity entity in entities)
                    {
                        // Counted before the continue statements, so skipped types still count
                        // toward the assertion after the loop.
                        serializedLength++;
                        Entity newEntity = null;
                        switch(entity.type)
                        {
                            case MapJSONSerializer.EntityType.Warp:
                            continue;
                            case MapJSONSerializer.EntityType.Collider:
                            newEntity = AddWallEntity();
                            break;

                            case MapJSONSerializer.EntityType.QueenWall:
                            newEntity = AddWallEntity();
                            newEntity.interactionLayer = Entity.InteractionLayer.QueenWall;
                            break;

                            // A dash adjust zone is built as a wall, then retyped and given no
                            // interaction layer, so it keeps the wall's box collider without
                            // acting as a wall.
                            case MapJSONSerializer.EntityType.QueenDashAdjustZone:
                            newEntity = AddWallEntity();
                            newEntity.entityType = Entity.EntityType.QueenDashAdjustZone;
                            newEntity.interactionLayer = Entity.InteractionLayer.None;
                            break;

                            case MapJSONSerializer.EntityType.SnailGate:
                            newEntity = AddSnailGate(entity);
                            break;

                            case MapJSONSerializer.EntityType.SnailRope:
                            newEntity = AddWallEntity();
                            newEntity.entityType = Entity.EntityType.SnailRope;
                            newEntity.interactionLayer = Entity.InteractionLayer.SnailRope;
                            break;                            

                            case MapJSONSerializer.EntityType.BaseAlert:
                            newEntity = AddBaseAlert(entity);
                            break;

                            case MapJSONSerializer.EntityType.Moon:
                            newEntity = AddMoon(entity);
                            break;

                            case MapJSONSerializer.EntityType.SpawnLocationRunner:
                            AddSpawnLocationEntity(entity);
                            continue;

                            case MapJSONSerializer.EntityType.BerryDepositBase:
                            AddBerryDepositBasePos(entity);
                            continue;
                        }
                        // Shared setup for every type that created an entity; the cases that
                        // continue never reach it.
                        newEntity.pos = new Math.Vector2(entity.positionX, entity.positionY);
                        Simulation.SetEntityDim(this, newEntity, new Math.Vector2(entity.dimX, entity.dimY));
                        Simulation.SetEntityRadius(this, newEntity, entity.radius);
                        Simulation.SetEntityColliderOffset(this, newEntity, new Math.Vector2(entity.colliderOffsetX, entity.colliderOffsetY));
                        newEntity.tag = entity.tag;
                        newEntity.hasFriction = entity.hasFriction;
                        newEntity.teamColor = entity.team;
                    }
                    platform.Assert(serializedLength == entityLength, "entities loaded != entity length");
                    ok = true;
                }
                else
                {
                    logger.Warning("Could not load static entities for " + levelPrefix);
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads "&lt;prefix&gt;-dynamic.json" and creates the entities that move or change during
        /// play, returning false when the stream is missing. Unlike static loading, each entity
        /// also takes its rotation, and snails get their head placed at the configured offset.
        /// LoadLevel runs this only on the server and only after static loading succeeded, which
        /// AddSnail relies on to find the snail gates it must relink.
        /// </summary>
        bool LoadDynamicEntities(string levelPrefix)
        {
            bool ok = false;
            using (System.IO.Stream stream = platform.LoadMapResource(levelPrefix + "-dynamic.json"))
            {
                if (stream != null)
                {
                    MapJSONSerializer.Entity[] entities = MapJSONSerializer.Deserialize(stream);
                    foreach (MapJSONSerializer.Entity entity in entities)
                    {
                        Entity newEntity = null;
                        switch (entity.type)
                        {
                            case MapJSONSerializer.EntityType.Collider:
                            newEntity = AddDynamicWallEntity();
                            break;

                            case MapJSONSerializer.EntityType.StartGate:
                            newEntity = AddStartGateEntity();
                            break;

                            case MapJSONSerializer.EntityType.BerryStack:
                            newEntity = AddBerryStackEntity(entity.rotationInRadians);
                            break;

                            case MapJSONSerializer.EntityType.TransformGate:
                            newEntity = AddTransformGateEntity(entity);
                            break;

                            case MapJSONSerializer.EntityType.Snail:
                            newEntity = AddSnail(entity);
                            break;

                            case MapJSONSerializer.EntityType.BerryDeposit:
                            newEntity = AddBerryDepositEntity(entity.team);
                            break;

                            // A queen spawn is both an entity, for its animation, and a
                            // SpawnLocation on the team. Storing the entity id on the location
                            // lets WarpPlayerToSpawn copy a queen's spawn timing onto that entity.
                            case MapJSONSerializer.EntityType.SpawnLocationQueen:
                            newEntity = AddQueenSpawnEntity(entity);
                            // assign entity ref id
                            SpawnLocation spawn = AddSpawnLocationEntity(entity);
                            spawn.entityId = newEntity.id;
                            break;

                            case MapJSONSerializer.EntityType.SpawnLocationRunner:
                            // A runner spawn entry in the dynamic file creates no entity. It is
                            // stored on the team, so continue skips the shared setup below.
                            AddSpawnLocationEntity(entity);
                            continue;
                        }

                        newEntity.pos = new Math.Vector2(entity.positionX, entity.positionY);
                        newEntity.rotationInRadians = entity.rotationInRadians;
                        newEntity.teamColor = entity.team;
                        newEntity.tag = entity.tag;
                        Simulation.SetEntityDim(this, newEntity, new Math.Vector2(entity.dimX, entity.dimY));
                        Simulation.SetEntityRadius(this, newEntity, entity.radius);
                        Simulation.SetEntityColliderOffset(this, newEntity, new Math.Vector2(entity.colliderOffsetX, entity.colliderOffsetY));
                        // Done after the snail's own dimensions are set. The head child created in
                        // AddSnail is moved to headOffset relative to the snail body.
                        if (newEntity.isSnail)
                        {
                            Entity head = gameState.GetEntityReferenceOfType(newEntity, Entity.EntityType.SnailHead);
                            Simulation.ChangeLocalPosition(this, newEntity, head, gameConfiguration.snail.headOffset);
                        }
                    }
                    ok = true;
                }
                else
                {
                    logger.Warning("Could not load dynamic entities for " + levelPrefix);
                }
            }
            return ok;
        }

        /// <summary>
        /// Replaces the game state, clears the level and reloads GameConfiguration.json from the
        /// platform, which discards any configuration pushed at runtime. Unlike Reset, it does not
        /// touch the AI manager or run ResetTeams.
        /// </summary>
        public void ResetForRecording()
        {
            gameState = CreateGameState();
            ResetLevel();
            GameConfiguration parameters = LoadGameConfiguration(platform);
            UpdateGameConfiguration(parameters);
        }

        /// <summary>
        /// Clears any reset delay, resets team state on the server, empties the entity pool and
        /// rebuilds the World, then resets the AI manager. LoadLevel calls it before every level,
        /// so nothing from the previous level survives.
        /// </summary>
        internal void Reset()
        {
            ResetDelayEnd();
            ResetTeams();
            ResetLevel();

            aiManager.Reset();
        }

        /// <summary>
        /// Runs only on the server; each team resets its own per-level state.
        /// </summary>
        internal void ResetTeams()
        {
            if (!isClient)
            {
                foreach(Team team in gameState.teams)
                {
                    team.ResetForNewLevel();
                }
            }
        }

        /// <summary>
        /// The server clears the whole pool and each team's berry deposit list, while a client
        /// clears only the static range it loads itself. Both sides get a new World, so anything
        /// registered in the old one is dropped.
        /// </summary>
        internal void ResetLevel()
        {
            if (!isClient)
            {
                ResetEntities(staticOnly: false);

                for (int i = 0; i < gameState.teams.Length; i++)
                {
                    gameState.teams[i].ResetBerryDeposits();
                }
            }
            else
            {
                ResetEntities(staticOnly: true);
            }
            
            world = new World();
        }

        /// <summary>
        /// Marks entity slots unused and resets their index and collider-dirty flag, then zeroes
        /// the counters. A full reset walks all 500 slots; a static-only reset walks only the first
        /// staticEntityCount slots. The loops in this class treat that front range as the static
        /// entities. staticEntityCount is zeroed in both cases, the dynamic and gate counts only on
        /// a full reset.
        /// </summary>
        void ResetEntities(bool staticOnly)
        {
            uint max;
            if (staticOnly)
            {
                max = (uint)gameState.staticEntityCount;
            }
            else
            {
                // Size of the entity pool as walked here and in ThinkEntities.
                max = 500;
            }

            for (uint i = 0; i < max; i++)
            {
                Entity entity = gameState.entities[i];
                entity.entityIndex = i;
                entity._colliderDirty = false;
                entity.inUse = false;
            }

            gameState.staticEntityCount = 0;

            if (!staticOnly)
            {
                gameState.dynamicEntityCount = 0;
                gameState.gateCount = 0;
            }
        }

        /// <summary>
        /// Looks the level up by id. A null result leaves the overload below doing nothing beyond
        /// counting the server's levelBreak.
        /// </summary>
        public void LoadLevel(int levelId)
        {
            Level level = Level.GetLevelById(levelId);
            LoadLevel(level);
        }

        public void LoadLevel(Level level)
        {
            bool levelLoaded = false;
            if (!isClient)
            {
                // Counted on every server call, even when level is null or fails to load.
                gameState.levelBreak++;
            }
            if (level != null)
            {
                Reset();

                gameState.levelId = level.id;
                // Levels that are not playable load no entities and skip BuildWorld, leaving the
                // empty World created by Reset.
                if (level.playable)
                {
                    levelLoaded = LoadStaticEntities(level.assetName);
                    // Warps are created after the static geometry and before dynamic entities; on
                    // a client this is the last load step.
                    world.CreateWarps(this);

                    if (isServer)
                    {
                        if (levelLoaded)
                        {
                            // Dynamic entities load after static ones so AddSnail can rewrite the
                            // snail gate references. AI initialization comes next so it sees the
                            // complete level.
                            levelLoaded = LoadDynamicEntities(level.assetName);
                            aiManager.Initialize(this);
                        }
                    }
                }
                
                // On a client, levelLoaded reflects static loading only.
                if (levelLoaded)
                {
                    world.BuildWorld(this);
                }
            }
        }

        /// <summary>
        /// Takes a slot from the game state's pool and marks it dirty in the World, so it cannot
        /// run before Reset has created a World. Callers set type, layer and collider afterwards;
        /// the None layer here is only the default they override.
        /// </summary>
        public Entity AddEntity(int actorNr = 0, int inputID = -1)
        {
            Entity entity = gameState.AddEntity(actorNr, inputID);
            entity.interactionLayer = Entity.InteractionLayer.None;
            world.MarkEntityDirty(entity);
            return entity;
        }

        /// <summary>
        /// Has an effect only for matchmaker matches. Tick calls either this or
        /// CancelBackfillPlayerConnections every frame, as ShouldBackfillPlayerConnections decides.
        /// </summary>
        internal void BackfillPlayerConnections()
        {
            if (IsMatchmakerMatch())
            {
                platform.AcceptPlayerConnections();
            }
        }

        internal void CancelBackfillPlayerConnections()
        {
            if (IsMatchmakerMatch())
            {
                platform.DisallowPlayerConnections();
            }
        }

        /// <summary>
        /// A collidable circular berry with radius 0.22 and mass 0.001, the same small mass used
        /// for gates, deposits and stacks.
        /// </summary>
        internal Entity AddBerryEntity()
        {
            Entity entity = AddEntity();
            entity.entityType = Entity.EntityType.Berry;

            // movement
            entity.collides = true; // collides
            entity.colliderVolume.type = Entity.ColliderVolumeType.Circle;
            entity.interactionLayer = Entity.InteractionLayer.Berry;
            Simulation.SetEntityRadius(this, entity, 0.22f);
            entity.mass = 0.001f;
            
            return entity;
        }

        /// <summary>
        /// Spawns a dust effect at the entity's position at most once per dustThrottle seconds for
        /// that entity, and only in Match mode; otherwise it returns null. The dust removes itself
        /// after its animation duration plus 0.1 seconds. Example: at serverTime 10.0 with a
        /// throttle of 0.2, the next dust for this entity is allowed from 10.2.
        /// </summary>
        internal Entity AddDustEntity(Entity entity, int animationState)
        {
            Entity dustClone = null;
            if (gameState.serverTime >= entity.serverTimeTillNextDust)
            {
                if (gameState.gameMode == GameState.GameMode.Match) // there's no reason to remove dust for demo
                {
                    dustClone = AddEntity();
                    dustClone.entityType = Entity.EntityType.Dust;

                    // movement
                    dustClone.collides = false; // collides
                    Simulation.ChangeEntityPosition(this, dustClone, entity.pos);

                    dustClone.animationData[0].animationCurrentTime = 0.0f;
                    dustClone.animationData[0].animatorType = AnimatorType.Dust;
                    dustClone.animationData[0].animationState = animationState;

                    dustClone.facingRight = entity.facingRight;

                    entity.serverTimeTillNextDust = gameState.serverTime + gameConfiguration.animationParams.runner.dustThrottle;

                    RemoveEntityAfterSeconds(dustClone, Animation.DustAnimator.configMap[animationState].duration + serverVersion);
                }
            }
            return dustClone;
        }

        /// <summary>
        /// Non-colliding death effect that EntityThink removes two seconds after creation.
        /// </summary>
        internal Entity AddDeathAnimationEntity(Entity.EntityType type, Math.Vector2 pos, Team.Color teamColor)
        {
            Entity entity = AddEntity();
            entity.entityType = type;

            // movement
            entity.collides = false; // collides
            Simulation.ChangeEntityPosition(this, entity, pos);
            entity.teamColor = teamColor;
            entity.serverTimeToRemove = gameState.serverTime + 2.0f;
            return entity;
        }

        /// <summary>
        /// Creates the gate entity and its TransformGate model at gates[gateCount]; gateCount rises
        /// only at the end, after the model and animators are set. Animation slot 1 shows the first
        /// upgrade. Slot 2 shows the second upgrade, or TransformGateNoUpgrade when both upgrades
        /// share a type.
        /// </summary>
        internal Entity AddTransformGateEntity(MapJSONSerializer.Entity entity)
        {
            Entity gateEntity = AddEntity();
            gateEntity.entityType = Entity.EntityType.TransformGate;

            // movement
            gateEntity.collides = true; // collides
            gateEntity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            gateEntity.interactionLayer = Entity.InteractionLayer.NeutralTransformGate;
            gateEntity.mass = 0.001f;
            gateEntity.animationData[0].Initialize(AnimatorType.TransformGate, Game.animationStates.idle);

            // configure model
            TransformGate model = new TransformGate(gateEntity.id, entity.upgrades);
            gameState.gates[gameState.gateCount] = model;

            gateEntity.animationData[1].Initialize(TransformGateAnimator.AnimatorTypeForUpgrade(model.upgrades[0]), Game.animationStates.idle);
            AnimatorType secondUpgradeAnimatorType = AnimatorType.TransformGateNoUpgrade;
            if (model.upgrades[0].type != model.upgrades[1].type)
            {
                secondUpgradeAnimatorType = TransformGateAnimator.AnimatorTypeForUpgrade(model.upgrades[1]);
            }
            else
            {
                secondUpgradeAnimatorType = AnimatorType.TransformGateNoUpgrade;
            }
            gateEntity.animationData[2].Initialize(secondUpgradeAnimatorType, Game.animationStates.idle);

            gameState.gateCount++;

            return gateEntity;
        }

        /// <summary>
        /// Creates the snail body and its head child, then points snail gates at the new snail.
        /// Static snail gates store the map's entityID for their snail, and the loop over the
        /// static slots swaps it for the runtime id. Example: a gate holding map ID 7 for a snail
        /// that received runtime id 312 ends up holding 312. The gates must therefore be loaded
        /// before the snail.
        /// </summary>
        internal Entity AddSnail(MapJSONSerializer.Entity entity)
        {
            Entity snail = AddEntity();
            snail.entityType = Entity.EntityType.Snail;

            // movement
            snail.collides = true; // collides
            snail.colliderVolume.type = Entity.ColliderVolumeType.Box;
            snail.mass = 100;
            snail.interactionLayer = Entity.InteractionLayer.Snail;
            snail.isGrounded = true;

            Animation.Data animationData = snail.animationData[0];
            animationData.animationState = Game.animationStates.idle;
            animationData.animatorType = AnimatorType.Snail;

            // Create head
            Entity head = AddEntity();
            head.entityType = Entity.EntityType.SnailHead;

            head.collides = true;
            head.colliderVolume.type = Entity.ColliderVolumeType.Box;
            head.isTraceableChild = true;

            Simulation.SetEntityDim(this, head, gameConfiguration.snail.headDim);

            AddChildToEntity(snail, head);

            for (int i = 0; i < gameState.staticEntityCount; i++)
            {
                Entity e = gameState.entities[i];
                if (e.isSnailGate && e.entityReferenceIds[0] == entity.entityID)
                {
                    e.entityReferenceIds[0] = snail.id;
                }
            }

            return snail;
        }

        /// <summary>
        /// Static entity whose first reference holds the map's snail id until AddSnail replaces it.
        /// </summary>
        internal Entity AddSnailGate(MapJSONSerializer.Entity entity)
        {
            Entity snailGate = gameState.AddStaticEntity(0, -1);
            snailGate.entityType = Entity.EntityType.SnailGate;
            snailGate.collides = true;
            snailGate.colliderVolume.type = Entity.ColliderVolumeType.Box;
            snailGate.interactionLayer = Entity.InteractionLayer.SnailGate;
            snailGate.mass = 0.001f;
            snailGate.AddEntityReferenceId((uint)entity.entityReference);
            return snailGate;
        }

        internal Entity AddMoon(MapJSONSerializer.Entity entity)
        {
            Entity moonArt = gameState.AddStaticEntity(0, -1);
            moonArt.entityType = Entity.EntityType.Moon;
            moonArt.collides = false;
            moonArt.colliderVolume.type = Entity.ColliderVolumeType.Circle;
            return moonArt;
        }

        internal Entity AddBaseAlert(MapJSONSerializer.Entity entity)
        {
            Entity baseAlert = gameState.AddStaticEntity(0, -1);
            baseAlert.entityType = Entity.EntityType.BaseAlert;
            baseAlert.collides = false;
            baseAlert.interactionLayer = Entity.InteractionLayer.None;
            return baseAlert;
        }

        /// <summary>
        /// Attack volumes start inactive (collides false) and are excluded from serialization. A
        /// Red parent gives GoldHurtBox and every other colour BlueHurtBox. The volume takes the
        /// parent's actor number and is linked as the parent's child.
        /// </summary>
        internal Entity AddAttackVolumeEntity(Entity parent)
        {
            platform.Assert(parent != null, "parent == null");

            Entity entity = AddEntity(parent.actorNr);
            entity.entityType = Entity.EntityType.AttackVolume;
            entity.interactionLayer = parent.teamColor == Team.Red ? Entity.InteractionLayer.GoldHurtBox : Entity.InteractionLayer.BlueHurtBox;
            entity.isPlayerControlled = true;
            entity.ignoresParentCollisions = true;
            entity.collides = false; // attack volumes are by default setup as inactive
            entity.canDeflect = false;
            entity.mass = 50.0f;
            entity.noSerialize = true;

            entity.colliderVolume.type = Entity.ColliderVolumeType.Circle;
            Simulation.SetEntityRadius(this, entity, 1.0f);

            AddChildToEntity(parent, entity);

            return entity;
        }

        /// <summary>
        /// Hit boxes take the owner's actor number, are sized to hitBoxDim and placed at
        /// hitBoxColliderOffset relative to the owner, then linked as children. Red owners give
        /// GoldHitBox and all others BlueHitBox. AddPlayerEntity creates four of them with zero
        /// size and offset.
        /// </summary>
        internal Entity AddHitBoxEntity(Entity owner, Math.Vector2 hitBoxDim, Math.Vector2 hitBoxColliderOffset)
        {
            Entity entity = AddEntity(owner.actorNr);
            entity.entityType = Entity.EntityType.HitBox;
            entity.collides = true;
            entity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            entity.isPlayerControlled = true;
            entity.ignoresParentCollisions = true;
            entity.isTraceableChild = true;
            entity.noSerialize = true;
            entity.interactionLayer = owner.teamColor == Team.Red ? Entity.InteractionLayer.GoldHitBox : Entity.InteractionLayer.BlueHitBox;

            Simulation.SetEntityDim(this, entity, hitBoxDim);
            Simulation.ChangeLocalPosition(this, owner, entity, hitBoxColliderOffset);

            AddChildToEntity(owner, entity);
            return entity;
        }

        /// <summary>
        /// Short-lived visual event at pos with the given rotation, removed by EntityThink 0.25
        /// seconds later.
        /// </summary>
        internal Entity AddGlanceEvent(Math.Vector2 pos, float rotationInRadians, Entity.GlanceType type)
        {
            Entity sparkEntity = AddEntity();
            sparkEntity.entityType = Entity.EntityType.GlanceEvent;
            sparkEntity.glanceType = type;
            RemoveEntityAfterSeconds(sparkEntity, 0.25f);
            sparkEntity.rotationInRadians = rotationInRadians;
            Simulation.ChangeEntityPosition(this, sparkEntity, pos);
            return sparkEntity;
        }

        internal Entity AddHeadBounceEvent()
        {
            Entity sparkEntity = AddEntity();
            sparkEntity.entityType = Entity.EntityType.HeadBounceEvent;
            RemoveEntityAfterSeconds(sparkEntity, 0.25f);
            return sparkEntity;
        }

        /// <summary>
        /// Links both ways. A freshly created child has the parent as its first reference, which is
        /// what GetParent reads. The parent's list gains the child after any earlier children.
        /// </summary>
        internal void AddChildToEntity(Entity parent, Entity child)
        {
            parent.AddEntityReferenceId(child.id);
            child.AddEntityReferenceId(parent.id);
        }

        /// <summary>
        /// Resolves the actor an entity acts for. A player-controlled entity with its own actor
        /// number uses that actor. One carrying the server actor number is credited to its parent's
        /// actor. Any other entity belongs to the server actor. Returns null when the actor or the
        /// parent cannot be found.
        /// </summary>
        public Actor GetEntityActor(Entity entity)
        {
            Actor actor = null;
            if (entity.isPlayerControlled)
            {
                if (entity.actorNr != Game.ServerActorNr)
                {
                    actor = gameState.GetActor(entity.actorNr);
                }
                else
                {
                    Entity parent = GetParent(entity);
                    if (parent != null)
                    {
                        actor = gameState.GetActor(parent.actorNr);
                    }
                }
            }
            else
            {
                actor = GetServerActor();
            }
            return actor;
        }

        public Entity GetHitBox(Entity parent, int index = 0)
        {
            return gameState.GetEntityReferenceOfType(parent, Entity.EntityType.HitBox, index);
        }

        public Entity GetAttackVolumeEntity(Entity parent)
        {
            return gameState.GetEntityReferenceOfType(parent, Entity.EntityType.AttackVolume, 0);
        }

        public Entity GetRelatedWarp(Entity parent)
        {
            return gameState.GetEntityReferenceOfType(parent, Entity.EntityType.Warp, 0);
        }

        /// <summary>
        /// Treats reference 0 as the parent. That holds for children linked by AddChildToEntity and
        /// for laser shots, but for an entity that has children the same call returns its first
        /// child.
        /// </summary>
        public Entity GetParent(Entity entity)
        {
            Entity parent = null;
            if (entity.entityReferenceCount > 0)
            {
                parent = gameState.GetEntityByEntityID(entity.entityReferenceIds[0]);
            }
            return parent;
        }

        /// <summary>
        /// A referenced entity is removed along with entity only if it is an attack volume or hit
        /// box whose own list contains entity. Other links, such as laser shots, are only cut.
        /// </summary>
        bool ShouldRemoveReferencedEntity(Entity entity, Entity entityReference)
        {
            bool shouldRemove = false;
            if (entityReference.isAttackVolume || entityReference.isHitBox)
            {
                for (int i = 0; i < entityReference.entityReferenceCount; i++)
                {
                    if (entityReference.entityReferenceIds[i] == entity.id)
                    {
                        shouldRemove = true;
                        break;
                    }
                }
            }
            return shouldRemove;
        }

        public Entity GetAttackVolume(Entity entity, int index = 0)
        {
            return gameState.GetEntityReferenceOfType(entity, Entity.EntityType.AttackVolume, index);
        }

        /// <summary>
        /// Base setup shared by runner, queen and warrior: a collidable box that can deflect and
        /// die. It gets four attack volumes and four hit boxes as children, reached by index
        /// through GetAttackVolume and GetHitBox. Stats tracking starts only in Match or Tutorial
        /// mode.
        /// </summary>
        internal Entity AddPlayerEntity(int actorNr, int inputID, Team.Color team)
        {
            Entity entity = AddEntity(actorNr, inputID);
            entity.collides = true;
            entity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            entity.canDeflect = true;
            entity.canDie = true;
            entity.teamColor = team;

            AddAttackVolumeEntity(entity);
            AddAttackVolumeEntity(entity);
            AddAttackVolumeEntity(entity);
            AddAttackVolumeEntity(entity);

            AddHitBoxEntity(entity, Math.Vector2.zero, Math.Vector2.zero);
            AddHitBoxEntity(entity, Math.Vector2.zero, Math.Vector2.zero);
            AddHitBoxEntity(entity, Math.Vector2.zero, Math.Vector2.zero);
            AddHitBoxEntity(entity, Math.Vector2.zero, Math.Vector2.zero);
            
            if (gameState.gameMode == GameState.GameMode.Match || gameState.gameMode == GameState.GameMode.Tutorial)
            {
                statTracker.AddPlayer(this, actorNr, inputID, team);
            }
            return entity;
        }

        /// <summary>
        /// Runner setup on top of AddPlayerEntity: interaction layer, collider size and offset from
        /// RunnerBrain, mass 100, the runner attack type and its animator.
        /// </summary>
        internal Entity AddRunnerEntity(int actorNr, int inputID, Team.Color teamColor)
        {
            Entity entity = AddPlayerEntity(actorNr, inputID, teamColor);
            entity.entityType = Entity.EntityType.Runner;
            entity.AssignPlayerInteractionLayer();
            Simulation.SetEntityDim(this, entity, RunnerBrain.dim);
            Simulation.SetEntityColliderOffset(this, entity, RunnerBrain.colliderOffset);
            entity.mass = 100f;
            AttackSystem.ChangeAttackType(this, entity, RunnerBrain.attackType);
            RunnerAnimator.UpdateAnimatorType(this, entity, entity.animationData[0]);
            return entity;
        }

        internal Entity AddQueenEntity(int actorNr, int inputID, Team.Color teamColor)
        {
            Entity entity = AddPlayerEntity(actorNr, inputID, teamColor);
            entity.entityType = Entity.EntityType.Queen;
            entity.AssignPlayerInteractionLayer();
            Simulation.SetEntityDim(this, entity, QueenBrain.dim);
            Simulation.SetEntityColliderOffset(this, entity, QueenBrain.colliderOffset);
            entity.mass = 100f;
            AttackSystem.ChangeAttackType(this, entity, QueenBrain.attackType);
            QueenAnimator.UpdateAnimatorType(this, entity, entity.animationData[0]);
            return entity;
        }

        /// <summary>
        /// Warriors get the attack type that matches their upgrade. Unlike runner and queen, no
        /// animator update happens here.
        /// </summary>
        internal Entity AddWarriorEntity(int actorNr, int inputID, Team.Color teamColor, Upgrade.Type upgradeType)
        {
            Entity entity = AddPlayerEntity(actorNr, inputID, teamColor);
            entity.entityType = Entity.EntityType.Warrior;
            entity.AssignPlayerInteractionLayer();
            Simulation.SetEntityDim(this, entity, WarriorBrain.dim);
            Simulation.SetEntityColliderOffset(this, entity, WarriorBrain.colliderOffset);
            entity.mass = 100f;
            AttackSystem.ChangeAttackType(this, entity, Attack.AttackTypeForUpgrade(upgradeType));
            return entity;
        }

        /// <summary>
        /// Shared wall setup. Static and dynamic walls differ only in whether the slot comes from
        /// AddStaticEntity or AddEntity.
        /// </summary>
        void SetupWallEntity(Entity entity)
        {
            entity.entityType = Entity.EntityType.Wall;
            entity.interactionLayer = Entity.InteractionLayer.Wall;
            entity.collides = true;
            entity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            entity.canDeflect = true;
        }

        internal Entity AddWallEntity()
        {
            Entity entity = gameState.AddStaticEntity(0, -1);
            SetupWallEntity(entity);
            return entity;
        }

        internal Entity AddDynamicWallEntity()
        {
            Entity entity = AddEntity();
            SetupWallEntity(entity);
            return entity;
        }

        internal Entity AddStartGateEntity()
        {
            Entity wallEntity = AddDynamicWallEntity();
            wallEntity.entityType = Entity.EntityType.StartGate;
            return wallEntity;
        }

        /// <summary>
        /// Marker at a queen spawn point that starts unoccupied and non-colliding.
        /// WarpPlayerToSpawn later copies a queen's spawn timing onto it.
        /// </summary>
        internal Entity AddQueenSpawnEntity(MapJSONSerializer.Entity mapEntity)
        {
            Entity entity = AddEntity();
            entity.entityType = Entity.EntityType.QueenSpawn;
            entity.collides = false;
            entity.canDeflect = false;
            entity.isOccupied = false;
            entity.animationData[0].animatorType = AnimatorType.QueenSpawn;
            return entity;
        }

        /// <summary>
        /// Registers the deposit id with its team, so the team's berry deposit list knows it. Red
        /// gives GoldBerryDeposit and others BlueBerryDeposit.
        /// </summary>
        internal Entity AddBerryDepositEntity(Team.Color teamColor)
        {
            Entity depositEntity = AddEntity();
            depositEntity.entityType = Entity.EntityType.BerryDeposit;
            depositEntity.collides = true;
            depositEntity.colliderVolume.type = Entity.ColliderVolumeType.Circle;
            depositEntity.canDeflect = false;
            depositEntity.mass = 0.001f;
            depositEntity.teamColor = teamColor;
            depositEntity.interactionLayer = teamColor == Team.Red ? Entity.InteractionLayer.GoldBerryDeposit : Entity.InteractionLayer.BlueBerryDeposit;
            gameState.teams[teamColor.Index()].AddBerryDepositID(depositEntity.id);
            return depositEntity;
        }

        /// <summary>
        /// Creates a stack holding six berries. A rotation of exactly zero picks the upright
        /// animator; any other value picks the upside-down one.
        /// </summary>
        internal Entity AddBerryStackEntity(float rotationInRadians)
        {
            Entity berryStackEntity = AddEntity();
            berryStackEntity.entityType = Entity.EntityType.BerryStack;
            berryStackEntity.interactionLayer = Entity.InteractionLayer.BerryStack;
            berryStackEntity.collides = true;
            berryStackEntity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            berryStackEntity.canDeflect = false;
            berryStackEntity.berryCount = 6;
            if (rotationInRadians == 0)
            {
                berryStackEntity.animationData[0].animatorType = AnimatorType.BerryStack;
            }
            else
            {
                berryStackEntity.animationData[0].animatorType = AnimatorType.UpsideDownBerryStack;
            }
            berryStackEntity.mass = 0.001f;

            // berry stack state
            float respawnTime = Entity.RespawnTime(Entity.EntityType.BerryStack);
            // When the countdown is longer than one respawn, the stack starts spawning early
            // enough to finish berrySpawnDelay after the game starts. Example:
            // serverTimeToStartGame 13, respawnTime 5 and delay 0.5 give startSpawnTime 8.5 and
            // respawnTime 13.5.
            if (gameState.serverTimeToStartGame > respawnTime)
            {
                berryStackEntity.startSpawnTime = gameState.serverTimeToStartGame - respawnTime + gameConfiguration.animationParams.berrySpawnDelay;
                berryStackEntity.respawnTime = gameState.serverTimeToStartGame + gameConfiguration.animationParams.berrySpawnDelay;
            }
            else
            {
                // berry stack spawns instantly
                berryStackEntity.startSpawnTime = 0;
                berryStackEntity.respawnTime = 0;
            }
            return berryStackEntity;
        }

        /// <summary>
        /// Map entry that only records the team's base position; it creates no entity.
        /// </summary>
        void AddBerryDepositBasePos(MapJSONSerializer.Entity entity)
        {
            gameState.teams[entity.team.Index()].basePos = new Math.Vector2(entity.positionX, entity.positionY);
        }

        /// <summary>
        /// Builds a SpawnLocation from map data and files it under the team's queen or runner list
        /// by map type; every type other than SpawnLocationQueen goes to the runner list. AI spawn
        /// points must name an objective, which an assertion checks.
        /// </summary>
        internal SpawnLocation AddSpawnLocationEntity(MapJSONSerializer.Entity mapEntity)
        {
            Team team = gameState.teams[mapEntity.team.Index()];

            SpawnLocation spawnLoc = new SpawnLocation();
            spawnLoc.pos = new Math.Vector2(mapEntity.positionX, mapEntity.positionY);
            spawnLoc.order = mapEntity.order;
            spawnLoc.ai = mapEntity.ai;
            spawnLoc.aiObjective = mapEntity.aiObjective;
            if (spawnLoc.ai)
            {
                platform.Assert(spawnLoc.aiObjective != Tutorial.AIObjective.Type.None, "AI spawn locations require an objective");
            }
            spawnLoc.teamColor = mapEntity.team;

            if (mapEntity.type == MapJSONSerializer.EntityType.SpawnLocationQueen)
            {
                team.queenSpawnLocations.Add(spawnLoc);
            }
            else
            {
                team.runnerSpawnLocations.Add(spawnLoc);
            }

            return spawnLoc;
        }

        /// <summary>
        /// A static wall retyped as a warp. It collides but has no interaction layer and cannot
        /// deflect.
        /// </summary>
        internal Entity AddWarpEntity()
        {
            Entity wallEntity = AddWallEntity();
            wallEntity.entityType = Entity.EntityType.Warp;
            wallEntity.interactionLayer = Entity.InteractionLayer.None;
            wallEntity.collides = true;
            wallEntity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            wallEntity.canDeflect = false;
            wallEntity.mass = 0.001f;
            return wallEntity;
        }

        /// <summary>
        /// Creates the shot, a muzzle flash and a LaserShotViz child of the shot. Shot and shooter
        /// reference each other, with the shooter first on the shot. The flash disappears at
        /// serverTime plus its initial animation duration plus 0.1 seconds.
        /// </summary>
        internal Entity AddLaserShotEntity(Entity shooter)
        {
            Entity entity = AddEntity();
            entity.entityType = Entity.EntityType.LaserShot;
            // The shot's layer follows the shooter's team: Red gives GoldLaserShot and all others
            // BlueLaserShot.
            entity.interactionLayer = shooter.teamColor == Team.Red ? Entity.InteractionLayer.GoldLaserShot : Entity.InteractionLayer.BlueLaserShot;
            entity.collides = true;
            entity.canDie = true;
            entity.colliderVolume.type = Entity.ColliderVolumeType.Box;
            entity.canDeflect = false;
            entity.mass = 0;
            entity.teamColor = shooter.teamColor;
            entity.facingRight = shooter.facingRight;

            entity.AddEntityReferenceId(shooter.id);
            shooter.AddEntityReferenceId(entity.id);

            Entity muzzleFlash = AddEntity();
            muzzleFlash.entityType = Entity.EntityType.LaserMuzzleFlash;
            RemoveEntityAfterSeconds(muzzleFlash, LaserMuzzleFlashAnimator.configMap[Game.animationStates.initial].duration + serverVersion);
            muzzleFlash.teamColor = shooter.teamColor;
            muzzleFlash.collides = false;
            muzzleFlash.serverTimeToRemove = gameState.serverTime + LaserMuzzleFlashAnimator.configMap[Game.animationStates.initial].duration + serverVersion;

            Entity laserShotViz = AddEntity();
            laserShotViz.entityType = Entity.EntityType.LaserShotViz;
            laserShotViz.collides = false;

            AddChildToEntity(entity, laserShotViz);

            muzzleFlash.facingRight = shooter.facingRight;
            Simulation.ChangeEntityPosition(this, muzzleFlash, shooter.attackOrigin);

            return entity;
        }

        /// <summary>
        /// Does nothing when both the type and the attack type already match. Otherwise it clears
        /// every animator and the dash, glance and berry state, then recomputes the layer and
        /// collider. It shifts the entity vertically so the new collider's bottom sits where the
        /// old one did, and applies the attack type last.
        /// </summary>
        public void ChangeEntityType(Entity entity, Entity.EntityType entityType, Attack.Type attackType = Attack.Type.None)
        {
            if (entity.entityType != entityType || entity.attackType != attackType)
            {
                for (int i = 0; i < entity.animationData.Length; i++)
                {
                    entity.animationData[i].Initialize(AnimatorType.None, -1639184457);
                }

                Math.Rect oldColliderRect = entity.colliderRect;

                entity.entityType = entityType;
                entity.dashTime = 0;
                entity.glanceTime = 0;
                entity.isDashing = false;
                entity.isHoldingBerry = false;
                entity.AssignPlayerInteractionLayer();
                BrainHelpers.UpdatePlayerCollider(this, entity);

                // line up collider to feet
                Math.Rect newColliderRect = entity.colliderRect;
                Math.Vector2 pos = entity.pos;
                // Example: old collider min.y 2.0 and new min.y 1.6 add 0.4 to pos.y, lifting the
                // smaller collider back onto the same floor line.
                pos.y += oldColliderRect.min.y - newColliderRect.min.y;
                Simulation.ChangeEntityPosition(this, entity, pos);

                AttackSystem.ChangeAttackType(this, entity, attackType);
            }
            
        }

        public static Actor GetServerActor(GameState gameState)
        {
            return gameState.GetActor(ServerActorNr);
        }

        public Actor GetServerActor()
        {
            return Game.GetServerActor(gameState);
        }

        /// <summary>
        /// Looks the entity up and delegates to the overload, which ignores a null entity.
        /// </summary>
        internal void RemoveEntity(uint id, bool now = false)
        {
            Entity entity = gameState.GetEntityByEntityID(id);
            RemoveEntity(entity, now);
        }

        /// <summary>
        /// Removes an entity and cuts every reference in both directions. Attack volumes and hit
        /// boxes pointing back at it are removed with it, recursively, so a player takes its eight
        /// child entities along. AI entities are dropped from the AI manager, then the World and
        /// the game state release the id.
        /// </summary>
        internal void RemoveEntity(Entity entity, bool now = false)
        {
            if (entity != null)
            {
                // Match mode handles the removal first, while the entity's references are still
                // intact.
                if (gameState.gameMode == GameState.GameMode.Match)
                {
                    MatchGameMode.RemoveEntity(this, entity.id);
                }
                // Always reads reference 0, because each pass removes that entry; the loop ends
                // when the list is empty.
                while (entity.entityReferenceCount > 0)
                {
                    Entity entityReference = gameState.GetEntityByEntityID(entity.entityReferenceIds[0]);
                    if (ShouldRemoveReferencedEntity(entity, entityReference))
                    {
                        RemoveEntity(entityReference.id);
                    }
                    entity.RemoveEntityReferenceId(entityReference.id);
                    entityReference.RemoveEntityReferenceId(entity.id);
                }

                if (entity.isAIControlled)
                {
                    aiManager.RemoveAIEntity(entity);
                }

                world.RemoveEntity(entity.id);
                gameState.RemoveEntity(entity.id);
            }
        }

        internal void RemoveEntitiesMarkedRemove()
        {
            foreach (uint id in entityIdsToRemove)
            {
                gameState.RemoveEntity(id);
            }
            entityIdsToRemove.Clear();
        }

        /// <summary>
        /// Each sender's inner lists go through ReceiveCommandsForActor one at a time, so
        /// processingSimTick is reset between lists.
        /// </summary>
        public void ProcessCommands(Dictionary<int, List<List<ServerCommand>>> serverCommandsBySender)
        {
            foreach (KeyValuePair<int, List<List<ServerCommand>>> senderKvp in serverCommandsBySender)
            {
                int senderActorNr = senderKvp.Key;
                foreach (List<ServerCommand> serverCommands in senderKvp.Value)
                {
                    ReceiveCommandsForActor(serverCommands, senderActorNr);
                }
            }
        }

        public void ReceiveCommandsForActor(List<ServerCommand> commands, int actorNr)
        {
            if (debugGameRecorder.isRecording)
            {
                debugGameRecorder.RecordInput(this, commands, actorNr);
            }
            // while we're playing back a recording, only allow the recording command to be processed
            else if (debugGameRecorder.isPlaying)
            {
                for (int i = 0; i < commands.Count; i++)
                {
                    if (commands[i].type != ServerCommand.Type.DEBUGRecording)
                    {
                        // Stepping i back after a removal keeps the command that moved into slot i
                        // from being skipped.
                        commands.RemoveAt(i--);
                    }
                }
            }

            ProcessCommands(commands, actorNr);
        }

        /// <summary>
        /// Creates the actor on first contact. processingSimTick goes back to 0 after the list, so
        /// a later list only runs input commands newer than actor.simTick.
        /// </summary>
        public void ProcessCommands(List<ServerCommand> commands, int actorNr)
        {
            if (commands.Count > 0)
            {
                Actor actor = gameState.GetActor(actorNr);

                if (actor == null)
                {
                    actor = gameState.AddActor(actorNr);
                }
                
                for (int i = 0; i < commands.Count; i++)
                {
                    ServerCommand command = commands[i];

                    ProcessServerCommand(command, actor);
                }

                actor.processingSimTick = 0;
            }
        }

        /// <summary>
        /// Handles the mode-independent command types directly. Anything else goes to the current
        /// game mode's handler and is dropped in modes without one, such as Match, Tutorial,
        /// NextLevel and WaitingForConnections.
        /// </summary>
        public void ProcessServerCommand(ServerCommand command, Actor actor)
        {
            switch (command.type)
            {
                case ServerCommand.Type.InputCommand:
                InputCommand inputCommand = (InputCommand)command.command;
                // Only a command newer than the actor's tick becomes the tick to process, and
                // ProcessCurrentFrameInputCommand runs a command only when its tick equals
                // processingSimTick. Example: with simTick 10, commands for ticks 11 and 12 in one
                // list both run. A command for tick 9 in a new list finds processingSimTick 0 and
                // is skipped.
                if (inputCommand.clientSimTick > actor.simTick)
                {
                    actor.processingSimTick = inputCommand.clientSimTick;
                }
                // The timestamp is refreshed even when the command itself is not simulated.
                Player inputPlayer = gameState.GetPlayer(actor.actorNr, inputCommand.inputID);
                if (inputPlayer != null)
                {
                    inputPlayer.lastInputCommandServerTime = gameState.totalTime;
                }
                ProcessCurrentFrameInputCommand(inputCommand, actor);
                return;

                case ServerCommand.Type.EndMatch:
                ProcessEndMatchCommand(actor.actorNr);
                return;

                case ServerCommand.Type.ClientLoaded:
                PlayerReadyUtility.ActorReady(this, actor.actorNr, true);
                return;

                case ServerCommand.Type.StartTutorial:
                ProcessStartTutorialCommand((StartTutorialCommand)command.command);
                return;

                case ServerCommand.Type.NonVerbalCommunication:
                ProcessNonVervalCommunicationCommand((NonVerbalCommunicationCommand)command.command, actor);
                return;

                case ServerCommand.Type.WaitForRecording:
                ProcessWaitForRecordingCommand();
                return;

                case ServerCommand.Type.LeaveMatch:
                logger.Debug("---- RECEIVED LEAVE MATCH COMMAND ----");
                ProcessLeaveMatchCommand(actor.actorNr);
                return;

                case ServerCommand.Type.SpectateCommand:
                ProcessSpectateCommand((SpectateCommand)command.command);
                return;

                case ServerCommand.Type.LocalPlayerJoined:
                LocalPlayerJoinedCommand localPlayerJoinedCommand = (LocalPlayerJoinedCommand)command.command;
                ProcessLocalPlayerJoined(actor.actorNr, localPlayerJoinedCommand);
                return;

                case ServerCommand.Type.PauseGame:
                ProcessPauseGameCommand((PauseGameCommand)command.command);
                return;

                case ServerCommand.Type.DEBUGSelectLevelCommand:
                ProcessDEBUGSelectLevelCommand((DEBUGSelectLevelCommand)command.command);
                return;

                case ServerCommand.Type.DEBUGRecording:
                ProcessDEBUGRecordingCommand((DEBUGRecordingCommand)command.command);
                return;

                case ServerCommand.Type.LocalPlayerLeft:
                LocalPlayerLeftCommand localPlayerLeftCommand = (LocalPlayerLeftCommand)command.command;
                ProcessLocalPlayerLeft(actor.actorNr, localPlayerLeftCommand);
                return;

                default:
                switch(gameState.gameMode)
                {
                    case GameState.GameMode.PostMatch:
                    PostMatchGameMode.ProcessServerCommand(this, command, actor);
                    break;
                    case GameState.GameMode.RoleSelect:
                    RoleSelectGameMode.ProcessServerCommand(this, command, actor);
                    break;
                    case GameState.GameMode.SkinSelection:
                    SkinSelectionGameMode.ProcessServerCommand(this, command, actor);
                    break;
                    case GameState.GameMode.CustomMatchLobby:
                    CustomMatchLobbyGameMode.ProcessServerCommand(this, command, actor);
                    break;
                }
                break;
            }
        }

        /// <summary>
        /// Pausing is limited to local matches in Match or NextLevel mode.
        /// </summary>
        public bool CanLocalPause()
        {
            return IsLocalMatch() && (gameState.gameMode == GameState.GameMode.Match || gameState.gameMode == GameState.GameMode.NextLevel);
        }

        void ProcessPauseGameCommand(PauseGameCommand command)
        {
            if (CanLocalPause())
            {
                // clientPaused stops Tick from advancing time or any game mode and keeps
                // PlayerThink from running.
                gameState.clientPaused = command.pauseGame;
            }
        }

        void ProcessLeaveMatchCommand(int actorNr)
        {
            platform.ActorQuitMatch(actorNr);
        }

        /// <summary>
        /// Applies configuration, animation config and custom lobby state, each carried as a byte
        /// payload; the first two match what the NotifyClients methods queue. Any other type trips
        /// an assertion.
        /// </summary>
        public void ProcessClientCommand(ClientCommand command)
        {
            switch (command.type)
            {
                case ClientCommand.Type.UpdateGameConfiguration:
                    GameConfiguration parameters = GameConfigurationSerializer.DeserializeFromBytes((byte[])command.command);
                    UpdateGameConfiguration(parameters);
                    break;

                case ClientCommand.Type.UpdateAnimationConfig:
                    ConfigImporter.ImportFromByes(Game.animationStates, (byte[])command.command);
                    break;
                
                case ClientCommand.Type.CustomMatchLobbyState:
                    customMatchLobbyState = JsonSerializer.DeserializeFromBytes<CustomMatchLobbyState>((byte[])command.command);
                    break;

                default:
                    platform.Assert(false, "received a command we should not have");
                    break;
            }
        }

        /// <summary>
        /// Advances one frame. It clears pools, lets debug playback decide whether to simulate and
        /// updates backfill. When simulating, it then runs AI, pings, the server tick counter, the
        /// clocks and the current game mode, and removes queued entities. Debug recording happens
        /// whether or not the frame was simulated.
        /// </summary>
        public void Tick(float dT)
        {
            ClearObjectPools();
            bool tickSimulation = true;

            if (debugGameRecorder.isPlaying)
            {
                // A true result from Play skips the simulation step for this frame.
                if (debugGameRecorder.Play(this))
                {
                    tickSimulation = false;
                }
            }

            if (ShouldBackfillPlayerConnections())
            {
                BackfillPlayerConnections();
            }
            else
            {
                CancelBackfillPlayerConnections();
            }

            if (tickSimulation)
            {
                // active AI always need to tick
                if (!debugGameRecorder.isPlaying)
                {
                    aiManager.Update(this, dT);
                }

                statTracker.UpdatePlayerPings(this);
                // The server actor's simTick counts simulated frames. SpawnPlayer stamps it on new
                // entities, and PlayerThink ignores commands whose serverSimTick is not past that
                // stamp.
                GetServerActor().simTick++;

                if (!gameState.clientPaused)
                {
                    // pause should freez things visually but still tick server time
                    if (!gameState.paused)
                    {
                        gameState.serverTime += dT;
                    }
                    // total time is only used for connection timeout time - it should always progress
                    gameState.totalTime += dT;

                    // Modes without a case here, such as SpectateRandomLoading, get no per-frame
                    // update.
                    switch (gameState.gameMode)
                    {
                        case GameState.GameMode.TeamSelectionGallery:
                        TeamSelectionGalleryGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.SkinSelection:
                        SkinSelectionGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.Match:
                        case GameState.GameMode.Tutorial:
                        MatchGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.NextLevel:
                        NextLevelGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.PostMatch:
                        PostMatchGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.RoleSelect:
                        RoleSelectGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.WaitingForConnections:
                        WaitingForConnectionsGameMode.Tick(this, dT);
                        break;

                        case GameState.GameMode.CustomMatchLobby:
                        CustomMatchLobbyGameMode.Tick(this, dT);
                        break;
                    }
                }

                // Queued removals run after the mode tick, even while paused.
                RemoveEntitiesMarkedRemove();
            }

            // racord game state
            if (debugGameRecorder.isRecording)
            {
                debugGameRecorder.Record(this);
            }
        }

        /// <summary>
        /// Sets Match mode with the configured countdown, then lets MatchGameMode start.
        /// </summary>
        public void StartMatchGameMode()
        {
            MatchGameModeSetup();
            MatchGameMode.Start(this);
        }

        /// <summary>
        /// Starts a countdown. For example, serverTime 10 and countDownTime 3 put
        /// serverTimeToStartGame at 13 and startGameCountdown at 3.
        /// </summary>
        void InternalMatchSetup(GameState.GameMode gameMode, int countDownTime)
        {
            gameState.gameMode = gameMode;
            gameState.serverTimeToStartGame = gameState.serverTime + countDownTime;
            gameState.startGameCountdown = countDownTime;
        }

        internal void MatchGameModeSetup()
        {
            InternalMatchSetup(GameState.GameMode.Match, gameConfiguration.gameParams.gameCountdownTime);
        }

        /// <summary>
        /// Same as StartMatchGameMode, but in Tutorial mode with the tutorial countdown.
        /// </summary>
        public void StartTutorialGameMode()
        {
            InternalMatchSetup(GameState.GameMode.Tutorial, gameConfiguration.gameParams.tutorialGameCountdownTime);
            MatchGameMode.Start(this);
        }

        /// <summary>
        /// Copies queued client commands into the caller's list. The queue itself is emptied only
        /// by ClearClientCommands, so the same commands come back until that runs.
        /// </summary>
        public void GetClientCommands(List<ClientCommand> clientCommands)
        {
            clientCommands.Clear();
            clientCommands.AddRange(gameState.clientCommands);
        }

        public void ClearClientCommands()
        {
            gameState.clientCommands.Clear();
        }

        /// <summary>
        /// Buffers the command for the player, stamped with totalTime. The player is looked up when
        /// not given, and nothing happens if none exists.
        /// </summary>
        public void SaveInputCommand(InputCommand command, Actor actor, Player player)
        {
            if (player == null)
            {
                player = gameState.GetPlayer(actor.actorNr, command.inputID);
            }
            if (player != null)
            {
                player.AddInputCommandToInputBuffer(command, gameState.totalTime);
            }
        }

        /// <summary>
        /// Runs a command only when it carries the tick chosen in ProcessServerCommand, with child
        /// simulation enabled.
        /// </summary>
        public void ProcessCurrentFrameInputCommand(InputCommand command, Actor actor)
        {
            if (command.clientSimTick == actor.processingSimTick)
            {
                ClientInputFrame inputFrame = new ClientInputFrame();
                inputFrame.currentInputCommand = command;
                inputFrame.simulateChildren = true;
                ProcessInputCommand(inputFrame, actor);
            }
        }

        /// <summary>
        /// Stores the command in the player's buffer and advances the actor's simTick and
        /// serverSimTick from it; the server actor and zero values are skipped. Current and
        /// previous commands are then read back from the buffer by simTick. The entity thinks only
        /// while neither pause flag is set. Mode input handling for TeamSelectionGallery and Match
        /// runs even when paused.
        /// </summary>
        public void ProcessInputCommand(ClientInputFrame inputFrame, Actor actor)
        {
            #pragma warning disable 0162
            ClearObjectPools();

            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            Player player = gameState.GetPlayer(actor.actorNr, currentInputCommand.inputID);

            if (player != null)
            {
                SaveInputCommand(currentInputCommand, actor, player);

                if (actor.actorNr != Game.ServerActorNr)
                {
                    if (currentInputCommand.clientSimTick > 0)
                    {
                        actor.simTick = currentInputCommand.clientSimTick;
                    }
                    if (currentInputCommand.serverSimTick != 0)
                    {
                        actor.serverSimTick = currentInputCommand.serverSimTick;
                    }
                }

                // Example: once simTick becomes 42, the commands buffered for ticks 42 and 41 are
                // the current and last input.
                inputFrame.currentInputCommand = player.GetInputCommandForSimTick(actor.simTick);
                inputFrame.lastInputCommand = player.GetInputCommandForSimTick(actor.simTick - 1);

                if (!gameState.paused && !gameState.clientPaused)
                {
                    Entity entity = gameState.GetEntityByActorNr(actor.actorNr, currentInputCommand.inputID);
                    if (entity != null)
                    {
                        PlayerThink(inputFrame, entity);
                    }
                }

                if (player != null && (gameState.gameMode == GameState.GameMode.TeamSelectionGallery))
                {
                    TeamSelectionGalleryGameMode.ProcessInputCommand(this, currentInputCommand, actor);
                }

                else if (player != null && (gameState.gameMode == GameState.GameMode.Match))
                {
                    MatchGameMode.ProcessInputCommand(this, actor, currentInputCommand);
                }
            }
            #pragma warning restore 0162
        }

        /// <summary>
        /// Matchmaker matches count as connected once the player count reaches the size of the
        /// reserved list, for example 8 of 8. Every other match always counts as connected.
        /// </summary>
        internal bool AllPlayersConnected()
        {
            bool allPlayersConnected = false;
            if (IsMatchmakerMatch())
            {
                if (reservedPlayers != null && gameState.NumberOfPlayers() >= reservedPlayers.Count)
                {
                    allPlayersConnected = true;
                }
            }
            else
            {
                allPlayersConnected = true;
            }

            return allPlayersConnected;
        }

        internal bool MinimumPlayersConnected()
        {
            int numberOfPlayers = gameState.NumberOfPlayers();
            return numberOfPlayers >= 4;
        }

        internal bool TeamsAreEven()
        {
            int blueTeamCount = gameState.NumberOfPlayersOnTeam(Team.Color.Blue);
            int redTeamCount = gameState.NumberOfPlayersOnTeam(Team.Color.Red);

            return blueTeamCount == redTeamCount;
        }

        /// <summary>
        /// Full means four players on each team.
        /// </summary>
        internal bool TeamsAreFull()
        {
            int blueTeamCount = gameState.NumberOfPlayersOnTeam(Team.Color.Blue);
            int redTeamCount = gameState.NumberOfPlayersOnTeam(Team.Color.Red);

            return blueTeamCount == 4 && redTeamCount == 4;
        }

        /// <summary>
        /// Returns the first configured level whose asset name is TestScene, or null when there is
        /// none.
        /// </summary>
        Level GetRandomLevel(Level excluding)
        {
            Level result = null;
            foreach (Level level in gameConfiguration.levels)
            {
                if (level.assetName == "TestScene")
                {
                    result = level;
                    break;
                }
            }
            return result;
        }

        /// <summary>
        /// Resets match data, switches to PostMatch and loads level 6 before post-match mode
        /// starts.
        /// </summary>
        internal void StartPostMatch()
        {
            MatchGameMode.ResetForNewMatch(this);
            gameState.gameMode = GameState.GameMode.PostMatch;
            LoadLevel(6); // Level 6 - Post match level with textures baked
            PostMatchGameMode.Start(this);
        }

        /// <summary>
        /// Stores the profiles from the stats response and uploads a pending random spectate
        /// recording if there is one, then moves to post match.
        /// </summary>
        public void ReceiveUpdatedPlayerProfiles(GameLogic.WebService.Model.UpdatePlayerStats.Response response)
        {
            statTracker.profiles = response.profiles;
            if(IsRecordingRandomSpectateMatch())
            {
                logger.Debug("---- Uploading recording");
                UploadRandomSpectateRecording();
            }
            StartPostMatch();
        }

        /// <summary>
        /// Clears the id after handing it to the platform, so each recording id is uploaded once.
        /// </summary>
        public void UploadRandomSpectateRecording()
        {
            platform.UploadRandomSpectateRecording(spectateRecordingId, spectateRecordingFileName, statTracker);
            spectateRecordingId = null;
        }

        public void SetupGameForRecording(string recordingId)
        {
            spectateRecordingId = recordingId;
        }

        /// <summary>
        /// Puts the first player on Blue and then takes one of three paths. An explicit tutorial
        /// level is loaded. With no level and no match running, the first tutorial level loads.
        /// With no level while a match runs, a TutorialLevelComplete client command carries the
        /// current level id and serverTime, and the match ends. Tutorial mode starts only if a
        /// match is running afterwards.
        /// </summary>
        internal void StartTutorial(TutorialLevel tutorialLevel = null)
        {
            gameState.players[0].team = Team.Color.Blue;
            if (tutorialLevel != null)
            {
                LoadLevel(tutorialLevel.levelId);
                gameState.tutorialLevel = tutorialLevel;
                gameState.inMatch = true;
            }
            else if (!gameState.inMatch)
            {
                TutorialLevel level = TutorialLevel.FirstTutorialLevel();
                LoadLevel(level.levelId);
                gameState.tutorialLevel = level;
                gameState.inMatch = true;
            }
            else
            {
                ClientCommands.TutorialLevelCompleteCommand completionCommand = new ClientCommands.TutorialLevelCompleteCommand();
                completionCommand.levelId = gameState.tutorialLevel.levelId;
                completionCommand.time = gameState.serverTime;
                ClientCommand tutorialCommand = new ClientCommand(-1, ClientCommand.Type.TutorialLevelComplete, completionCommand);
                gameState.AddClientCommand(tutorialCommand);
                gameState.inMatch = false;
            }

            if (gameState.inMatch)
            {
                gameState.totalMatchCount++;
                StartTutorialGameMode();
            }
        }

        /// <summary>
        /// Sets level id 1000 without loading anything, so no entities exist while waiting.
        /// </summary>
        internal void StartWaitingForConnections()
        {
            gameState.levelId = 1000;
            gameState.gameMode = GameState.GameMode.WaitingForConnections;
        }

        /// <summary>
        /// Prepares a new match from scratch: unpauses, resets stats, removes AI players, creates a
        /// fresh match state and zeroes serverTime. Unranked teams are evened before the next mode.
        /// Lobby matches go to the custom lobby and the rest to skin selection, then every actor
        /// gets voice connection info for its team.
        /// </summary>
        internal void StartGameForMatchType()
        {
            gameState.paused = false;

            if (statTracker != null)
            {
                statTracker.Reset();
            }

            RemoveAIPlayers();

            ResetMatchState();
            gameState.serverTime = 0;

            if (gameState.matchType == MatchType.Unranked)
            {
                MakeTeamsEven();
            }

            if (IsLobbyMatch())
            {
                StartCustomMatchLobby();
            }
            else
            {
                StartSkinSelection();
            }

            VoiceUtility.SendAllActorsTeamVoiceConnect(this);
        }

        /// <summary>
        /// Returns how many AI players were created. With fillSlots, AI tops the game up to 8
        /// players, so 5 players get 3 AI; otherwise one AI is added only when none exists. Each AI
        /// joins whichever team TeamToAssignPlayer picks at that moment, which spreads them across
        /// teams, and is marked ready.
        /// </summary>
        public int AddAIPlayers()
        {
            int aiPlayersAdded = 0;
            if (gameConfiguration.ai.enabled)
            {
                if (gameConfiguration.ai.fillSlots)
                {
                    int playerCount = gameState.NumberOfPlayers();
                    if (playerCount < 8)
                    {
                        aiPlayersAdded = 8 - playerCount;
                    }
                }
                else if (aiManager.aiPlayerCount == 0)
                {
                    aiPlayersAdded = 1;
                }
                for (int i = 0; i < aiPlayersAdded; i++)
                {
                    Player aiPlayer = aiManager.CreateAIPlayer(this, TeamToAssignPlayer(1));
                    aiPlayer.ready = true;
                }
            }

            return aiPlayersAdded;
        }

        public void LoadRecording(System.IO.Stream stream)
        {
            spectateRecorder.LoadRecording(this, stream);
        }

        /// <summary>
        /// Unpauses, loads level 998 and makes sure each team has a queen before the mode starts;
        /// unranked matches are then filled with AI.
        /// </summary>
        internal void StartSkinSelection()
        {
            gameState.paused = false;
            gameState.gameMode = GameState.GameMode.SkinSelection;
            LoadLevel(998);

            if(gameState.QueenCountOnTeam(Team.Color.Blue) == 0)
            {
                AssignQueenOnTeam(Team.Color.Blue);
            }
            if(gameState.QueenCountOnTeam(Team.Color.Red) == 0)
            {
                AssignQueenOnTeam(Team.Color.Red);
            }

            if (gameState.matchType == MatchType.Unranked)
            {
                AddAIPlayers();
            }

            SkinSelectionGameMode.Start(this);
        }

        /// <summary>
        /// Skin selection entered from the custom lobby, with no level load, queen assignment or AI
        /// fill.
        /// </summary>
        internal void StartCustomMatchSkinSelection()
        {
            gameState.paused = false;
            gameState.gameMode = GameState.GameMode.SkinSelection;
            SkinSelectionGameMode.Start(this);
        }

        void StartCustomMatchLobby()
        {
            gameState.gameMode = GameState.GameMode.CustomMatchLobby;
            LoadLevel(1001);
            CustomMatchLobbyGameMode.Start(this);
        }

        void StartTeamSelectionGallery()
        {
            gameState.gameMode = GameState.GameMode.TeamSelectionGallery;
            LoadLevel(8);
            TeamSelectionGalleryGameMode.Start(this);
        }

        internal void StartRoleSelect()
        {
            gameState.paused = false;
            gameState.gameMode = GameState.GameMode.RoleSelect;
            LoadLevel(997);
            RoleSelectGameMode.Start(this);
        }

        /// <summary>
        /// A zero first entry is read as no pool generated yet.
        /// </summary>
        internal bool MapPoolGenerated()
        {
            return gameState.mapPool[0] != 0;
        }

        internal void GenerateMapPool()
        {
            gameState.mapPool = Level.GenerateMapPool(this);
        }

        /// <summary>
        /// Three ways to start a match. Immediate enters Match with no countdown, the start time
        /// only 0.001 seconds ahead. Map-pool mode enters NextLevel for mapPool[gameCount] after
        /// nextLevelTime, regenerating the pool first when initMapPool is set. Otherwise Match
        /// starts with the normal countdown. The level then comes from selectedLevelId, where 0
        /// means GetRandomLevel. MatchStart is logged only when inMatch was false.
        /// </summary>
        internal void StartMatch(bool immediate, bool initMapPool, bool useMapPool = true)
        {
            if (immediate)
            {
                gameState.serverTimeToStartGame = gameState.serverTime + 0.001f;
                gameState.startGameCountdown = 0;
                gameState.gameMode = GameState.GameMode.Match;
            }
            else if (useMapPool)
            {
                if (initMapPool)
                {
                    GenerateMapPool();
                }
                gameState.gameMode = GameState.GameMode.NextLevel;
                gameState.selectedLevelId = gameState.mapPool[gameState.gameCount];
                gameState.serverTimeToStartGame = gameState.serverTime + gameConfiguration.gameParams.nextLevelTime;
            }
            else
            {
                MatchGameModeSetup();
            }

            Level level = null;

            if (gameState.selectedLevelId == 0)
            {
                level = GetRandomLevel(gameState.lastRandomLevel);
                gameState.lastRandomLevel = level;
            }
            else
            {
                level = Level.GetLevelById(gameState.selectedLevelId);
                gameState.lastRandomLevel = null;
            }
            LoadLevel(level.id);

            if (!gameState.inMatch)
            {
                splunkLogger.Info(LogEvent.Type.MatchStart, this, null, null, null);
            }
            gameState.inMatch = true;
            gameState.totalMatchCount++;
            gameState.matchState.endGameState = new GameState.EndGameState();

            switch (gameState.gameMode)
            {
                case GameState.GameMode.Match:
                MatchGameMode.Start(this);
                break;

                case GameState.GameMode.NextLevel:
                NextLevelGameMode.Start(this);
                break;
            }
        }

        /// <summary>
        /// Pauses the game and starts counting toward duration. A nonzero resetDuration marks the
        /// delay as in progress.
        /// </summary>
        internal void StartResetDelay(float duration)
        {
            gameState.paused = true;
            gameState.resetDelay = 0;
            gameState.resetDuration = duration;
        }

        internal bool ResetDelayInProgress()
        {
            return gameState.resetDuration != 0;
        }

        /// <summary>
        /// Adds dt on each call and ends the delay once the total reaches the duration; a 1-second
        /// duration finishes after 60 calls at 1/60. Ending clears both fields but leaves
        /// gameState.paused as it is.
        /// </summary>
        internal bool ResetDelayFinished(float dt)
        {
            gameState.resetDelay = System.Math.Max(0, gameState.resetDelay += dt);
            bool finished = gameState.resetDelay >= gameState.resetDuration;
            if (finished)
            {
                ResetDelayEnd();
            }
            return finished;
        }

        internal void ResetDelayEnd()
        {
            gameState.resetDelay = 0;
            gameState.resetDuration = 0;
        }

        /// <summary>
        /// Called at the start of every Tick and ProcessInputCommand, so pooled trace contexts and
        /// collision responses never outlive one step.
        /// </summary>
        void ClearObjectPools()
        {
            world.traceContextPool.Clear();
            simulationMemory.ClearObjectPools();
        }

        /// <summary>
        /// Asserts that the trace pool and both collision response pools are empty.
        /// </summary>
        void VerifyObjectPools()
        {
            platform.Assert(world.traceContextPool.IsPoolEmpty());
            platform.Assert(simulationMemory.passiveCollisionResponses.IsPoolEmpty());
            platform.Assert(simulationMemory.collisionResponses.IsPoolEmpty());
        }

        /// <summary>
        /// Queues the raw configuration bytes as a client command, which ProcessClientCommand
        /// applies on the receiving side.
        /// </summary>
        void NotifyClientsGameConfigurationChanged(byte[] bytes)
        {
            ClientCommand command = new ClientCommand(-1, ClientCommand.Type.UpdateGameConfiguration, bytes);
            gameState.AddClientCommand(command);
        }

        void NotifyClientsAnimationConfigChanged(byte[] bytes)
        {
            ClientCommand command = new ClientCommand(-1, ClientCommand.Type.UpdateAnimationConfig, bytes);
            gameState.AddClientCommand(command);
        }

        /// <summary>
        /// Debug jump to a level. It removes AI, resets, gives team-less human players a team,
        /// reshuffles the teams and records the level. Tutorial levels go straight to
        /// StartTutorial, and levels 6 and 8 start post match and the team selection gallery.
        /// Otherwise every map pool slot is set to this level, AI is added and the match starts
        /// without the map pool.
        /// </summary>
        internal void ProcessDEBUGSelectLevelCommand(DEBUGSelectLevelCommand command)
        {
            RemoveAIPlayers();
            Reset();

            // need to assign teams to all human players
            for (int i = 0; i < gameState.playerCount; i++)
            {
                Player player = gameState.players[i];
                if (!player.isSpectator && player.team == Team.Color.None)
                {
                    player.team = TeamToAssignPlayer(1);   
                }
            }

            gameState.selectedLevelId = command.levelID;
            gameState.levelId = command.levelID;
            gameState.tutorialLevel = null;

            ShuffleTeams();

            TutorialLevel tutorialLevel = TutorialLevel.TutorialLevelWithLevelID(command.levelID);
            if (tutorialLevel != null)
            {
                StartTutorial(tutorialLevel);
                return;
            }

            // Filling the whole pool with the chosen level keeps any later map-pool start on the
            // same level.
            for (int i = 0; i < gameState.mapPool.Length; i++)
            {
                gameState.mapPool[i] = command.levelID;
            }

            switch (gameState.levelId)
            {
                case 6:
                StartPostMatch();
                return;

                case 8:
                StartTeamSelectionGallery();
                return;
            }

            AddAIPlayers();
            StartMatch(command.immediate, false, false);
        }

        /// <summary>
        /// Applies only on the server and only during Match.
        /// </summary>
        internal void ProcessNonVervalCommunicationCommand(NonVerbalCommunicationCommand command, Actor actor)
        {
            if (!isClient && gameState.gameMode == GameState.GameMode.Match)
            {
                NonVerbalCommunication.ProcessNonVerbalCommunication(this, command, actor);
            }
        }

        /// <summary>
        /// Outside matchmaker matches, switches the game into SpectateRandomLoading mode.
        /// </summary>
        void ProcessWaitForRecordingCommand()
        {
            if (!IsMatchmakerMatch())
            {
                gameState.gameMode = GameState.GameMode.SpectateRandomLoading;
            }
        }

        internal void ProcessPromoteBlackTeamCommand(PromoteBlackTeamCommand command)
        {
            // this one works differently from promote queen
            // to make this one work like it, we would only be able to give the command to the queen
            // clients can only give commands to queens, they doesn't know if there is a blackteam or not
            // so we just give it commands for any team, and change based on report

            Team promotedTeam = gameState.teams[command.team];
            // Exactly one team ends up flagged: the named team gains blackTeam and the other loses
            // it.
            Team notPromotedTeam = gameState.teams[TeamExtensions.OtherTeamIndex(promotedTeam.color)];
            promotedTeam.blackTeam = true;
            notPromotedTeam.blackTeam = false;
        }

        /// <summary>
        /// Server only. Promotes a non-spectator, non-queen player to queen on their team, spawning
        /// them first if they have no entity. The team's previous queen is turned back into a
        /// runner.
        /// </summary>
        internal void ProcessPromoteQueenCommand(PromoteQueenCommand command)
        {
            if (!isClient)
            {
                Player promotedPlayer = gameState.GetPlayer(command.actorNr, command.inputID);

                // queens can't promote spectators, and not promote themselves
                if (promotedPlayer != null && !promotedPlayer.isSpectator && !promotedPlayer.IsQueen)
                {

                    // Looked up before promotedPlayer.type changes, so this is the previous queen.
                    Player existingQueen = gameState.GetQueenPlayerForTeam(promotedPlayer.team);
                    Entity existingQueenEntity = gameState.GetEntityByActorNr(promotedPlayer.actorNr, promotedPlayer.inputID);

                    // spawn the player if they are a spectator
                    if (existingQueenEntity == null)
                    {
                        SpawnPlayer(command.actorNr, command.inputID, false, true);
                        existingQueenEntity = gameState.GetEntityByActorNr(promotedPlayer.actorNr, promotedPlayer.inputID);
                    }

                    // got to do this before change other players types so you can get their skin
                    ChangeEntityType(existingQueenEntity, Entity.EntityType.Queen, QueenBrain.attackType);
                    promotedPlayer.type = Entity.EntityType.Queen;

                    if (existingQueen != null)
                    {
                        existingQueen.type = Entity.EntityType.Runner;

                        // get the entity for the promoted player
                        Entity existingRunnerEntity = gameState.GetEntityByActorNr(existingQueen.actorNr, existingQueen.inputID);
                        if (existingRunnerEntity != null)
                        {
                            ChangeEntityType(existingRunnerEntity, Entity.EntityType.Runner, RunnerBrain.attackType);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ignored in matchmaker matches. SetMatchType first switches to its own mode, and
        /// StartTutorial then loads the level with this id, or follows its default path when no
        /// tutorial has that id.
        /// </summary>
        internal void ProcessStartTutorialCommand(StartTutorialCommand command)
        {
            if (!IsMatchmakerMatch())
            {
                TutorialLevel tutorialLevel = TutorialLevel.TutorialLevelWithLevelID(command.levelID);
                SetMatchType(MatchType.Tutorial);
                StartTutorial(tutorialLevel);
            }
        }

        internal void ProcessEndMatchCommand(int actorNr)
        {
            // let match owner end the match
            if (actorNr == ownerActorNr)
            {
                // Match data is reset before StartGameForMatchType starts a fresh match of the
                // same type.
                MatchGameMode.ResetForNewMatch(this);
                StartGameForMatchType();
            }
        }

        /// <summary>
        /// Acts only in local matches, and an unknown player is ignored.
        /// </summary>
        internal void ProcessLocalPlayerLeft(int actorNr, LocalPlayerLeftCommand command)
        {
            if (IsLocalMatch())
            {
                Player player = gameState.GetPlayer(actorNr, command.inputID);
                if (player == null)
                {
                    return;
                }

                // split screen players are removed but count is kept at 4, only one actor is connected
                RemovePlayer(player, allowReconnect: false);
            }
        }

        /// <summary>
        /// Local matches only. Reserves a new local player on actorNr with no team and Queen
        /// preference, and names it after the actor's input-0 player. The player is then marked
        /// ready and spawned in place, invincible.
        /// </summary>
        internal void ProcessLocalPlayerJoined(int actorNr, LocalPlayerJoinedCommand command)
        {
            if (IsLocalMatch())
            {
                ReservedPlayer reservedPlayer = new ReservedPlayer();
                reservedPlayer.SetPlayerId(command.playerId.stringValue);
                reservedPlayer.actorNr = actorNr;
                reservedPlayer.team = Team.Color.None;
                reservedPlayer.preferredRole = PreferredRole.Queen; // so you can immediately skip team select

                // get blue player from actor
                Player actorPlayer = gameState.GetPlayer(actorNr, 0);

                // assign blue player name to all players
                AssignReservedPlayers(actorNr, new List<ReservedPlayer>{reservedPlayer}, actorPlayer.nickname);
                PlayerReadyUtility.PlayerReady(this, actorNr, reservedPlayer.inputId, true);
                
                SpawnPlayer(actorNr, reservedPlayer.inputId, skipSpawn: true, makeInvincible: true);
            }
        }

        internal void ProcessSpectateCommand(SpectateCommand command)
        {
            // only start or stop playing back, and start or stop recording if the match was not launched via matchmaker
            if (!isClient && !IsMatchmakerMatch())
            {
                switch (command.type)
                {
                    case SpectateCommand.Type.StartRecording:
                    spectateRecorder.StartRecording(this, command.recordingPath);
                    break;

                    case SpectateCommand.Type.StopRecording:
                    spectateRecorder.StopRecording();
                    break;

                    case SpectateCommand.Type.StopPlayback:
                    spectateRecorder.StopPlayback();
                    break;
                }
            }
        }

        /// <summary>
        /// Server only. Starting playback while already playing stops the old playback first.
        /// Recording names join totalMatchCount, the seconds since 1970 in UTC and the level name
        /// with dashes, as in "5-&lt;seconds&gt;-&lt;level name&gt;".
        /// </summary>
        internal void ProcessDEBUGRecordingCommand(DEBUGRecordingCommand command)
        {
            if (!isClient)
            {
                switch (command.recordingType)
                {
                    case DEBUGRecordingCommand.Type.StartPlayback:
                    if (debugGameRecorder.isPlaying)
                    {
                        debugGameRecorder.StopPlayback(this);
                    }
                    debugGameRecorder.LoadRecording(command.recordingName);
                    debugGameRecorder.StartPlayback(this, command.startTick, command.endTick);
                    break;

                    case DEBUGRecordingCommand.Type.StopPlayback:
                    debugGameRecorder.StopPlayback(this);
                    break;

                    case DEBUGRecordingCommand.Type.StartRecording:
                    string recordingName = gameState.totalMatchCount.ToString();
                    recordingName = recordingName + "-" + System.DateTime.UtcNow.Subtract(new System.DateTime(1970, 1, 1)).TotalSeconds.ToString();
                    recordingName = recordingName + "-" + gameState.level.name;
                    debugGameRecorder.StartRecording(this, recordingName, command.recordSnapshotIntervals);
                    break;

                    case DEBUGRecordingCommand.Type.StopRecording:
                    debugGameRecorder.StopRecording();
                    break;
                }
            }
        }

        /// <summary>
        /// Server only. Accepts only Blue or Red, and also recolours the player's entity when it is
        /// a player entity.
        /// </summary>
        internal void ProcessDEBUGSwitchTeamCommand(DEBUGSwitchTeamCommand command)
        {
            if (!isClient)
            {
                Player player = gameState.GetPlayer(command.actorNr, command.inputID);
                if (player != null)
                {
                    if (command.team == Team.Color.Blue || command.team == Team.Color.Red)
                    {
                        player.team = command.team;

                        Entity entity = gameState.GetEntityByActorNr(command.actorNr, command.inputID);
                        if (entity != null)
                        {
                            if (entity.isPlayerEntity)
                            {
                                entity.teamColor = command.team;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Server only. Sets every upgrade of every gate in the gates array to the given type.
        /// </summary>
        internal void ProcessDEBUGSwapUpgradesCommand(DEBUGSwapUpgradesCommand command)
        {
            if (!isClient)
            {
                for (int i = 0; i < gameState.gates.Length; i++)
                {
                    TransformGate gate = gameState.gates[i];
                    for (int j = 0; j < gate.upgrades.Length; j++)
                    {
                        gate.upgrades[j].type = command.upgrade;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the new configuration locally and queues the same bytes for clients.
        /// </summary>
        internal void ProcessDEBUGUpdateGameConfigurationCommand(byte[] bytes)
        {
            // only allow this to be set from the server
            GameConfiguration parameters = GameConfigurationSerializer.DeserializeFromBytes(bytes);
            UpdateGameConfiguration(parameters);

            // notify clients if the server changes the parameters
            NotifyClientsGameConfigurationChanged(bytes);
        }

        internal void ProcessDEBUGUpdateAnimationConfig(byte[] bytes)
        {
            // only allow this to be set from the server
            ConfigImporter.ImportFromByes(Game.animationStates, bytes);

            // notify clients if the server changes the parameters
            NotifyClientsAnimationConfigChanged(bytes);
        }

        /// <summary>
        /// Replaces the stats tracker with one decoded from the bytes.
        /// </summary>
        internal void ProcessDEBUGLoadPostMatchData(byte[] bytes)
        {
            statTracker = Tracker.Deserialize(bytes);
        }

        /// <summary>
        /// Runs EntityThink on each in-use dynamic slot, from staticEntityCount up to 500. It then
        /// handles the glances queued during those thinks and clears the queue so none is handled
        /// twice.
        /// </summary>
        internal void ThinkEntities(float dT)
        {
            for (int i = gameState.staticEntityCount; i < 500; i++)
            {
                Entity entity = gameState.entities[i];
                if (entity.inUse)
                {
                    EntityThink(entity, dT);
                }
            }

            for (int i = 0; i < gameState.matchState.glances.Count; i++)
            {
                ProcessGlance(gameState.matchState.glances[i]);
            }
            gameState.matchState.glances.Clear();
        }

        /// <summary>
        /// Queued only on the server and handled at the end of ThinkEntities.
        /// </summary>
        internal void AddGlance(GlanceInfo glanceInfo)
        {
            if (isServer)
            {
                gameState.matchState.glances.Add(glanceInfo);
            }
        }

        /// <summary>
        /// Decides whether a glance ends the attacks of its two entities. Regular glances force an
        /// end when the debug flag endAttackOnGlance is on, and berry glances when
        /// thrownBerryGlances is on; bumps never force one. Without a forced end, an attack still
        /// ends if it is a dash attack and the entity is not diving. Entities that are missing or
        /// unused are skipped.
        /// </summary>
        internal void ProcessGlance(GlanceInfo glanceInfo)
        {
            bool shouldEndAttack = false;
            switch (glanceInfo.glanceType)
            {
                case Entity.GlanceType.Regular:
                if (gameConfiguration.debugParams.endAttackOnGlance)
                {
                    shouldEndAttack = true;
                }
                break;

                case Entity.GlanceType.Berry:
                if (gameConfiguration.gameParams.thrownBerryGlances)
                {
                    shouldEndAttack = true;
                }
                break;

                case Entity.GlanceType.Bump:
                shouldEndAttack = false;
                break;
            }

            Entity entityA = gameState.GetEntityByEntityID(glanceInfo.entityAID);
            Entity entityB = gameState.GetEntityByEntityID(glanceInfo.entityBID);

            bool shouldEndAEntity = false;
            bool shouldEndBEntity = false;

            if (shouldEndAttack)
            {
                shouldEndAEntity = entityA != null && entityA.inUse;
                shouldEndBEntity = entityB != null && entityB.inUse;
            }
            else
            {
                shouldEndAEntity = entityA != null && entityA.inUse && entityA.attack.dashAttack && !entityA.isDiving;
                shouldEndBEntity = entityB != null && entityB.inUse && entityB.attack.dashAttack && !entityB.isDiving;
            }

            if (shouldEndAEntity)
            {
                AttackSystem.EndAttack(this, entityA);
            }

            if (shouldEndBEntity)
            {
                AttackSystem.EndAttack(this, entityB);
            }
        }

        /// <summary>
        /// Runs on server and client. Nothing happens while the entity's respawn time is still
        /// ahead. A glance timer counts down by the command's deltaTime, and the glance clears on
        /// the first call after it reaches zero. The brain for runner, warrior or queen then runs.
        /// </summary>
        void SharedPlayerThink(Entity entity, ClientInputFrame inputFrame)
        {
            platform.Assert(entity.isPlayerControlled || entity.isAIControlled, "entityFlag not set for playerControled or AIControlled");

            if (entity.respawnTime > 0 && entity.respawnTime > gameState.serverTime)
            {
                return;
            }

            if (entity.glanceType != Entity.GlanceType.None)
            {
                if (entity.glanceTime > 0)
                {
                    entity.glanceTime -= inputFrame.currentInputCommand.deltaTime;
                }
                else
                {
                    entity.glanceType = Entity.GlanceType.None;
                    entity.glanceTime = 0;
                }
            }

            switch (entity.entityType)
            {
                case Entity.EntityType.Runner:
                RunnerBrain.SharedThink(this, entity, inputFrame);
                break;

                case Entity.EntityType.Warrior:
                WarriorBrain.SharedThink(this, entity, inputFrame);
                break;

                case Entity.EntityType.Queen:
                QueenBrain.SharedThink(this, entity, inputFrame);
                break;
            }
        }

        void ServerPlayerThink(Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            // The morph hotkey exists only outside beta and only when morphHotkeyEnabled is set.
            if (!gameConfiguration.gameParams.beta && gameConfiguration.debugParams.morphHotkeyEnabled)
            {
                // Debug morph hotkey on the tertiary action button. Each press cycles runner, then
                // each warrior attack type in turn, then queen, then back to runner.
                if (entity.serverTimeToTransform <= 0 && 
                    InputCommand.ButtonPressed(InputCommand.Flags.TertiaryAction, currentInputCommand, lastInputCommand))
                {

                    if (entity.isRidingSnail)
                    {
                        MatchGameMode.DisengageSnail(this, entity);
                    }

                    // Warrior attack types follow the key order of availableTypesMap. The first
                    // key is used when a runner turns into a warrior, and the last key leads on to
                    // queen.
                    List<Attack.Type> availableTypes = Attack.availableTypesMap.Keys.ToList();

                    switch (entity.entityType)
                    {
                        case Entity.EntityType.Runner:
                        ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.availableTypesMap[availableTypes[0]].type);
                        break;

                        case Entity.EntityType.Warrior:
                        // The main attack type is restored before the search, so the position in
                        // the cycle comes from the warrior's main type; an unknown type counts as
                        // index 0.
                        entity.attackType = entity.mainAttackType;

                        int index = 0;
                        for (int i = 0; i < availableTypes.Count; i++)
                        {
                            if (availableTypes[i] == entity.attackType)
                            {
                                index = i;
                                break;
                            }
                        }

                        if (index == availableTypes.Count - 1)
                        {
                            ChangeEntityType(entity, Entity.EntityType.Queen, QueenBrain.attackType);
                        }
                        else
                        {
                            Attack.Type attackType = availableTypes[index + 1];
                            ChangeEntityType(entity, Entity.EntityType.Warrior, attackType);
                        }
                        break;

                        case Entity.EntityType.Queen:
                        Player player = gameState.GetPlayer(entity.actorNr, entity.inputID);
                        // Queens carry no skin, since AssignQueenOnTeamFromPlayers sets None, so a
                        // skin is picked before the queen becomes a runner.
                        if (player != null && player.entitySkin == Entity.EntitySkin.None)
                        {
                            player.entitySkin = gameState.GetNextAvailableSkinForTeam(player.team);
                        }
                        ChangeEntityType(entity, Entity.EntityType.Runner, RunnerBrain.attackType);
                        break;
                    }
                }
            }

            // Runner server logic runs on every call, whether or not the hotkey fired.
            if (entity.entityType == Entity.EntityType.Runner)
            {
                RunnerBrain.ServerThink(this, entity, currentInputCommand, lastInputCommand);
            }
        }

        /// <summary>
        /// Ends a berry deposit interaction once its scheduled end time passes; zero means no
        /// interaction is scheduled.
        /// </summary>
        void BerryDepositThink(Entity entity, float dT)
        {
            if (entity.serverTimeToEndBerryDepositInteraction != 0)
            {
                if (gameState.serverTime >= entity.serverTimeToEndBerryDepositInteraction)
                {
                    MatchGameMode.EndBerryDepositInteraction(this, entity);
                }
            }
        }

        /// <summary>
        /// Ignores commands whose serverSimTick is not later than the tick the entity spawned on,
        /// so earlier input does not move a new entity. Otherwise animation advances by the
        /// command's deltaTime, then shared and server logic run. If the entity is still the same
        /// one, animation is synced again with zero time and attacks update.
        /// </summary>
        void PlayerThink(ClientInputFrame inputFrame, Entity entity)
        {
            // Captured up front so IsValid can check after the thinks that the entity is still the
            // one being processed.
            uint test = entity.id;
            Player player = gameState.GetPlayer(entity.actorNr, entity.inputID);
            Actor actor = gameState.GetActor(entity.actorNr);

            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            InputCommand lastInputCommand = inputFrame.lastInputCommand;

            if (currentInputCommand.serverSimTick > entity.simTickSpawned)
            {
                UpdatePlayerAnimation(entity, currentInputCommand.deltaTime, currentInputCommand, lastInputCommand);

                // everything except animation needs to be accurately replayed when user input is backlogged
                if (entity.isPlayerControlled || entity.isAIControlled)
                {
                    SharedPlayerThink(entity, inputFrame);
                }
                if (!isClient)
                {
                    ServerPlayerThink(entity, currentInputCommand, lastInputCommand);
                }

                // server thinks of the entity can cause it to become invalid don't update further if it's no longer in use
                if (entity.IsValid(test))
                {
                    // animation needs to be accurate on the frame of the command
                    UpdatePlayerAnimation(entity, 0, currentInputCommand, lastInputCommand);
                    AttackSystem.Update(this, entity, currentInputCommand, lastInputCommand);
                }
            }
        }

        /// <summary>
        /// Reads the player's buffered commands for the actor's current and previous sim tick
        /// before updating animation.
        /// </summary>
        internal void UpdatePlayerAnimation(Entity entity, float dT)
        {
            Player player = gameState.GetPlayer(entity.actorNr, entity.inputID);
            Actor actor = gameState.GetActor(entity.actorNr);
            InputCommand currentInputCommand = player.GetInputCommandForSimTick(actor.simTick);
            InputCommand lastInputCommand = player.GetInputCommandForSimTick(actor.simTick - 1);
            UpdatePlayerAnimation(entity, dT, currentInputCommand, lastInputCommand);
        }

        internal void UpdatePlayerAnimation(Entity entity, float dT, InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            switch (entity.entityType)
            {
                case Entity.EntityType.Runner:
                RunnerAnimator.Update(this, entity, dT, currentInputCommand, lastInputCommand, RunnerBrain.moveSpec, gameConfiguration.animationParams.runner);
                break;

                case Entity.EntityType.Warrior:
                WarriorAnimator.Update(this, entity, dT, currentInputCommand, lastInputCommand);
                break;

                case Entity.EntityType.Queen:
                QueenAnimator.Update(this, entity, dT, currentInputCommand, lastInputCommand);
                break;
            }
        }

        /// <summary>
        /// Walks backwards because RemovePlayer takes entries out of the list being walked.
        /// </summary>
        internal void RemoveAIPlayers()
        {
            for (int i = gameState.playerCount - 1; i >= 0 ; i--)
            {
                Player playerToRemove = gameState.players[i];
                if (playerToRemove.aiControlled)
                {
                    RemovePlayer(playerToRemove);
                }
            }
        }

        /// <summary>
        /// Per-entity server update for one frame, and nothing runs once a win condition is set.
        /// Brain logic goes first. If the entity survived, its removal timer, spawn and respawn
        /// timers, invincibility expiry and finally its type's animator are handled.
        /// </summary>
        void EntityThink(Entity entity, float dT)
        {
            if (gameState.matchState.endGameState.winCondition == GameState.WinCondition.None)
            {
                uint tempId = entity.id;

                // brain
                switch (entity.entityType)
                {
                    case Entity.EntityType.Berry:
                    BerryBrain.ServerThink(this, entity, dT);
                    break;

                    case Entity.EntityType.BerryDeposit:
                    BerryDepositThink(entity, dT);
                    break;

                    case Entity.EntityType.LaserShot:
                    LaserShotBrain.ServerThink(this, entity, dT);
                    break;

                    case Entity.EntityType.Snail:
                    if (entity.teamColor == Team.None && !entity.isGrounded)
                    {
                        SnailBrain.MoveSnailNoRunner(this, entity, dT);
                    }
                    MatchGameMode.CheckToFinishSnailEating(this, entity);
                    break;
                }

                // server thinks of the entity can cause it to become invalid don't update further if it's no longer in use
                if (entity.IsValid(tempId))
                {
                    if (entity.serverTimeToRemove != 0)
                    {
                        if (gameState.serverTime >= entity.serverTimeToRemove)
                        {
                            RemoveEntity(entity.id);
                            return;
                        }
                    }

                    // A startSpawnTime at or above zero means a spawn is pending. Once serverTime
                    // passes it, the value becomes -1 and the spawning phase begins. Only after
                    // that can respawnTime end the phase, which restores collision for player
                    // entities.
                    if (entity.startSpawnTime >= 0)
                    {
                        if (entity.startSpawnTime < gameState.serverTime)
                        {
                            entity.startSpawnTime = -1;
                            entity.isSpawning = true;
                        }
                    }
                    else if (entity.respawnTime > 0 && entity.respawnTime <= gameState.serverTime)
                    {
                        entity.isSpawning = false;
                        entity.respawnTime = 0;

                        // spawned player specific
                        if (entity.isPlayerEntity)
                        {
                            entity.died = false;
                            entity.collides = true;
                        }
                    }

                    if (entity.invincibilityTime < gameState.serverTime && entity.invincibilityTime > 0)
                    {
                        entity.DisableInvinciblity();
                    }

                    // animators
                    switch (entity.entityType)
                    {
                        // These types get no animator update here; warriors and queens are
                        // animated through UpdatePlayerAnimation instead.
                        case Entity.EntityType.Warrior:
                        case Entity.EntityType.Queen:
                        case Entity.EntityType.Berry:
                        case Entity.EntityType.HitBox:
                        case Entity.EntityType.SnailHead:
                        case Entity.EntityType.LaserWallBlast:
                        break;

                        case Entity.EntityType.AttackVolume:
                        if (entity.animationData[0].animatorType == AnimatorType.Shield)
                        {
                            ShieldAnimator.Update(this, entity, dT);
                        }
                        break;

                        case Entity.EntityType.BerryStack:
                        BerryStackAnimator.Update(entity, dT);
                        break;

                        case Entity.EntityType.Dust:
                        DustAnimator.Update(this, entity, dT);
                        break;

                        case Entity.EntityType.LaserShot:
                        LaserShotAnimator.Update(this, entity, dT);
                        break;

                        case Entity.EntityType.LaserMuzzleFlash:
                        LaserMuzzleFlashAnimator.Update(this, entity, dT);
                        break;

                        case Entity.EntityType.QueenSpawn:
                        QueenSpawnAnimator.Update(this, entity, dT);
                        break;

                        case Entity.EntityType.Snail:
                        SnailAnimator.Update(this, entity, dT);
                        break;

                        case Entity.EntityType.Runner:
                        RunnerAnimator.UpdateBerryDepositAnimations(this, entity, dT, RunnerBrain.moveSpec, gameConfiguration.animationParams.runner);
                        break;

                        case Entity.EntityType.TransformGate:
                        TransformGateAnimator.Update(this, entity, dT);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns NoneTeam for unused entities and for entities without a team colour.
        /// </summary>
        public Team GetEntityTeam(Entity entity)
        {
            Team team = null;
            if (entity.inUse && entity.teamColor != Team.Color.None)
            {
                team = gameState.teams[entity.teamColor.Index()];
            }
            else
            {
                team = gameState.NoneTeam;
            }
            return team;
        }

        /// <summary>
        /// Blue unless Blue already has more players than Red, so ties go to Blue.
        /// </summary>
        public Team.Color TeamToAssignPlayer(int playerCount)
        {
            var counts = GetTeamPlayerCounts();
            if (counts[Team.Blue.Index()] > counts[Team.Red.Index()]) return Team.Red;
            return Team.Blue;
        }

        /// <summary>
        /// Builds one reservation per input id, reusing any registered under "actorNr-inputId"
        /// (actor 3, input 1 gives "3-1"). Otherwise a new Either-role entry with the given team is
        /// created. All of them are then assigned together.
        /// </summary>
        public bool AssignPlayers(int actorNr, int[] inputIDs, string nickname = null, Team.Color team = Team.Color.None)
        {
            List<ReservedPlayer> players = new List<ReservedPlayer>();
            foreach (int inputId in inputIDs)
            {
                string playerId = string.Format("{0}-{1}", actorNr, inputId);

                ReservedPlayer reservedPlayer = ReservedPlayerByPlayerID(playerId);
                if (reservedPlayer != null)
                {
                    players.Add(reservedPlayer);
                }
                else
                {
                    ReservedPlayer noMatchPlayer = new ReservedPlayer();
                    noMatchPlayer.SetActorNrInputId(actorNr, inputId);
                    noMatchPlayer.team = team;
                    noMatchPlayer.preferredRole = PreferredRole.Either;
                    players.Add(noMatchPlayer);
                }
            }

            return AssignReservedPlayers(actorNr, players, nickname);
        }

        /// <summary>
        /// Places one actor's players on a team and returns whether that worked. The team comes
        /// from the first player's reservation, and the custom lobby forces none. When it is unset,
        /// the smaller team is used, or in a full local match the team with at least as many AI to
        /// replace, ties going to Blue. On failure all these reservations and the actor are removed
        /// without reconnect.
        /// </summary>
        public bool AssignReservedPlayers(int actorNr, List<ReservedPlayer> players, string nickname)
        {
            platform.Assert(players.Count > 0, "Tried to assign 0 reserved players");
            if (players.Count == 0)
            {
                return false;
            }

            bool ok = false;

            players.OrderBy(ReservedPlayer => ReservedPlayer.inputId);
            
            Actor actor = gameState.GetActor(actorNr);
            if (actor == null)
            {
                actor = gameState.AddActor(actorNr);
            }

            if (actor != null)
            {
                Team.Color teamToAssign = players[0].team;
                if ((IsLobbyMatch() && gameState.gameMode == GameState.GameMode.CustomMatchLobby))
                {
                    teamToAssign = Team.Color.None;
                }
                else if (teamToAssign == Team.Color.None)
                {
                    if(IsLocalMatch())
                    {
                        if(TeamsAreFull())
                        {
                            // Example: Red has 1 AI and Blue has 2, so Blue is chosen.
                            int aiPlayersOnRed = gameState.NumberOfAIPlayersOnTeam(Team.Color.Red);
                            int aiPlayersOnBlue = gameState.NumberOfAIPlayersOnTeam(Team.Color.Blue);
                            if(aiPlayersOnBlue >= aiPlayersOnRed)
                            {
                                teamToAssign = Team.Color.Blue;
                            }
                            else
                            {
                                teamToAssign = Team.Color.Red;
                            }
                        }
                        else
                        {
                            teamToAssign = TeamToAssignPlayer(players.Count);
                        }
                    }
                    else
                    {
                        teamToAssign = TeamToAssignPlayer(players.Count);
                    }
                }

                ok = TryPlacingPlayersOnTeam(actorNr, players, nickname, teamToAssign);
            }

            if (ok)
            {
                ActorJoined(actor);
            }
            else
            {
                // remove players
                for (int i = players.Count - 1; i >= 0; i--)
                {
                    RemoveReservedPlayer(players[i], allowReconnect: false);
                }

                // remove actor
                RemoveActor(actorNr, allowReconnect: false);
            }

            return ok;
        }

        /// <summary>
        /// Makes room on the team and creates the game players. When a game team has too few open
        /// slots but open slots plus its AI cover the newcomers, AI players are removed. An AI
        /// queen goes first when any newcomer is not Worker-preferring. Example: 1 open slot, 3
        /// newcomers and 2 AI give room, and 2 AI are removed. Non-game teams always accept, and a
        /// team left without a queen gets one chosen from the newcomers.
        /// </summary>
        bool TryPlacingPlayersOnTeam(int actorNr, List<ReservedPlayer> players, string nickname, Team.Color team)
        {
            bool ok = false;

            // ensure there is space for all the players
            if (team.IsGameTeam())
            {
                int openSlots = gameState.NumberOfOpenSlotsOnTeam(team);

                if (openSlots < players.Count)
                {
                    int aiPlayersOnTeam = gameState.NumberOfAIPlayersOnTeam(team);

                    if (openSlots + aiPlayersOnTeam >= players.Count)
                    {
                        ok = true;

                        // Remove AI player(s) to make room for incoming players
                        int aiToRemove = players.Count - openSlots;
                        
                        // Queen can just remove for all AI, unless there are incoming queens
                        Player queenPlayer = gameState.GetQueenPlayerForTeam(team);
                        if (queenPlayer != null && queenPlayer.aiControlled)
                        {
                            bool incomingQueen = false;

                            foreach (ReservedPlayer p in players)
                            {
                                if (p.preferredRole != PreferredRole.Worker)
                                {
                                    incomingQueen = true;
                                }
                            }

                            if (incomingQueen)
                            {
                                RemovePlayer(queenPlayer);
                                aiToRemove--;
                            }
                        }
                        
                        // go backwards so we don't remove indexes on a loop we're iterating on
                        for (int i = gameState.playerCount - 1; i >= 0 & aiToRemove > 0; i--)
                        {
                            Player player = gameState.players[i];
                            if (player.aiControlled && player.team == team)
                            {
                                RemovePlayer(player);
                                aiToRemove--;
                            }
                        }
                    }
                }
                else
                {
                    ok = true;
                }
            }
            else
            {
                ok = true;
            }
            

            if (ok)
            {
                List<Player> playersAdded = new List<Player>();

                foreach (ReservedPlayer reservedPlayer in players)
                {
                    reservedPlayer.actorNr = actorNr;
                    reservedPlayer.team = team;

                    Player newPlayer = CreateGamePlayerFromReservedPlayer(reservedPlayer, actorNr, nickname);
                    playersAdded.Add(newPlayer);
                }
            
                if (team.IsGameTeam() && gameState.QueenCountOnTeam(team) == 0)
                {
                    AssignQueenOnTeamFromPlayers(team, playersAdded);
                }
            }

            return ok;
        }

        /// <summary>
        /// Registers the reservation if it is new, then adds a runner player with the next free
        /// team skin and copies its party, role and skill data.
        /// </summary>
        Player CreateGamePlayerFromReservedPlayer(ReservedPlayer reservedPlayer, int actorNr, string nickname)
        {
            if (ReservedPlayerByPlayerID(reservedPlayer.playerId) == null)
            {
                reservedPlayers.Add(reservedPlayer);
            }

            // create game state player
            Player gamePlayer = gameState.AddPlayer(actorNr, reservedPlayer.inputId, reservedPlayer.team, false, false);
            AssignNickname(gamePlayer, nickname);
            gamePlayer.playerId = reservedPlayer.playerId;
            gamePlayer.inParty = reservedPlayer.inParty;
            gamePlayer.partyLeader = reservedPlayer.partyLeader;
            gamePlayer.preferredRole = reservedPlayer.preferredRole;
            gamePlayer.skill = reservedPlayer.skill;
            gamePlayer.partyId = reservedPlayer.partyId;
            gamePlayer.type = Entity.EntityType.Runner;
            gamePlayer.entitySkin = gameState.GetNextAvailableSkinForTeam(gamePlayer.team);
            return gamePlayer;
        }

        /// <summary>
        /// Linear search that returns the first entry with this id, or null.
        /// </summary>
        public ReservedPlayer ReservedPlayerByPlayerID(string playerID)
        {
            foreach (ReservedPlayer reservedPlayer in reservedPlayers)
            {
                if (reservedPlayer.playerId == playerID)
                {
                    return reservedPlayer;
                }
            }
            return null;
        }

        public ReservedPlayer ReservedPlayerByActorNrInputID(int actorNr, int inputID)
        {
            ReservedPlayer reservedPlayer = null;
            Player ofPlayer = gameState.GetPlayer(actorNr, inputID);
            if (ofPlayer != null)
            {
                reservedPlayer = ReservedPlayerByPlayerID(ofPlayer.playerId);
            }
            return reservedPlayer;
        }

        /// <summary>
        /// Skips ids that are already reserved, logging each one; in the custom lobby the given
        /// list is also passed to the lobby mode.
        /// </summary>
        public void AddReservedPlayers(List<ReservedPlayer> reservedPlayers)
        {
            foreach (ReservedPlayer reservedPlayer in reservedPlayers)
            {
                if (ReservedPlayerByPlayerID(reservedPlayer.playerId) == null)
                {
                    this.reservedPlayers.Add(reservedPlayer);
                }
                else
                {
                    logger.Debug("Reserved player " + reservedPlayer.playerId + " already exists!");
                }
            }

            if (gameState.gameMode == GameState.GameMode.CustomMatchLobby)
            {
                CustomMatchLobbyGameMode.AddReservedPlayers(this, reservedPlayers);
            }
        }

        public void AddReservedPlayer(ReservedPlayer reservedPlayer)
        {
            AddReservedPlayers(new List<ReservedPlayer>{ reservedPlayer });
        }

        /// <summary>
        /// Walks backwards since RemoveReservedPlayer may remove the entry at i.
        /// </summary>
        public void RemoveReservedPlayersByActorNr(int actorNr, bool allowReconnect)
        {
            for (int i = reservedPlayers.Count - 1; i >= 0; i--)
            {
                ReservedPlayer reservedPlayer = reservedPlayers[i];
                if (reservedPlayer.actorNr == actorNr)
                {
                    logger.Debug("Removing reserved player by actor");
                    RemoveReservedPlayer(reservedPlayer, allowReconnect);
                }
            }
        }

        public void RemoveReservedPlayersByUserId(string userId)
        {
            for (int i = reservedPlayers.Count - 1; i >= 0; i--)
            {
                ReservedPlayer reservedPlayer = reservedPlayers[i];
                if (reservedPlayer.userId == userId)
                {
                    logger.Debug("Removing reserved player by userID");
                    RemoveReservedPlayer(reservedPlayer, allowReconnect: false);
                }
            }
        }

        public void RemoveReservedPlayer(string playerId, bool allowReconnect)
        {
            ReservedPlayer reservedPlayer = ReservedPlayerByPlayerID(playerId);
            if (reservedPlayer != null)
            {
                logger.Debug("Removing reserved player by playerID");
                RemoveReservedPlayer(reservedPlayer, allowReconnect);
            }
            else
            {
                logger.Debug("Reserved player " + playerId + " does not exist!");
            }
        }

        /// <summary>
        /// Only primary inputs (input 0) in ranked matches can be punished, and only when the
        /// configuration enables it.
        /// </summary>
        public bool CanApplyTimeoutPunishment(ReservedPlayer reservedPlayer)
        {
            return IsRankedMatch() &&
                   reservedPlayer.inputId == 0 &&
                   gameConfiguration.gameParams.rankedDisconnectTimeoutEnabled;
        }

        /// <summary>
        /// With allowReconnect the platform is told of a ranked disconnect and the reservation
        /// stays. Otherwise the reservation is removed, with a possible timeout punishment outside
        /// PostMatch and WaitingForConnections. An empty list shuts the game down. In ranked Match,
        /// NextLevel or SkinSelection, a side with no reservations left loses: its stats drop, the
        /// other side wins, a map pool is ensured and the game moves to post match.
        /// </summary>
        void RemoveReservedPlayer(ReservedPlayer reservedPlayer, bool allowReconnect)
        {
            if (allowReconnect)
            {
                platform.RankedPlayerDisconnect(reservedPlayer);
            }
            else
            {
                reservedPlayers.Remove(reservedPlayer);

                if (CanApplyTimeoutPunishment(reservedPlayer) &&
                    gameState.gameMode != GameState.GameMode.PostMatch &&
                    gameState.gameMode != GameState.GameMode.WaitingForConnections)
                {
                    platform.ApplyTimeoutPunishment(reservedPlayer.userId);
                }
            }

            if (reservedPlayers.Count == 0)
            {
                logger.Debug("No more players. Shutting down...");
                Shutdown();
            }
            else
            {
                switch (gameState.gameMode)
                {
                    case GameState.GameMode.Match:
                    case GameState.GameMode.NextLevel:
                    case GameState.GameMode.SkinSelection:
                        if (IsRankedMatch())
                        {
                            // count how many players on each team
                            int numberOfPlayersOnBlue = 0;
                            int numberOfPlayersOnRed = 0;

                            for (int i = 0; i < reservedPlayers.Count; i++)
                            {
                                // Every reservation that is not on Blue counts for Red here.
                                if (reservedPlayers[i].team == Team.Blue)
                                {
                                    numberOfPlayersOnBlue++;
                                }
                                else
                                {
                                    numberOfPlayersOnRed++;
                                }
                            }

                            // if one team was abandoned, the other team gets the win
                            if (numberOfPlayersOnBlue == 0 || numberOfPlayersOnRed == 0)
                            {
                                // determine winner and drop scores
                                Team.Color winner;
                                Team.Color loser;
                                if (numberOfPlayersOnBlue == 0)
                                {
                                    winner = Team.Color.Red;
                                    loser = Team.Color.Blue;
                                }
                                else
                                {
                                    winner = Team.Color.Blue;
                                    loser = Team.Color.Red;
                                }

                                statTracker.DropAllPlayersOnTeam(loser);
                                SetEndGameState(GameState.WinCondition.None, winner);

                                // update the map pool to include only this level since this is the only level
                                // that can possibly be played - a new map pool will be generated on the post matcb
                                // screen via EndMatch, or on LeaveMatch if the player never returns to the post match
                                if (!MapPoolGenerated())
                                {
                                    GenerateMapPool();
                                }

                                statTracker.EndGame(this);

                                MatchGameMode.TransitionToPostMatch(this);
                            }
                        }
                        break;

                    case GameState.GameMode.CustomMatchLobby:
                    CustomMatchLobbyGameMode.RemoveReservedPlayer(this, reservedPlayer);
                    break;
                }
            }
        }

        internal void AssignQueens()
        {
            AssignQueenOnTeam(Team.Color.Blue);
            AssignQueenOnTeam(Team.Color.Red);
        }

        /// <summary>
        /// Collects every player on the team and picks its queen from them.
        /// </summary>
        internal void AssignQueenOnTeam(Team.Color team)
        {
            logger.Debug("Applying " + team.ToString() + " team roles");
            List<Player> players = new List<Player>();

            for (int i = 0; i < gameState.playerCount; i++)
            {
                Player player = gameState.players[i];
                if (player.team == team)
                {
                    players.Add(player);
                }
            }
            AssignQueenOnTeamFromPlayers(team, players);
        }

        /// <summary>
        /// Demotes any current queens to runners with a fresh skin, then picks a new queen.
        /// Candidates are the Queen-preferring players, else the Either ones, else everyone listed.
        /// Ranked matches take the highest skill and others pick at random, and the queen's skin
        /// becomes None. An empty list changes nothing.
        /// </summary>
        internal void AssignQueenOnTeamFromPlayers(Team.Color team, List<Player> players)
        {
            if (players.Count > 0)
            {
                List<Player> queenList = new List<Player>();
                List<Player> eitherList = new List<Player>();
                List<Player> playerList;

                // put queens back to runners
                for (int i = 0; i < players.Count; i++)
                {
                    Player player = players[i];
                    if (player.type == Entity.EntityType.Queen)
                    {
                        player.type = Entity.EntityType.Runner;
                        player.entitySkin = gameState.GetNextAvailableSkinForTeam(player.team);
                    }
                }

                foreach (Player player in players)
                {
                    if (player.preferredRole == WebService.Model.PreferredRole.Queen)
                    {
                        queenList.Add(player);
                    }
                    else if (player.preferredRole == WebService.Model.PreferredRole.Either)
                    {
                        eitherList.Add(player);
                    }
                }
                Player queenPlayer = null;

                if (queenList.Count == 0)
                {
                    logger.Debug("No queens on the " + team.ToString() + " team.");

                    if (eitherList.Count > 0)
                    {
                        logger.Debug("Choosing queen from either list...");
                        playerList = eitherList;
                    }
                    else
                    {
                        playerList = players;
                        logger.Debug("Choosing queen from player list...");
                    }
                }
                else
                {
                    logger.Debug("Choosing queen from player list...");
                    playerList = queenList;
                }

                // select the queens
                if (IsRankedMatch())
                {
                    // Sorts by descending skill, so index 0 is the most skilled candidate.
                    playerList.Sort(delegate(Player a, Player b)
                    {
                        return b.skill.CompareTo(a.skill);
                    });
                    queenPlayer = playerList[0];
                }
                else
                {
                    int randomIndex = random.Next(playerList.Count);
                    queenPlayer = playerList[randomIndex];
                }

                if (queenPlayer != null)
                {
                    logger.Debug("Promoting " + queenPlayer.nickname + " to queen");

                    queenPlayer.type = Entity.EntityType.Queen;
                    queenPlayer.entitySkin = Entity.EntitySkin.None;
                }
            }
        }

        /// <summary>
        /// Lets PostMatch or CustomMatchLobby mode react to the new actor, and sends voice
        /// connection info only in the modes listed below.
        /// </summary>
        void ActorJoined(Actor actor)
        {
            switch (gameState.gameMode)
            {
                case GameState.GameMode.PostMatch:
                PostMatchGameMode.ActorJoined(this, actor);
                break;

                case GameState.GameMode.CustomMatchLobby:
                CustomMatchLobbyGameMode.ActorJoined(this, actor);
                break;
            }

            if (gameState.gameMode == GameState.GameMode.TeamSelectionGallery ||
                gameState.gameMode == GameState.GameMode.Match ||
                gameState.gameMode == GameState.GameMode.PostMatch ||
                gameState.gameMode == GameState.GameMode.SkinSelection ||
                gameState.gameMode == GameState.GameMode.NextLevel)
            {
                VoiceUtility.SendActorTeamVoiceConnect(this, actor);
            }
        }

        /// <summary>
        /// In switchDemo, names come from role and skin, and unlisted skins get an empty name.
        /// Otherwise an empty name becomes the first free name from P1 to P8, and stays unchanged
        /// if all eight are taken. A given name gets the input id appended for inputs above 0, then
        /// (1), (2) and so on while it is taken, up to (10), which is kept even if still taken.
        /// Example: "Bee" on input 1 becomes "Bee(1)", or "Bee(1)(1)" if that exists.
        /// </summary>
        public void AssignNickname(Player player, string nickname)
        {
            if (gameConfiguration.gameParams.switchDemo)
            {
                string nick = "";
                if (player.IsQueen)
                {
                    nick = "Queen";
                }
                else
                {
                    switch (player.entitySkin)
                    {
                        case Entity.EntitySkin.Stripes:
                        nick = "Stripes";
                        break;

                        case Entity.EntitySkin.Skull:
                        nick = "Skull";
                        break;

                        case Entity.EntitySkin.Bandolier:
                        if (gameState.teams[player.team.Index()].blackTeam)
                        {
                            nick = "Abs";
                        }
                        else
                        {
                            nick = "Mr. X";
                        }
                        break;
                    }
                }

                player.nickname = nick;
            }
            else
            {
                if (nickname == null || nickname.Length == 0)
                {
                    string assignNickname = null;
                    for (int i = 0; i < 8; i++)
                    {
                        assignNickname = "P" + (i + 1);
                        bool available = true;

                        for (int j = 0; j < gameState.playerCount; j++)
                        {
                            if (gameState.players[j].nickname == assignNickname)
                            {
                                available = false;
                                break;
                            }
                        }

                        if (available)
                        {
                            player.nickname = assignNickname;
                            break;
                        }
                    }
                }
                else
                {
                    bool requiresAppend = false;
                    string newNickname = nickname;
                    string appendedNickname = nickname;

                    int appendCount = 0;

                    if (player.inputID > 0)
                    {
                        newNickname = newNickname + "(" + player.inputID + ")";
                        appendedNickname = newNickname;
                    }

                    do
                    {
                        // check for duplicate nicknames
                        bool isDuplicate = false;
                        for (int i = 0; i < gameState.playerCount; i++)
                        {
                            if (gameState.players[i].nickname == newNickname)
                            {
                                isDuplicate = true;
                                break;
                            }
                        }

                        // append a number if it's a duplicate
                        if (isDuplicate && appendCount < 10)
                        {
                            appendCount++;
                            newNickname = appendedNickname + "(" + appendCount + ")";
                        }
                        // cut off when we hit the append order - there are more clever ways to do this... this is a crazy edge case
                        else
                        {
                            requiresAppend = true;
                        }
                    } while (!requiresAppend);

                    player.nickname = newNickname;
                }
            }
        }

        /// <summary>
        /// Removes the actor's players and then the actor itself, stepping the loop index back
        /// after each removal so the same index is read again. The game shuts down if the owner
        /// leaves. Reservations with this actor number are removed even when the actor was unknown.
        /// </summary>
        public void RemoveActor(int actorNr, bool allowReconnect)
        {
            Actor actor = gameState.GetActor(actorNr);
            if (actor != null)
            {
                for (int i = 0; i < gameState.playerCount; i++)
                {
                    Player player = gameState.players[i];
                    if (player.actorNr == actorNr)
                    {
                        RemovePlayer(player, allowReconnect);
                        i--;
                    }
                }

                gameState.RemoveActorByActorIndex(actor.actorIndex);

                if (actorNr == ownerActorNr)
                {
                    logger.Debug("Owner Actor " + ownerActorNr + " disconnected. Shutting down game");
                    Shutdown();
                }
            }
            RemoveReservedPlayersByActorNr(actorNr, allowReconnect);
        }

        /// <summary>
        /// Tears one player down in order: lobby bookkeeping, the stats drop (skipped in
        /// PostMatch), entity removal and AI cleanup. The reservation is removed next, which may
        /// shut the game down or end a ranked match, and the game-state entry goes last.
        /// </summary>
        public void RemovePlayer(Player player, bool allowReconnect = false)
        {
            if (gameState.gameMode == GameState.GameMode.CustomMatchLobby)
            {
                CustomMatchLobbyGameMode.RemovePlayer(this, player);
            }

            // only drop score if the game is still in progress
            if (gameState.gameMode != GameState.GameMode.PostMatch)
            {
                statTracker.DropPlayer(player.actorNr, player.inputID, gameState.serverTime);
            }
            Entity entity = gameState.GetEntityByActorNr(player.actorNr, player.inputID);
            if (entity != null)
            {
                RemoveEntity(entity.id, now: true);
            }
            if (player.aiControlled)
            {
                aiManager.RemoveAIPlayer(this, player);
            }
            RemoveReservedPlayer(player.playerId, allowReconnect);
            gameState.RemovePlayer(player.playerIndex);
        }

        public void RemovePlayer(int actorNr, int inputId)
        {
            Player player = gameState.GetPlayer(actorNr, inputId);
            if (player != null)
            {
                RemovePlayer(player);
            }
        }

        /// <summary>
        /// Returns {red, blue}; players without a team are not counted.
        /// </summary>
        public int[] GetTeamPlayerCounts()
        {
            int red = 0;
            int blue = 0;

            for (int i = 0; i < gameState.playerCount; i++)
            {
                Player player = gameState.players[i];
                if (player.team == Team.Red)
                {
                    red++;
                }
                else if (player.team == Team.Blue)
                {
                    blue++;
                }
            }

            return new int[] {red, blue};
        }

        /// <summary>
        /// Ranked matches backfill only while waiting for connections, and unranked ones also
        /// during Match, NextLevel and PostMatch. Other match types never backfill.
        /// </summary>
        public bool ShouldBackfillPlayerConnections()
        {
            bool shouldBackfill = false;
            if (IsRankedMatch())
            {
                shouldBackfill = gameState.gameMode == GameState.GameMode.WaitingForConnections;
            }
            else if (IsUnrankedMatch())
            {
                shouldBackfill = gameState.gameMode == GameState.GameMode.WaitingForConnections ||
                                 gameState.gameMode == GameState.GameMode.PostMatch ||
                                 gameState.gameMode == GameState.GameMode.Match ||
                                 gameState.gameMode == GameState.GameMode.NextLevel;
            }
            return shouldBackfill;
        }

        /// Only used when matchmaker is building a match
        public bool AcceptingPlayerConnections()
        {
            bool shouldAccept = true;
            if (IsMatchmakerMatch())
            {
                shouldAccept = gameState.gameMode == GameState.GameMode.WaitingForConnections ||
                               gameState.gameMode == GameState.GameMode.PostMatch ||
                               gameState.gameMode == GameState.GameMode.Match ||
                               gameState.gameMode == GameState.GameMode.NextLevel ||
                               gameState.gameMode == GameState.GameMode.CustomMatchLobby;
            }
            return shouldAccept;
        }

        /// <summary>
        /// Clears and re-deals the teams of players who are neither spectators nor in a party,
        /// taking them in random order. It alternates Red and Blue, switching to the other team
        /// when one has no room left. Example: with room {2, 1} for three players the order is Red,
        /// Blue, Red. Queens are reassigned afterwards.
        /// </summary>
        internal void ShuffleTeams()
        {
            List<Player> players = new List<Player>();
            for (int i = 0; i < gameState.playerCount; i++)
            {
                Player player = gameState.players[i];
                if (!player.isSpectator && !player.inParty)
                {
                    player.team = Team.Color.None;
                    players.Add(player);
                }
            }
            int blueCount = gameState.NumberOfPlayersOnTeam(Team.Color.Blue);
            int redCount = gameState.NumberOfPlayersOnTeam(Team.Color.Red);
            int maximumPlayers = gameState.NumberOfPlayers() / 2;
            // Remaining places per team equal half the player count minus the members already
            // fixed there (party members and spectators keep their team). For example, 8 players
            // with 1 Blue party member give {4, 3}. Index 0 is Red and index 1 is Blue, matching
            // teamsToAssign.
            int[] numberOfPlayersOnTeam = {maximumPlayers - redCount, maximumPlayers - blueCount};
            int[] teamsToAssign = {(int)Team.Color.Red, (int)Team.Color.Blue};

            int count = players.Count;
            for (int i = 0; i < count; i++)
            {
                int playerIndex = random.Next(players.Count);
                Player player = players[playerIndex];

                int r = i % 2;
                if (numberOfPlayersOnTeam[r] <= 0)
                {
                    r = (i + 1) % 2;
                }
                Team.Color assignTeam = (Team.Color)teamsToAssign[r];

                player.team = assignTeam;
                numberOfPlayersOnTeam[r]--;
                players.RemoveAt(playerIndex);
            }

            AssignQueens();
        }

        /// <summary>
        /// Teams can be evened when the player count is even and neither team already holds four
        /// party members, since MakeTeamsEven never moves those.
        /// </summary>
        internal bool CanEvenTeams()
        {
            bool can = false;
            if (gameState.NumberOfPlayers() % 2 == 0)
            {
                int bluePlayerCount = 0;
                int redPlayerCount = 0;
                for (int i = 0; i < gameState.playerCount; i++)
                {
                    Player player = gameState.players[i];
                    if (!player.isSpectator && player.inParty)
                    {
                        if (player.team == Team.Color.Blue)
                        {
                            bluePlayerCount++;
                        }
                        else if (player.team == Team.Color.Red)
                        {
                            redPlayerCount++;
                        }
                    }
                }

                int blueOpenSlots = 4 - bluePlayerCount;
                int redOpenSlots = 4 - redPlayerCount;
                can = blueOpenSlots > 0 && redOpenSlots > 0;
            }
            return can;
        }

        /// <summary>
        /// Moves players who are neither spectators nor in a party onto the smaller team until it
        /// holds half the players. Example: 6 players split 2 Blue and 4 Red move one player to
        /// Blue. Backfill is cancelled first, and queens are reassigned at the end.
        /// </summary>
        internal void MakeTeamsEven()
        {
            if (CanEvenTeams())
            {
                CancelBackfillPlayerConnections();
                int blueCount = gameState.NumberOfPlayersOnTeam(Team.Color.Blue);
                int redCount = gameState.NumberOfPlayersOnTeam(Team.Color.Red);
                int maximumPlayersOnTeam = gameState.NumberOfPlayers() / 2;
                int numberToMove = 0;
                Team.Color teamToMove = Team.Color.None;
                if (blueCount < redCount)
                {
                    teamToMove = Team.Color.Blue;
                    numberToMove = maximumPlayersOnTeam - blueCount;
                }
                else if (redCount < blueCount)
                {
                    teamToMove = Team.Color.Red;
                    numberToMove = maximumPlayersOnTeam - redCount;
                }

                if (teamToMove != Team.Color.None)
                {
                    int numberMoved = 0;

                    for (int i = 0; i < gameState.playerCount; i++)
                    {
                        Player player = gameState.players[i];
                        if (!player.isSpectator && !player.inParty)
                        {
                            if (player.team != teamToMove)
                            {
                                player.team = teamToMove;
                                numberMoved++;
                                if (numberMoved == numberToMove)
                                {
                                    break;
                                }
                            }
                        }
                    }
                }

                AssignQueens();
            }
        }

        /// <summary>
        /// Sets the removal time that EntityThink checks each frame; serverTime 20 and 0.25 seconds
        /// give 20.25.
        /// </summary>
        internal void RemoveEntityAfterSeconds(Entity entity, float seconds)
        {
            entity.serverTimeToRemove = gameState.serverTime + seconds;
        }

        /// <summary>
        /// Moves a player who is not yet ready to the other team, and a player without a team goes
        /// to Red. The move is refused if that team already has 4 players, and a queen becomes a
        /// runner when switching.
        /// </summary>
        internal void SwitchTeam(int actorNr, int inputID)
        {
            Player player = gameState.GetPlayer(actorNr, inputID);
            Team.Color team = (player != null && player.team == Team.Color.Red) ? Team.Color.Blue : Team.Color.Red;
            int[]counts = GetTeamPlayerCounts();

            if (player == null || player.ready) return;
            if (counts[team.Index()] > 3) return;
            if (player.IsQueen)
            {
                player.type = Entity.EntityType.Runner;
            }
            player.team = team;
        }

        /// <summary>
        /// Toggles a player who is not yet ready between queen and runner; becoming queen requires
        /// that no teammate is already queen.
        /// </summary>
        internal void SwitchPlayerType(int actorNr, int inputID)
        {
            Player player = gameState.GetPlayer(actorNr, inputID);

            if (player == null || player.ready) return;

            if (player.IsQueen)
            {
                player.type = Entity.EntityType.Runner;
            }
            else
            {
                var teamMates = gameState.GetTeammates(player);
                Player currentQueenPlayer = teamMates.Where(x => x.type == Entity.EntityType.Queen).FirstOrDefault();
                if (currentQueenPlayer == null)
                {
                    player.type = Entity.EntityType.Queen;
                }
            }
        }


        /// <summary>
        /// Creates the entity for a player, assigning the player first if unknown; spectators are
        /// returned unchanged. Queen or runner follows the player's stored type, and Match and
        /// Tutorial modes run the respawn flow. Tutorials may turn the new entity into a warrior
        /// from the level's spawnAs text. Returns null only when assignment fails.
        /// </summary>
        internal Player SpawnPlayer(int actorNr, int inputID, bool skipSpawn = false, bool makeInvincible = true)
        {
            Player player = gameState.GetPlayer(actorNr, inputID);
            if (player == null || !player.isSpectator) // spectators can't be spawned
            {
                // assign player to players already in the match
                if (player == null)
                {
                    AssignPlayers(actorNr, new int[] { inputID });
                    player = gameState.GetPlayer(actorNr, inputID);
                    if (player == null)
                    {
                        return null;
                    }
                }

                // Tutorials allow exactly one human player and set which classes that player may
                // use.
                if (gameState.gameMode == GameState.GameMode.Tutorial)
                {
                    platform.Assert(gameState.NumberOfHumanMatchPlayers() == 1, "Only one player allowed in tutorial");
                    gameState.SetAvailablePlayerClass(player);
                }

                Entity entity;
                // Whether the player spawns as queen or runner follows the player's stored type. A
                // player that could not be assigned gets no entity.
                if (player != null && player.IsQueen)
                {
                    entity = AddQueenEntity(actorNr, inputID, player.team);
                }
                else
                {
                    entity = AddRunnerEntity(actorNr, inputID, player.team);
                }
                entity.isPlayerControlled = true;
                // Stamped with the server tick so PlayerThink ignores input from before this
                // spawn.
                entity.simTickSpawned = GetServerActor().simTick;

                switch (gameState.gameMode)
                {
                    case GameState.GameMode.TeamSelectionGallery:
                        break;

                    case GameState.GameMode.Match:
                    case GameState.GameMode.Tutorial:
                    MatchGameMode.RespawnPlayer(this, entity, 0.0f, skipSpawn, makeInvincible);
                    break;
                }

                if (gameState.gameMode == GameState.GameMode.Tutorial)
                {
                    skipSpawn = true;
                    TutorialLevel level1 = gameState.tutorialLevel;

                    if (!level1.spawnAs.IsNullOrWhitespace())
                    {
                        // Compared in lower case; values that match none of the four leave the
                        // entity as spawned.
                        string spawn = level1.spawnAs.ToLower();                        

                        if (spawn == "sword")
                        {
                            ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.Type.Sword);
                        }

                        if (spawn == "morningstar")
                        {
                            ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.Type.MorningStar);
                        }

                        if (spawn == "lance")
                        {
                            ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.Type.Lance);
                        }
                        if (spawn == "laser")
                        {
                            ChangeEntityType(entity, Entity.EntityType.Warrior, Attack.Type.Laser);
                        }
                    }
                }

                return player;
            }
            else
            {
                return player;
            }
        }

        /// <summary>
        /// Creates an AI entity for the team and respawns it at once, invincible and without
        /// skipping the spawn.
        /// </summary>
        internal Entity SpawnAIPlayer(Team.Color teamColor)
        {
            Entity entity = aiManager.CreateAIEntity(this, teamColor);
            MatchGameMode.RespawnPlayer(this, entity, 0.0f, false, true);
            return entity;
        }

        internal Entity SpawnAIPlayer(Player player)
        {
            Entity entity = aiManager.CreateAIEntity(this, player);
            MatchGameMode.RespawnPlayer(this, entity, 0.0f, false, true);
            return entity;
        }

        /// <summary>
        /// Tutorial only. Spawns AI players at map spawn points marked ai, with conditions built
        /// from each point's objective, and a Stationary objective makes the agent idle. A team
        /// gets at most one AI queen but one AI runner per marked runner point. Finding an AI
        /// player already on the team being visited ends the whole method, so later teams are
        /// skipped too.
        /// </summary>
        internal void SpawnAIPlayers()
        {
            if (gameState.inTutorial)
            {
                for (int i = 0; i < gameState.teams.Length; ++i)
                {
                    Team team = gameState.teams[i];

                    // if there is already an AI player on that team, don't add AIs
                    for (int j = 0; j < gameState.playerCount; j++)
                    {
                        Player player = gameState.players[j];
                        if (player.team == team.color && player.aiControlled)
                        {
                            return;
                        }
                    }

                    foreach (SpawnLocation loc in team.queenSpawnLocations)
                    {
                        if (loc.ai)
                        {
                            Entity entity = SpawnAIPlayer(team.color);
                            // The entity's inputID indexes the agent, which is cast to
                            // HeuristicAgent.Agent here.
                            AI.HeuristicAgent.Agent agent = (AI.HeuristicAgent.Agent)aiManager.aiAgents[entity.inputID];
                            agent.queenConditions = new AI.HeuristicAgent.QueenConditions(loc.aiObjective, aiManager.random);
                            if (loc.aiObjective == AIObjective.Type.Stationary)
                            {
                                agent.idle = true;
                            }
                            break;
                        }
                    }

                    foreach (SpawnLocation loc in team.runnerSpawnLocations)
                    {
                        if (loc.ai)
                        {
                            Entity entity = SpawnAIPlayer(team.color);
                            AI.HeuristicAgent.Agent agent = (AI.HeuristicAgent.Agent)aiManager.aiAgents[entity.inputID];
                            agent.runnerConditions = new AI.HeuristicAgent.RunnerConditions(loc.aiObjective, aiManager.random);
                            agent.warriorConditions = new AI.HeuristicAgent.WarriorConditions(loc.aiObjective, aiManager.random);
                            if (loc.aiObjective == AIObjective.Type.Stationary)
                            {
                                agent.idle = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Places an entity at its team's spawn. Red faces right when the hive opens left,
        /// otherwise Blue does, and other entities keep their facing. Queens use the spawn chosen
        /// by the other team's queen kills, two units above it. Unless skipSpawn is set, the linked
        /// QueenSpawn entity copies the queen's spawn times. Runners take the team's next runner
        /// spawn and are either grounded there or simply placed.
        /// </summary>
        internal void WarpPlayerToSpawn(Entity entity, bool grounded, bool skipSpawn)
        {
            Team team = gameState.teams[entity.teamColor.Index()];

            entity.isGrounded = grounded;
            
            if (gameState.level.hiveOpensLeft)
            {
                if (team.color == Team.Red)
                {
                    entity.facingRight = true;
                }
            }
            else if (team.color == Team.Blue)
            {
                entity.facingRight = true;
            }

            SpawnLocation spawnLocation;
            if (entity.isQueen)
            {
                int otherTeamQueenKills = gameState.teams[team.color.OtherTeamIndex()].queenKills;
                spawnLocation = team.CurrentQueenSpawn(otherTeamQueenKills);

                if (skipSpawn)
                {
                    // this is used when debug or tutorial is forcing a queen role change - don't spawn at the queen entrance
                    Math.Vector2 skipSpawnPos = new Math.Vector2(spawnLocation.pos.x, spawnLocation.pos.y + 2f);
                    Simulation.ChangeEntityPosition(this, entity, skipSpawnPos);
                    return;
                }
                else
                {
                    Entity queenSpawn = gameState.GetEntityByEntityID(spawnLocation.entityId);
                    queenSpawn.startSpawnTime = entity.startSpawnTime;
                    queenSpawn.respawnTime = entity.respawnTime;
                }

                Math.Vector2 spawnPos = new Math.Vector2(spawnLocation.pos.x, spawnLocation.pos.y + 2f);
                Simulation.ChangeEntityPosition(this, entity, spawnPos);
            }
            else
            {
                spawnLocation = team.NextRunnerSpawn(this, entity);
                if (grounded)
                {
                    Simulation.GroundEntity(this, entity, spawnLocation.pos);
                }
                else
                {
                    Simulation.ChangeEntityPosition(this, entity, spawnLocation.pos);
                }
            }
        }

        /// <summary>
        /// Records the result both in the match state and in the current stats game.
        /// </summary>
        internal void SetEndGameState(GameState.WinCondition winCondition, Team.Color team)
        {
            gameState.matchState.endGameState.winCondition = winCondition;
            gameState.matchState.endGameState.team = team;
            statTracker.currentGame.winCondition = winCondition;
        }

        internal void ResetMatchState()
        {
            gameState.matchState = GameState.MatchState.Create();
        }
        /// <summary>
        /// Sets the matchmaker flag before SetMatchType, so IsMatchmakerMatch already holds while
        /// the new mode starts.
        /// </summary>
        public void SetMatchmakerMatchType(MatchType matchType)
        {
            isMatchmakerMatch = true;
            SetMatchType(matchType);
        }
        /// <summary>
        /// Lobby match types go to the custom lobby on level 1001 and other types wait for
        /// connections; the tracker's match type is updated last.
        /// </summary>
        public void SetMatchType(MatchType matchType)
        {
            gameState.matchType = matchType;
            if (IsLobbyMatch())
            {
                StartCustomMatchLobby();
            }
            else
            {
                StartWaitingForConnections();
            }
            statTracker.matchType = matchType;
        }

        public bool IsLobbyMatch()
        {
            return gameState.IsLobbyMatch();
        }

        public bool IsMatchmakerMatch()
        {
            return isMatchmakerMatch;
        }

        public bool IsRankedMatch()
        {
            return gameState.matchType == MatchType.Ranked;
        }

        public bool IsUnrankedMatch()
        {
            return gameState.matchType == MatchType.Unranked;
        }

        public bool IsCustomMatch()
        {
            return gameState.matchType == MatchType.Custom;
        }

        public bool IsLocalMatch()
        {
            return gameState.matchType == MatchType.Local;
        }


        /// <summary>
        /// Server only. Stops any debug recording or playback.
        /// </summary>
        public void Destroy()
        {
            if (!isClient)
            {
                if (debugGameRecorder.isRecording)
                {
                    debugGameRecorder.StopRecording();
                }
                if (debugGameRecorder.isPlaying)
                {
                    debugGameRecorder.StopPlayback(this);
                }
            }
        }

        // mapping of engine update and render functions
        public void Shutdown()
        {
            platform.Shutdown();
        }

        // shared between the platform dependent implementation
        public static GameConfiguration LoadGameConfiguration(IPlatform platform)
        {
            return gameConfiguration = GameConfigurationSerializer.DeserializeFromResource(platform, "GameConfiguration.json");
        }

        /// <summary>
        /// Installs a configuration for the whole process, since gameConfiguration is static. It
        /// then initializes attacks and pushes each section to its brain and to Upgrade. Runs at
        /// construction, after ResetForRecording, and for server or client configuration updates.
        /// </summary>
        public void UpdateGameConfiguration(GameConfiguration parameters)
        {
            logger.Debug("Updating game configuration");
            gameConfiguration = parameters;

            gameConfiguration.InitializeAttacks();
            RunnerBrain.UpdateParameters(parameters.runner);
            SnailBrain.UpdateParameters(this, parameters.snail);
            WarriorBrain.UpdateParameters(parameters.warrior);
            QueenBrain.UpdateParameters(parameters.queen);
            BerryBrain.UpdateParameters(parameters.berry);
            LaserShotBrain.UpdateParameters(parameters.laserShot);
            KFP3ShotBrain.UpdateParameters(parameters.kfp3Shot);

            Upgrade.UpdateConfig(parameters.upgrades);
        }
    }
}

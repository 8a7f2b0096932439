/*
 * Drives server-side AI players. It creates AI players and their entities, gives each one a reused
 * or new input ID and a shuffled name, and builds the run and fly navigation graphs. Each tick it
 * turns an agent's chosen action index into an InputCommand. Update walks the players, and for
 * each AI-controlled one that has an entity, TickAIPlayer stores the entity, dT and a fresh
 * command in fields that CreateInputCommand and ProcessInput then read, so those calls depend on
 * that order. The collected commands are packed into server commands and handed to the game in one
 * batch per tick, while Heuristics and NumberEntity supply scoring and target records to the
 * agents.
 */
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using System.Collections.Generic;
using System.Linq;

namespace GameLogic.AI {
    public class AIManager {

        // adds up to 8 ai bees to default game
        internal const int MaxAIPlayers = 8;

        /// <summary>
        /// Number of live AI players, and also the next input ID when no freed ID is waiting, so
        /// RemoveAIPlayer must lower it whenever an ID goes back to the pool.
        /// </summary>
        internal int aiPlayerCount;
        internal System.Random random;
        /// <summary>
        /// Reused buffer that PackInputCommands fills; it is cleared before each send.
        /// </summary>
        private List<ServerCommand> serverCommands = new List<ServerCommand>();
        /// <summary>
        /// Commands gathered during one Update; cleared at the start of Update and again after
        /// sending.
        /// </summary>
        private List<InputCommand> inputCommands = new List<InputCommand>(1);
        /// <summary>
        /// Per-tick scratch state: TickAIPlayer sets command, entity and dT for the entity being
        /// ticked, and CreateInputCommand, ProcessInput and IntegerToInputCommand read them, so
        /// they describe only the entity currently being ticked.
        /// </summary>
        internal InputCommand command;
        internal Entity entity;
        public float dT;
        /// <summary>
        /// Distance scoring function chosen by name in Initialize; it is null if the configured
        /// name is not recognised.
        /// </summary>
        internal HeuristicFunction heuristic;
        /// <summary>
        /// Shuffled names, indexed by input ID when a player is created.
        /// </summary>
        private List<string> aiNames;
        public NavigationalGraph runGraph;
        public NavigationalGraph flyGraph;
        /// <summary>
        /// Agents keyed by entity input ID, filled in CreateAIEntity and removed by RemoveAIEntity
        /// and Reset.
        /// </summary>
        public Dictionary<int, AgentInterface> aiAgents;
        /// <summary>
        /// Per-team target and previous-location records, each inner dictionary keyed by input ID;
        /// Blue and Red get inner dictionaries at construction, so lookups by those colors need no
        /// presence check.
        /// </summary>
        public Dictionary<Team.Color, Dictionary<int, NumberEntity>> targetLocations;
        public Dictionary<Team.Color, Dictionary<int, NumberEntity>> prevLocations;
        public Vector2 debugFollowPosition;
    
        public class Memory {
            public Memory() {

            }
        }

        /// <summary>
        /// Input IDs released by removed AI players, reused last-in first-out before new IDs are
        /// issued.
        /// </summary>
        private List<int> freeInputIds;

        /// <summary>
        /// Passed to both navigation graphs in Initialize; Memory holds no fields here.
        /// </summary>
        private Memory memory;

        /// <summary>
        /// Only Blue and Red get inner dictionaries, and CreateAIEntity indexes them by
        /// entity.teamColor, so AI entities are expected to be on one of those two teams.
        /// </summary>
        internal AIManager() {
            aiPlayerCount = 0;
            random = new System.Random();
            aiAgents = new Dictionary<int, AgentInterface>();
            targetLocations = new Dictionary<Team.Color, Dictionary<int, NumberEntity>>();
            targetLocations[Team.Color.Blue] = new Dictionary<int, NumberEntity>();
            targetLocations[Team.Color.Red] = new Dictionary<int, NumberEntity>();
            prevLocations = new Dictionary<Team.Color, Dictionary<int, NumberEntity>>();
            prevLocations[Team.Color.Blue] = new Dictionary<int, NumberEntity>();
            prevLocations[Team.Color.Red] = new Dictionary<int, NumberEntity>();
            aiNames = GetAINames();
            freeInputIds = new List<int>();
            memory = new Memory();
        }

        /// <summary>
        /// Adds a server-owned player on the given team and marks it AI-controlled and ready. The
        /// input ID both identifies the player and indexes aiNames, and the nickname doubles as
        /// playerId. aiPlayerCount is raised only after the ID is chosen, because GetNextInputID
        /// uses the old count.
        /// </summary>
        internal Player CreateAIPlayer(Game game, Team.Color teamColor) {
            int inputID = GetNextInputID();
            Player player = game.gameState.AddPlayer(Game.ServerActorNr, inputID, teamColor, true, true);
            player.aiControlled = true;
            player.ready = true;
            player.nickname = aiNames[inputID];
            player.playerId = player.nickname;
            aiPlayerCount++;
            return player;
        }

        /// <summary>
        /// Only returns the input ID to the pool and lowers the count; the entity's agent and
        /// location records are dropped separately by RemoveAIEntity.
        /// </summary>
        internal void RemoveAIPlayer(Game game, Player player) {
          game.platform.Assert(player.aiControlled, null);
          aiPlayerCount--;
          FreeInputID(player.inputID);
        }

        /// <summary>
        /// Removes the records from both teams' tables, because they are keyed only by input ID and
        /// the entity's team is not consulted.
        /// </summary>
        internal void RemoveAIEntity(Entity entity) {
            Game.staticPlatform.Assert(entity.isAIControlled, null);
            aiAgents.Remove(entity.inputID);
            targetLocations[Team.Color.Blue].Remove(entity.inputID);
            targetLocations[Team.Color.Red].Remove(entity.inputID);
            prevLocations[Team.Color.Blue].Remove(entity.inputID);
            prevLocations[Team.Color.Red].Remove(entity.inputID);
        }

        /// <summary>
        /// Must run before agents plan, since it creates the heuristic and both graphs that agents
        /// read through this manager.
        /// </summary>
        internal void Initialize(Game game) {
            // initializes heuritic
            heuristic = Heuristics.GetDistanceHeuristicFunction(Game.gameConfiguration.ai.algorithmParam.heuristicName);
            // initializes the two static graphs
            runGraph = new NavigationalGraph(game, memory);
            runGraph.InitializeRunnerGraph(game);
            flyGraph = new NavigationalGraph(game, memory);
            flyGraph.InitializeFlyingGraph(game);

        }

        /// <summary>
        /// Clears agents and location records, but keeps the graphs, names, player count and free
        /// IDs.
        /// </summary>
        internal void Reset() {
            aiAgents.Clear();
            targetLocations[Team.Color.Blue].Clear();
            targetLocations[Team.Color.Red].Clear();
            prevLocations[Team.Color.Blue].Clear();
            prevLocations[Team.Color.Red].Clear();
        }


        /// <summary>
        /// Creates the player first, then builds its entity through the overload below.
        /// </summary>
        internal Entity CreateAIEntity(Game game, Team.Color teamColor) {
            Player player = CreateAIPlayer(game, teamColor);
            return CreateAIEntity(game, player);
        }

        /// <summary>
        /// Queens get a queen entity and everyone else a runner. Both location records start at the
        /// entity's position with value 0. An agent is registered only when the configured
        /// algorithm name is heuristic, compared case-insensitively, and TickAIPlayer relies on
        /// that agent existing.
        /// </summary>
        internal Entity CreateAIEntity(Game game, Player player) {
            Entity entity = null;
            if (player.IsQueen) {
                entity = game.AddQueenEntity(player.actorNr, player.inputID, player.team);
            }
            else {
                entity = game.AddRunnerEntity(player.actorNr, player.inputID, player.team);
            }
            entity.isAIControlled = true;
            // initialize aiAgents
            prevLocations[entity.teamColor][entity.inputID] = new NumberEntity(entity, 0);
            targetLocations[entity.teamColor][entity.inputID] = new NumberEntity(entity, 0);
            string algo = Game.gameConfiguration.ai.algorithmParam.algorithmName.ToLower();
            switch (algo) {
                case ("heuristic"):
                    aiAgents[entity.inputID] = new HeuristicAgent.Agent(game, entity, this);
                    break;
            }
            return entity;
        }

        /// <summary>
        /// Per-tick entry point: ticks every AI player that currently has an entity, then sends all
        /// of their commands in one batch; players with no entity are skipped.
        /// </summary>
        internal void Update(Game game, float dT) {
            inputCommands.Clear();
            for (int i = 0; i < game.gameState.playerCount; i++) {
                Player player = game.gameState.players[i];
                if (player.aiControlled) {
                    Entity entity = game.gameState.GetEntityByActorNr(player.actorNr, player.inputID);
                    if (entity != null) {
                        TickAIPlayer(game, dT, entity);
                    }
                }
            }
            SendInputCommands(game);
        }

        /// <summary>
        /// Order matters here: entity and dT must be stored before CreateInputCommand reads them,
        /// and command must exist before ProcessInput fills it. The dictionary lookup requires an
        /// agent for this input ID, and the cast requires that agent to be a HeuristicAgent.Agent.
        /// </summary>
        private void TickAIPlayer(Game game, float dT, Entity entity) {
            if (entity != null) {
                this.entity = entity;
                this.dT = dT;
                this.command = CreateInputCommand(game);

                AgentInterface agent = aiAgents[entity.inputID];
                int action = ((GameLogic.AI.HeuristicAgent.Agent)agent).GetAction(game, entity, this);
                ProcessInput(game, action);
            }
        }

        /// <summary>
        /// Example: after IDs 0, 1 and 2 are issued and player 1 is removed, the pool holds 1 and
        /// the count is 2, so the next call returns 1 rather than 2. With an empty pool, the
        /// current count is returned.
        /// </summary>
        private int GetNextInputID() {
            int nextId;
            int numFreeIds = freeInputIds.Count;
            if (numFreeIds > 0) {
                nextId = freeInputIds[numFreeIds - 1];
                freeInputIds.RemoveAt(numFreeIds - 1);
            }
            else {
                nextId = aiPlayerCount;
            }
            return nextId;
        }

        private void FreeInputID(int inputID) {
            freeInputIds.Add(inputID);
        }

        /// <summary>
        /// Builds a blank command for the stored entity, stamped with dT and the server actor's
        /// tick, with clientSimTick one past that tick; the button fields are left for
        /// IntegerToInputCommand.
        /// </summary>
        private InputCommand CreateInputCommand(Game game) {
            InputCommand command = new InputCommand();
            Actor serverActor = game.GetServerActor();
            command.deltaTime = dT;
            command.serverSimTick = serverActor.simTick;
            command.clientSimTick = serverActor.simTick + 1;
            command.inputID = entity.inputID;
            return command;
        }

        /// <summary>
        /// Writes the action's buttons into the command CreateInputCommand made for this tick, then
        /// queues it for SendInputCommands.
        /// </summary>
        internal void ProcessInput(Game game, int action) {
            IntegerToInputCommand(action);
            inputCommands.Add(command);
        }

        /// <summary>
        /// Orders the configured names by a random key and keeps at most 8, matching MaxAIPlayers;
        /// input IDs index into this list.
        /// </summary>
        private List<string> GetAINames() {
        	var rnd = new System.Random ();
        	return Game.gameConfiguration.aiPlayerNames.names.OrderBy(ran => rnd.Next()).Take(8).ToList();
        }

        /// <summary>
        /// The batch goes to ReceiveCommandsForActor for actor 0, and the input list is cleared
        /// afterwards so the same commands are not sent twice.
        /// </summary>
        private void SendInputCommands(Game game) {
            serverCommands.Clear();
            game.ReceiveCommandsForActor(Utility.ServerCommandSerializer.PackInputCommands(inputCommands, serverCommands), 0);
            inputCommands.Clear();
        }

        /// <summary>
        /// Flags an action as not worth taking. Any horizontal or vertical component counts as
        /// useless if the position moved 0.1 or less between before and after. Reversing the
        /// previous horizontal direction is useless, and so is a zero direction. Example: action 1
        /// with before (0,0) and after (0.05,0) moved 0.05, so it returns true.
        /// </summary>
        internal bool IsUselessAction(int actionIdx, bool isGrounded, int prevActionIdx, Vector2 before, Vector2 after) {
            Vector2 action = IntegerToDirection(actionIdx, isGrounded);
            if (action.x != 0) {
                if ((before-after).magnitude <= 0.1) {
                    return true;
                }
            }
            if (action.y != 0) {
                if ((before-after).magnitude <= 0.1) {
                    return true;
                }
            }
            // Decoded as airborne, but only x is used here, and x does not depend on grounding.
            Vector2 prevAction = IntegerToDirection(prevActionIdx, false);
            if (prevAction.x != 0 && prevAction.x == (-1) * action.x) {
                return true;
            }
            // A zero direction can only come from grounded decoding, because airborne decoding
            // turns a zero y into -1.
            if (action.x == 0 && action.y == 0) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Dive wins over everything. With y of 0, positive x gives 1 (7 with attack), negative x
        /// gives 2 (8 with attack), and zero x gives 3 only with attack. With positive y, x gives 4
        /// or 5 (10 or 11 with attack), and zero x gives 3. Anything else, including negative y
        /// without dive, gives 0. Example: (-1, 1) with attack gives 11.
        /// </summary>
        internal int DirectionToInteger(Vector2 direction, bool attack, bool dive) {
            if (dive) {
                return 9;
            } else if (direction.y == 0) {
                if (direction.x > 0) {
                    if (attack) {
                        return 7;
                    }
                    return 1; 
                } else if (direction.x < 0) {
                    if (attack) {
                        return 8;
                    }
                    return 2;
                } else if (attack) {
                    return 3;                    
                }
            } else if (direction.y > 0) {
                if (direction.x > 0) {
                    if (attack) {
                        return 10;
                    }
                    return 4;
                } else if (direction.x < 0) {
                    if (attack) {
                        return 11;
                    }
                    return 5;
                }else{
                    return 3;
                }
            }
            return 0;
        }

        /// <summary>
        /// Maps an action index to a unit-step direction: right and left are ±1 in x, and flapping
        /// adds +1 in y. While airborne, any index without an upward part gets y of -1, so index 1
        /// airborne gives (1, -1), while indices 0, 6 and 9 grounded give (0, 0).
        /// </summary>
        internal Vector2 IntegerToDirection(int actionIndex, bool isGrounded) {
            Vector2 action = new Vector2();
            switch (actionIndex) {
                case 1:
                    action.x = 1;
                    break;
                case 2:
                    action.x = -1;
                    break;
                case 3:
                    action.y = 1;
                    break;
                case 4:
                    action.x = 1;
                    action.y = 1;
                    break;
                case 5:
                    action.x = -1;
                    action.y = 1;
                    break;
                case 7:
                    action.x = 1;
                    break;
                case 8:
                    action.x = -1;
                    break;
                case 10:
                    action.x = 1;
                    action.y = 1;
                    break;
                case 11:
                    action.x = -1;
                    action.y = 1;
                    break;
                case 9:
                    if (!isGrounded) {
                        action.y = -1;
                    }
                    break;
            }
            if (action.y == 0 && !isGrounded) {
                action.y = -1;
            }
            return action;
        }

        internal Vector2 GetNearestMapTile(Vector2 pos) {
            // should never be used
            return new Vector2();
        }

        internal double GetSurroundingValue(Vector2 pos) {
            // should never be used
            return 0;
        }

        /// <summary>
        /// Clears every button and analog value first, so only the chosen index's buttons end up
        /// set; indices outside 0 to 11 leave the command fully idle.
        /// </summary>
        private void IntegerToInputCommand(int actionIndex) {
            command.right = false;
            command.left = false;
            command.action = false;
            command.secondaryAction = false;
            command.down = false;
            command.leftAnalogX = 0;
            command.leftAnalogY = 0;
            switch (actionIndex) {
                case 0:
                    // nothing
                    break;
                case 1:
                    // right
                    command.right = true;
                    break;
                case 2:
                    // left
                    command.left = true;
                    break;
                case 3:
                    // flap
                    command.action = true;
                    break;
                case 4:
                    // flap + right
                    command.action = true;
                    command.right = true;
                    break;
                case 5:
                    // flap + left
                    command.action = true;
                    command.left = true;
                    break;
                case 6:
                    // jumpSpecial
                    command.secondaryAction = true;
                    break;
                case 7:
                    // jumpSpecial + right
                    command.secondaryAction = true;
                    command.right = true;
                    break;
                case 8:
                    // jumpSpecial + left
                    command.secondaryAction = true;
                    command.left = true;
                    break;
                case 9:
                    // dive
                    command.down = true;
                    break;
                case 10:
                    // attack + right
                    command.action = true;
                    command.right = true;
                    command.secondaryAction = true;
                    break;
                case 11:
                    // attack + left
                    command.action = true;
                    command.left = true;
                    command.secondaryAction = true;
                    break;
            }
        }
    }

    public static class Heuristics {

        /// <summary>
        /// Scores closeness as (max - dist) / max, where max is the screen diagonal, so a target at
        /// the entity's own position scores 1; a missing entity scores 0. Example: a 16 by 9 screen
        /// has a diagonal of about 18.36, so a distance of 3, which is under half the height,
        /// scores about 0.84.
        /// </summary>
        public static double EcludianDistanceHeuristic(AIManager manager, Game game, uint entityId, Vector2 targetPos) {
            Entity entity = game.gameState.GetEntityByEntityID(entityId);
            if (entity == null) {
                return 0;
            }
            double max = game.world.screenBounds.dim.magnitude;
            double dist = (entity.pos - targetPos).magnitude;
            // When the target is more than half the screen height away, the straight distance is
            // replaced by the entity's distance to a screen edge: to the low edge when its
            // coordinate lies in the first quarter of the screen, otherwise to the high edge.
            if (dist > game.world.screenBounds.dim.y/2) {
                if (System.Math.Abs(entity.pos.x - targetPos.x) < 0) {
                    if (entity.pos.x < game.world.screenBounds.dim.x / 4) {
                        dist = entity.pos.x;
                    } else {
                        dist = (game.world.screenBounds.dim.x - entity.pos.x);
                    }                    
                } else {
                    if (entity.pos.y < game.world.screenBounds.dim.y / 4) {
                        dist = entity.pos.y;
                    }
                    else {
                        dist = (game.world.screenBounds.dim.y - entity.pos.y);
                    }
                }
            }
            return (max - dist)/max;
        }

        /// <summary>
        /// Returns 1 when the goal is already met and 0 otherwise. Transform counts as met for a
        /// warrior or warp entity, or when the entity no longer resolves; GetBerry counts as met
        /// when the entity holds a berry.
        /// </summary>
        public static double GoalHeuristic(AIManager manager, Game game, uint entityId, GoalType goal) {
            Entity entity = game.gameState.GetEntityByEntityID(entityId);
            if (goal == GoalType.Transform) {
                if (entity == null || (entity.isWarrior || entity.isWarp)) {
                    return 1;
                }
            }
            if (goal == GoalType.GetBerry) {
                if (entity != null && entity.isHoldingBerry) {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Matches names case-insensitively; only upgradesoldierheuristic is known, and any other
        /// name gives null.
        /// </summary>
        public static HeuristicFunction GetDistanceHeuristicFunction(string heuristicName) {
            switch (heuristicName.ToLower()) {
                case "upgradesoldierheuristic":
                    return EcludianDistanceHeuristic;
            }
            return null;
        }
    }

    /// <summary>
    /// Pairs an optional entity or a fixed position with a score, where valid marks whether the
    /// record holds a target. Being a struct, it is copied on assignment, so SetEntity or Clear
    /// must be applied to the stored value, not to a copy.
    /// </summary>
    public struct NumberEntity {

        /// <summary>
        /// The position is taken from the entity once, here and in SetEntity, and does not follow
        /// the entity afterwards.
        /// </summary>
        public NumberEntity(Entity e = null, double v = 0) {
            value = v;
            entity = e;
            pos = CalculatePosition(e);
            valid = true;
        }

        public NumberEntity(Vector2 pos) {
            entity = null;
            this.pos = pos;
            value = 0;
            valid = true;
        }

        public void SetEntity(Entity entity) {
            this.entity = entity;
            pos = CalculatePosition(entity);
            valid = true;
        }

        public void Clear() {
            value = 0;
            pos = Vector2.zero;
            entity = null;
            valid = false;
        }

        public bool EqualToEntity(uint entityId) {
            return (entity != null && entity.id == entityId);
        }

        /// <summary>
        /// For a struct, new with no arguments zero-initializes instead of calling the
        /// optional-parameter constructor, so Empty has valid false and a null entity, like a
        /// cleared record.
        /// </summary>
        public static NumberEntity Empty {
            get {
                return new NumberEntity();
            }
        }

        /// <summary>
        /// Returns the x-center of the collider on its min edge, or zero when there is no entity.
        /// Example: min (2, 3) and width 1 give (2.5, 3).
        /// </summary>
        private static Vector2 CalculatePosition(Entity entity) {
            Vector2 p;
            if (entity == null) {
                p = Vector2.zero;
            }
            else {
                p = entity.colliderRect.min;
                p.x += entity.colliderRect.width / 2;
            }
            return p;
        }

        public double value;
        public Vector2 pos;
        public Entity entity;
        public bool valid;
    }
}

/*
 * Owns the AI-controlled players: it builds a blackboard shared by the pathfinder, planner and
 * movement controller, creates AI players and entities, and each tick runs planning and then
 * movement for one AI entity. Game events feed it through the Cache and Remove methods, which
 * record berry stacks, open and closed berry deposits per team, and the snail, its platform, gates
 * and rider on the blackboard for the planner to read. ResetAIState and ClearAIGoal wipe the
 * per-input-ID state kept for an entity.
 */
using GameLogic.Math;
using GameLogic.Utility;
using System;
using System.Collections.Generic;
using static GameLogic.Simulation;

namespace GameLogic.zzzAIOld
{
    /// <summary>
    /// Each AIManager has its own blackboard, but the Random instance is static and shared by all
    /// of them.
    /// </summary>
    public class AIManager
    {
        internal Blackboard blackboard;
        /// <summary>
        /// Matches the eight slots in the blackboard's per-input-ID arrays.
        /// </summary>
        internal const int MaxAIPlayers = 8;
        public static Random random = new Random();

        Pathfinder pathfinder;
        MovementController movementController;
        Planner planner;

        internal AIManager(Pathfinder pathfinder)
        {
            blackboard = new Blackboard();

            this.pathfinder = pathfinder;
            // The pathfinder is handed this blackboard here, so it and the planner and movement
            // controller built below all read and write the same state.
            pathfinder.blackboard = blackboard;

            planner = new Planner(blackboard, pathfinder, random);
            movementController = new MovementController(blackboard, pathfinder);
        }

        /// <summary>
        /// When no player is given, a new server-owned player is added whose input ID is the
        /// current AI player count, so the first AI gets 0, the second 1, and so on.
        /// </summary>
        internal Entity CreateAIEntity(Game game, Player player = null)
        {
            if (player == null)
            {
                player = game.gameState.AddPlayer(Game.ServerActorNr, blackboard.aiPlayerCount, game.TeamToAssignPlayer(1), true, true);
            }

            player.aiControlled = true;
            player.ready = true;
            // The count goes up even when a player was passed in, so later generated input IDs
            // skip past it.
            blackboard.aiPlayerCount++;

            Entity entity = game.AddRunnerEntity(player.actorNr, player.inputID, player.team);
            entity.isAIControlled = true;

            // Registered under the entity's team index; the blackboard only has lists for Red and
            // Blue.
            blackboard.aiEntityIDs[entity.teamColor.Index()].Add(entity.id);

            return entity;
        }

        /// <summary>
        /// Sends every AI-controlled player's entity toward endPos through the planner.
        /// </summary>
        internal void DEBUGSetAIDestination(GameState gameState, Vector2 endPos)
        {
            for (int i = 0; i < gameState.playerCount; i++)
            {
                Player player = gameState.players[i];
                if(player.aiControlled == true)
                {
                    Entity aiEntity = gameState.GetEntityByActorNr(player.actorNr, player.inputID);
                    planner.SetAIDestination(gameState, aiEntity, endPos);
                }
            }
        }

        /// <summary>
        /// Planning runs first so the movement controller acts on the plan made this same tick.
        /// </summary>
        internal void TickAIPlayer(Game game, float dT, Entity entity)
        {
            planner.Plan(game, dT, entity);
            movementController.TickAIPlayer(game, dT, entity);
        }

        internal void CacheBerryStackID(uint id)
        {
            blackboard.berryStackIDs.Add(id);
        }

        internal void RemoveBerryStackFromGoals(uint id)
        {
            blackboard.berryStackIDs.Remove(id);
        }

        /// <summary>
        /// Moves a deposit from the team's closed list to its open list. The deposit node search
        /// runs only while the team's cached node is null, so the first result found is kept for
        /// the rest of the match.
        /// </summary>
        internal void CacheOpenBerryDepositID(Entity berryDeposit)
        {
            Game.staticPlatform.Assert(berryDeposit.teamColor != Team.None, $"berry deposit has a team color of none");

            blackboard.openBerryDepositIDs[berryDeposit.teamColor.Index()].Add(berryDeposit.id);
            blackboard.closedBerryDepositIDs[berryDeposit.teamColor.Index()].Remove(berryDeposit.id);

            // NOTE: The berry deposit graph node has to be below the deposit. The drone should try to get under 
            // the deposit.
            if (blackboard.berryDepositGraphNodes[berryDeposit.teamColor.Index()] == null)
            {
                blackboard.berryDepositGraphNodes[berryDeposit.teamColor.Index()] = FindClosestBerryDepositNode(berryDeposit.pos);
            }

        }

        /// <summary>
        /// Returns null if no ground node qualifies; on equal distances the later node in the list
        /// wins, because of the &lt;=.
        /// </summary>
        GraphNode FindClosestBerryDepositNode(Vector2 pos)
        {
            GraphNode closestNode = null;
            Vector2 delta = Vector2.zero;
            float closestSquareDistance = 0;
            for (int i = 0; i < pathfinder.groundNodes.Count; i++)
            {
                GraphNode node = pathfinder.groundNodes[i];

                // Keeps only nodes with a lower y than the deposit and within 1.5 units
                // horizontally. For a deposit at (10, 5): (12, 1) is skipped, since dx is 2; (11,
                // 2) scores 1+9=10; (10, 3) scores 4 and is chosen.
                if (node.pos.y >= pos.y || System.Math.Abs(pos.x - node.pos.x) > 1.5f)
                    continue;

                delta = node.pos - pos;
                float squareDistance = delta.squareMagnitude;
                if (closestNode == null || squareDistance <= closestSquareDistance)
                {
                    closestNode = node;
                    closestSquareDistance = squareDistance;
                }
            }

            return closestNode;
        }

        /// <summary>
        /// The reverse of CacheOpenBerryDepositID; the cached deposit graph node is left as it is.
        /// </summary>
        internal void RemoveOpenBerryDepositID(Entity berryDeposit)
        {
            Game.staticPlatform.Assert(berryDeposit.teamColor != Team.None, $"berry deposit has a team color of none");

            blackboard.openBerryDepositIDs[berryDeposit.teamColor.Index()].Remove(berryDeposit.id);
            blackboard.closedBerryDepositIDs[berryDeposit.teamColor.Index()].Add(berryDeposit.id);
        }

        internal void CacheSnailId(uint id)
        {
            blackboard.snailID = id;
        }

        /// <summary>
        /// Needs CacheSnailId to have run first, since the snail is looked up by the cached ID.
        /// </summary>
        internal void CacheSnailPlatform(Game game)
        {
            float hitTime = 1f;
            Vector2 hitNormal = Vector2.zero;
            // Sweeps the snail's collider 5 units straight down against Wall entities; hitTime
            // starts at 1, the full sweep length.
            Vector2 traceDelta = new Vector2(0, -5);
            Entity snail = game.gameState.GetEntityByEntityID(blackboard.snailID);
            Entity platform = Simulation.TraceRectAgainstAllEntities(game, snail.colliderRect, traceDelta, Entity.EntityType.Wall, ref hitTime, ref hitNormal, blackboard.simulationMemory, false);

            blackboard.snailPlatformID = platform.id;
        }

        internal void CacheSnailGatePos(Entity entity)
        {
            blackboard.snailGateRects[entity.teamColor.Index()] = entity.colliderRect;
        }

        internal void CacheSnailRiderID(uint id)
        {
            blackboard.snailRiderID = id;
        }

        /// <summary>
        /// An ID of 0 stands for no current rider.
        /// </summary>
        internal void RemoveSnailRiderID()
        {
            blackboard.snailRiderID = 0;
        }

        internal void ClearAIGoal(int inputID)
        {
            blackboard.ClearPath(inputID);
        }

        /// <summary>
        /// Clears the path and destination, drops any forced jump, and sets the state to None and
        /// the snail state to Path, all for the entity's input ID.
        /// </summary>
        internal void ResetAIState(Entity entity)
        {
            ClearAIGoal(entity.inputID);
            blackboard.forcedEntityJumps[entity.inputID] = false;
            blackboard.SetCurrentState(entity, State.None);
            blackboard.SetSnailState(entity, SnailState.Path);
        }

        void DEBUGBreakOnPlayer(Entity entity)
        {
            switch (entity.inputID)
            {
                case 0:
                    break;

                case 1:
                    break;

                case 2:
                    break;

                case 3:
                    break;

                case 4:
                    break;

                case 5:
                    break;

                case 6:
                    break;

                case 7:
                    break;

                case 8:
                    break;
            }
        }
    }
}

/*
 * Holds the AI state shared by the pathfinder, planner, movement controller and AIManager.
 * Per-player arrays have eight slots indexed by input ID, and per-team arrays have two slots
 * indexed by Team.Index() for Red and Blue. Tuning parameters are static, so every blackboard
 * reads the same values.
 */
using GameLogic.Math;
using GameLogic.Utility;
using System;
using System.Collections.Generic;
using static GameLogic.Simulation;

namespace GameLogic.zzzAIOld
{
    class Blackboard
    {
        internal List<uint> berryStackIDs;
        internal int aiPlayerCount;

        /// <summary>
        /// One path per input ID; ClearPath empties it together with that player's current
        /// destination.
        /// </summary>
        internal List<PathfinderNode>[] paths;

        /// <summary>
        /// A deposit ID sits in at most one of the open and closed lists when moved only through
        /// AIManager, which adds to one and removes from the other.
        /// </summary>
        internal List<uint>[] openBerryDepositIDs;
        internal List<uint>[] closedBerryDepositIDs;
        /// <summary>
        /// Stays null for a team until AIManager finds a node under one of its deposits.
        /// </summary>
        internal GraphNode[] berryDepositGraphNodes;

        internal uint snailID;
        internal uint snailPlatformID;
        internal uint snailRiderID;
        /// <summary>
        /// Collider rects of the snail gates, one per team.
        /// </summary>
        internal Rect[] snailGateRects;

        internal SnailState[] snailStates;

        internal List<uint>[] aiEntityIDs;

        /// <summary>
        /// Sized for a single entity.
        /// </summary>
        internal Entity[] collisionTraceEntities;

        // AI State
        internal bool[] forcedEntityJumps;
        /// <summary>
        /// Per input ID; null means no destination.
        /// </summary>
        internal PathfinderNode[] currentDestinations;
        internal uint[] currentGoalEntity;
        internal State[] currentState;

        /// <summary>
        /// Scratch memory passed to Simulation traces such as the snail platform trace.
        /// </summary>
        internal Memory simulationMemory = new Memory(6);


        /// <summary>
        /// Static and shared across instances; it is null until UpdateParams runs, and the three
        /// properties below dereference it.
        /// </summary>
        internal static GameConfigurationSerializer.AIParams aiParams;

        /// <summary>
        /// Reads aiParams on each access, so new parameters from UpdateParams take effect right
        /// away without rebuilding the blackboard.
        /// </summary>
        internal GameConfigurationSerializer.AIWeights weights { get { return aiParams.weights; } }
        internal GameConfigurationSerializer.AIThresholds thresholds { get { return aiParams.thresholds; } }
        internal GameConfigurationSerializer.AIEnabledFeatures enabledFeatures { get { return aiParams.enabledFeatures; } }

        public Blackboard()
        {
            berryStackIDs = new List<uint>();
            aiPlayerCount = 0;

            // Eight slots, one per possible AI input ID; an input ID of 8 or more would be out of
            // range in this and every other per-player array.
            paths = new List<PathfinderNode>[8];
            for (int i = 0; i < 8; i++)
            {
                paths[i] = new List<PathfinderNode>();
            }

            // Both teams get an empty list up front, so callers can Add or Remove without null
            // checks.
            openBerryDepositIDs = new List<uint>[2];
            openBerryDepositIDs[Team.Red.Index()] = new List<uint>();
            openBerryDepositIDs[Team.Blue.Index()] = new List<uint>();

            closedBerryDepositIDs = new List<uint>[2];
            closedBerryDepositIDs[Team.Red.Index()] = new List<uint>();
            closedBerryDepositIDs[Team.Blue.Index()] = new List<uint>();

            berryDepositGraphNodes = new GraphNode[2];

            // snail
            snailGateRects = new Rect[2];

            // ai entity ids
            aiEntityIDs = new List<uint>[2];
            aiEntityIDs[Team.Red.Index()] = new List<uint>();
            aiEntityIDs[Team.Blue.Index()] = new List<uint>();

            collisionTraceEntities = new Entity[1];

            // ai state
            forcedEntityJumps = new bool[8];
            currentDestinations = new PathfinderNode[8];
            currentGoalEntity = new uint[8];
            currentState = new State[8];
            snailStates = new SnailState[8];
        }

        internal static void UpdateParams(GameConfigurationSerializer.AIParams parameters)
        {
            aiParams = parameters;
        }

        /// <summary>
        /// Resets only the path and destination; state, snail state and forced jumps are left as
        /// they are.
        /// </summary>
        internal void ClearPath(int inputID)
        {
            currentDestinations[inputID] = null;
            paths[inputID].Clear();
        }

        internal void SetCurrentState(Entity entity, State state)
        {
            currentState[entity.inputID] = state;
        }

        internal State CurrentState(Entity entity)
        {
            return currentState[entity.inputID];
        }

        internal SnailState CurrentSnailState(Entity entity)
        {
            return snailStates[entity.inputID];
        }

        internal void SetSnailState(Entity entity, SnailState state)
        {
            snailStates[entity.inputID] = state;
        }
    }
}

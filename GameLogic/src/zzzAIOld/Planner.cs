/*
 * Picks and pursues goals for AI entities, keeping all per-entity state on a shared blackboard.
 * Plan runs for one entity per tick: CheckForCollision may force a jump against an opposite-facing
 * enemy AI, and only when it does not do ReevaluateGoal and CheckForSnailControlOverrides run.
 * ReevaluateGoal checks whether the current goal still holds, and CheckForSnailControlOverrides
 * adjusts the snail sub-state. SetAIGoal gathers candidate states with weights derived from
 * thresholds on team berry count and snail distance, then draws one at random. The chosen helper
 * records the goal entity and state before SetAIDestination reads that state to compute a path.
 */
using System;
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic.zzzAIOld {

    internal class Planner {

        internal Pathfinder pathfinder;
        private Blackboard blackboard;
        private System.Random random;

        /// <summary>
        /// The random source comes from the caller and serves every goal, deposit, stack and jump
        /// draw here.
        /// </summary>
        internal Planner(Blackboard blackboard, Pathfinder pathfinder, Random random) {
            this.blackboard = blackboard;
            this.pathfinder = pathfinder;
            this.random = random;
        }

        /// <summary>
        /// Discards the entity's old path before the pathfinder writes a new one into the same
        /// blackboard list.
        /// </summary>
        internal void SetAIDestination(GameState gameState, Entity entity, Vector2 endPos) {
            blackboard.ClearPath(entity.inputID);
            pathfinder.Find(entity.pos, endPos, blackboard.paths[entity.inputID]);
        }

        /// <summary>
        /// Chooses the path target from the state already on the blackboard, so callers must set
        /// the state first. Berry stack and snail states path to the goal entity's position,
        /// delivery paths to the team's deposit graph node instead, and any other state leaves the
        /// path cleared and empty.
        /// </summary>
        internal void SetAIDestination(GameState gameState, Entity entity, Entity goalEntity) {
            blackboard.ClearPath(entity.inputID);

            GraphNode goalNode = null;

            State currentState = blackboard.CurrentState(entity);

            switch (currentState) {
                case State.FetchBerryFromStack:
                case State.RideSnail:
                case State.BlockSnail:
                    pathfinder.Find(entity.pos, goalEntity.pos, blackboard.paths[entity.inputID]);
                    break;
                case State.DeliverBerry:
                    goalNode = blackboard.berryDepositGraphNodes[entity.teamColor.Index()];
                    pathfinder.Find(entity.pos, goalNode, blackboard.paths[entity.inputID]);
                    break;
            }
        }

        /// <summary>
        /// Picks a random open deposit of the entity's team. Random.Next(n) yields 0 to n-1, so the
        /// list must be non-empty, which SetAIGoal ensures by offering DeliverBerry only when
        /// TeamHasOpenBerryDepositSlots holds.
        /// </summary>
        private Entity DeliverBerry(Game game, Entity entity) {
            int r = random.Next(blackboard.openBerryDepositIDs[entity.teamColor.Index()].Count);
            uint berryDepositID = blackboard.openBerryDepositIDs[entity.teamColor.Index()][r];
            blackboard.SetCurrentState(entity, State.DeliverBerry);
            return GoToBerryDeposit(game, entity, berryDepositID);
        }

        private Entity GoToBerryDeposit(Game game, Entity entity, uint targetID) {
            Entity depositEntity = game.gameState.GetEntityByEntityID(targetID);
            blackboard.currentGoalEntity[entity.inputID] = targetID;
            return depositEntity;
        }

        /// <summary>
        /// Picks a random berry stack; this draw needs a non-empty list, and SetAIGoal offers
        /// FetchBerryFromStack only when berryStackIDs has entries.
        /// </summary>
        private Entity FetchBerry(Game game, Entity entity) {
            int r = random.Next(blackboard.berryStackIDs.Count);
            uint berryBushID = blackboard.berryStackIDs[r];
            Entity berryBushEntity = game.gameState.GetEntityByEntityID(berryBushID);
            blackboard.currentGoalEntity[entity.inputID] = berryBushID;
            blackboard.SetCurrentState(entity, State.FetchBerryFromStack);
            return berryBushEntity;
        }

        /// <summary>
        /// Both snail goals target the snail entity and restart the snail sub-state at Path, so
        /// CheckForSnailControlOverrides decides the side afresh once the entity reaches the
        /// snail's platform.
        /// </summary>
        private Entity RideSnail(Game game, Entity entity) {
            Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
            blackboard.currentGoalEntity[entity.inputID] = snailEntity.id;
            blackboard.SetCurrentState(entity, State.RideSnail);
            blackboard.SetSnailState(entity, SnailState.Path);
            return snailEntity;
        }

        private Entity BlockSnail(Game game, Entity entity) {
            Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
            blackboard.currentGoalEntity[entity.inputID] = snailEntity.id;
            blackboard.SetCurrentState(entity, State.BlockSnail);
            blackboard.SetSnailState(entity, SnailState.Path);
            return snailEntity;
        }

        /// <summary>
        /// Candidates depend on the current state: DeliverBerry keeps delivering,
        /// FetchBerryFromStack keeps fetching, and None chooses by whether a berry is held, with
        /// snail options added in every case. Economy options need the economy feature and a
        /// non-empty deposit or stack list. In RideSnail or BlockSnail no case adds anything, so
        /// nothing is drawn and the state falls back to None.
        /// </summary>
        internal void SetAIGoal(Game game, Entity entity) {
            Entity goalEntity = null;
            WeightedRandom<State> weightedRandom = new WeightedRandom<State>(random);

            switch (blackboard.CurrentState(entity)) {
                case State.DeliverBerry:
                    if (blackboard.enabledFeatures.economy && TeamHasOpenBerryDepositSlots(entity)) {
                        weightedRandom.Add(State.DeliverBerry, EconWeight(game, entity, State.DeliverBerry));
                    }
                    AddSnailWeights(weightedRandom, game, entity);
                    break;
                case State.FetchBerryFromStack:
                    if (blackboard.enabledFeatures.economy && blackboard.berryStackIDs.Count != 0) {
                        weightedRandom.Add(State.FetchBerryFromStack, EconWeight(game, entity, State.FetchBerryFromStack));
                    }
                    AddSnailWeights(weightedRandom, game, entity);
                    break;
                case State.None:
                    if (entity.isHoldingBerry) {
                        if (blackboard.enabledFeatures.economy && TeamHasOpenBerryDepositSlots(entity)) {
                            weightedRandom.Add(State.DeliverBerry, EconWeight(game, entity, State.DeliverBerry));
                        }
                        AddSnailWeights(weightedRandom, game, entity);
                    }
                    else {
                        if (blackboard.enabledFeatures.economy && blackboard.berryStackIDs.Count != 0) {
                            weightedRandom.Add(State.FetchBerryFromStack, EconWeight(game, entity, State.FetchBerryFromStack));
                        }
                        AddSnailWeights(weightedRandom, game, entity);
                    }
                    break;
            }

            // Each helper sets the state and goal entity before the path is computed below; only
            // these four states are ever added, so the default branch is not reached.
            if (weightedRandom.HasValues()) {
                State option = weightedRandom.Random();
                switch (option) {
                    case State.FetchBerryFromStack:
                        goalEntity = FetchBerry(game, entity);
                        break;
                    case State.DeliverBerry:
                        goalEntity = DeliverBerry(game, entity);
                        break;
                    case State.RideSnail:
                        goalEntity = RideSnail(game, entity);
                        break;
                    case State.BlockSnail:
                        goalEntity = BlockSnail(game, entity);
                        break;
                    default:
                        Game.staticPlatform.Assert(false, "end of switch assert");
                        break;
                }
            }

            // With no candidate, or no goal entity, the state is reset to None so a later
            // reevaluation plans again.
            if (goalEntity != null) {
                SetAIDestination(game.gameState, entity, goalEntity);
            }
            else {
                blackboard.SetCurrentState(entity, State.None);
            }
        }

        /// <summary>
        /// A forced jump skips goal work for this tick; the flag stays on the blackboard in
        /// forcedEntityJumps.
        /// </summary>
        public void Plan(Game game, float dT, Entity entity) {
            if (!CheckForCollision(game, dT, entity)) {
                ReevaluateGoal(game, dT, entity);
                CheckForSnailControlOverrides(game, entity);
            }
        }

        /// <summary>
        /// Ride and block options are added independently, so both can compete in one draw.
        /// </summary>
        private void AddSnailWeights(WeightedRandom<State> weightedRand, Game game, Entity entity) {
            if (blackboard.enabledFeatures.rideSnail && SnailIsAvailable(game, entity)) {
                weightedRand.Add(State.RideSnail, RideSnailWeight(game, entity));
            }
            if (blackboard.enabledFeatures.blockSnail && BlockSnailIsValid(game, entity)) {
                weightedRand.Add(State.BlockSnail, BlockSnailWeight(game));
            }
        }

        /// <summary>
        /// Tracks which side of the snail the entity stands on relative to its own gate; Left
        /// sub-states are used when the entity's own gate has the lower x. From Path, the entity is
        /// classified at once by whether its collider is fully past the snail. Leaving an
        /// IncorrectSide state needs 0.5 more clearance, and CorrectSide states are not changed
        /// here.
        /// </summary>
        private void CheckForSnailControlOverrides(Game game, Entity entity) {

            State currentState = blackboard.CurrentState(entity);
            // only need to override snail events and only when the entity is on the snail's platform
            if (currentState == State.RideSnail || currentState == State.BlockSnail) {
                if (entity.isGrounded) {
                    Entity entityPlatform = GetCurrentPlatform(game, entity);
                    if (entityPlatform != null && entityPlatform.id == blackboard.snailPlatformID) {
                        Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
                        Rect myGoal = blackboard.snailGateRects[entity.teamColor.Index()];
                        Rect enemyGoal = blackboard.snailGateRects[entity.teamColor.OtherTeamIndex()];

                        float width = 0.5f;
                        if (myGoal.center.x < enemyGoal.center.x) {
                            switch (blackboard.CurrentSnailState(entity)) {
                                case SnailState.LeftGateIncorrectSide:
                                    // Example: with snail max x 10, an entity min x of 10.3 passes
                                    // the Path test, but from LeftGateIncorrectSide it needs a min
                                    // x above 10.5.
                                    if ((entity.colliderRect.min.x - width) > snailEntity.colliderRect.max.x) {
                                        blackboard.SetSnailState(entity, SnailState.LeftGateCorrectSide);
                                    }
                                    break;
                                case SnailState.Path:
                                    if (entity.colliderRect.min.x > snailEntity.colliderRect.max.x) {
                                        blackboard.SetSnailState(entity, SnailState.LeftGateCorrectSide);
                                    }
                                    else {
                                        blackboard.SetSnailState(entity, SnailState.LeftGateIncorrectSide);
                                    }
                                    break;
                            }
                        }
                        else {
                            switch (blackboard.CurrentSnailState(entity)) {
                                case SnailState.RightGateIncorrectSide:
                                    if ((entity.colliderRect.max.x + width) < snailEntity.colliderRect.min.x) {
                                        blackboard.SetSnailState(entity, SnailState.RightGateCorrectSide);
                                    }
                                    break;
                                case SnailState.Path:
                                    if (entity.colliderRect.max.x < snailEntity.colliderRect.min.x) {
                                        blackboard.SetSnailState(entity, SnailState.RightGateCorrectSide);
                                    }
                                    else {
                                        blackboard.SetSnailState(entity, SnailState.RightGateIncorrectSide);
                                    }
                                    break;
                            }
                        }
                    }
                    else {
                        // Off the snail's platform with no destination left, the entity restarts
                        // at Path and paths back to the snail.
                        if (blackboard.currentDestinations[entity.inputID] == null) {
                            blackboard.SetSnailState(entity, SnailState.Path);
                            Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
                            SetAIDestination(game.gameState, entity, snailEntity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sweeps the collider 5 units straight down against wall entities and returns the wall the
        /// trace reports, which CheckForSnailControlOverrides compares with the snail platform ID.
        /// </summary>
        internal Entity GetCurrentPlatform(Game game, Entity entity) {
            float dist = 1;
            Vector2 norm = Vector2.zero;

            Vector2 vec = new Vector2(0, -5);
            return Simulation.TraceRectAgainstAllEntities(game, entity.colliderRect, vec, Entity.EntityType.Wall, ref dist, ref norm, blackboard.simulationMemory);
        }

        /// <summary>
        /// Runs only on the ground. With no path, no destination and no snail goal, a new goal is
        /// picked. Otherwise the goal entity must still resolve, since its fields are read
        /// directly. A closed deposit or an emptied stack triggers a new pick in the same state,
        /// and a change in whether a berry is held first switches the state, so SetAIGoal offers
        /// the matching option.
        /// </summary>
        private void ReevaluateGoal(Game game, float dT, Entity entity) {
            State currentState = blackboard.CurrentState(entity);
            if (entity.isGrounded) {
                PathfinderNode currentDestination = blackboard.currentDestinations[entity.inputID];
                if (currentState != State.RideSnail && currentState != State.BlockSnail && blackboard.paths[entity.inputID].Count == 0 && currentDestination == null) {
                    SetAIGoal(game, entity);
                }
                else {
                    Entity goalEntity = game.gameState.GetEntityByEntityID(blackboard.currentGoalEntity[entity.inputID]);
                    switch (currentState) {
                        case State.DeliverBerry:
                            // could be open but no berry
                            if (!goalEntity.isOpen) {
                                SetAIGoal(game, entity);
                            }
                            else if (!entity.isHoldingBerry) {
                                    blackboard.SetCurrentState(entity, State.None);
                                    SetAIGoal(game, entity);
                            }
                            break;
                        case State.FetchBerryFromStack:
                            if (goalEntity.berryCount == 0) {
                                SetAIGoal(game, entity);
                            }
                            else if (entity.isHoldingBerry) {
                                blackboard.SetCurrentState(entity, State.DeliverBerry);
                                SetAIGoal(game, entity);
                            }
                            break;
                        case State.RideSnail:
                            // RideSnail is dropped when the snail belongs to a team but this
                            // entity is not riding it; BlockSnail has no case here and is never
                            // dropped by this method.
                            if (goalEntity.teamColor != Team.Color.None && !entity.isRidingSnail) {
                                blackboard.SetCurrentState(entity, State.None);
                                SetAIGoal(game, entity);
                            }
                            break;
                        case State.None:
                            SetAIGoal(game, entity);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Resets the flag on every call, then, for a grounded entity not riding the snail, tests
        /// each grounded enemy AI with a 2-unit trace in the entity's facing direction. Each hit
        /// has a 1 in 4 chance to force a jump, except when the hit entity rides the snail while
        /// this entity is blocking it. Once the flag is set, later enemies in the loop cannot clear
        /// it.
        /// </summary>
        private bool CheckForCollision(Game game, float dT, Entity entity) {
            blackboard.forcedEntityJumps[entity.inputID] = false;
            if (!entity.isRidingSnail && entity.isGrounded) {
                int otherTeamIndex = (entity.teamColor == Team.Color.Red) ? Team.Color.Blue.Index() : Team.Color.Red.Index();
                List<uint> aiEntities = blackboard.aiEntityIDs[otherTeamIndex];
                for (int i = 0; i < aiEntities.Count; ++i) {
                    Entity other = game.gameState.GetEntityByEntityID(aiEntities[i]);
                    Game.staticPlatform.Assert(entity.teamColor != other.teamColor, "team colors do not match");
                    if (other.isGrounded) {
                        Vector2 facing1 = entity.facingRight ? new Vector2(1, 0) : new Vector2(-1, 0);
                        Vector2 facing2 = other.facingRight ? new Vector2(1, 0) : new Vector2(-1, 0);
                        // Facing vectors are ±1 in x, so the dot product is 1 for the same
                        // direction and -1 otherwise; opposite facing also covers entities facing
                        // away from each other, and the trace decides whether they actually meet.
                        if (Vector2.Dot(facing1, facing2) != 1) {
                            // Slot 0 of the shared trace array is overwritten with the enemy under
                            // test.
                            blackboard.collisionTraceEntities[0] = other;
                            float dist = 1;
                            float epsilon = 1;
                            Vector2 norm = Vector2.zero;
                            Vector2 diff = new Vector2(2, 0);
                            if (!entity.facingRight) {
                                diff *= -1;
                            }
                            Entity hit = Simulation.TraceRectAgainstEntities(game, entity.colliderRect, diff, blackboard.collisionTraceEntities,
                                                                               blackboard.collisionTraceEntities.Length, ref dist, ref epsilon, ref norm, blackboard.simulationMemory);
                            if (hit != null) {
                                if (!(hit.isRidingSnail && blackboard.CurrentState(entity) == State.BlockSnail) && random.Next(4) == 0) {
                                    blackboard.forcedEntityJumps[entity.inputID] = true;
                                }
                            }
                        }
                    }
                }
            }
            return blackboard.forcedEntityJumps[entity.inputID];
        }

        /// <summary>
        /// A snailRiderID of 0 means nobody rides the snail; a teammate already in RideSnail also
        /// withholds the option, so a second teammate is not offered it.
        /// </summary>
        private bool SnailIsAvailable(Game game, Entity entity) {
            return blackboard.enabledFeatures.rideSnail && blackboard.snailRiderID == 0 && !TeamHasSnailRider(game, entity);
        }

        private bool TeamHasSnailRider(Game game, Entity entity) {
            // Both this method and TeammateBlockingSnail skip the entity itself, so its own state
            // never counts.
            foreach (uint id in blackboard.aiEntityIDs[entity.teamColor.Index()]) {
                if (id != entity.id) {
                    Entity partner = game.gameState.GetEntityByEntityID(id);
                    if (blackboard.currentState[partner.inputID] == State.RideSnail) {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Blocking is offered only while an enemy rides the snail and no teammate is already in
        /// BlockSnail.
        /// </summary>
        private bool BlockSnailIsValid(Game game, Entity entity) {
            return blackboard.enabledFeatures.blockSnail && OtherTeamRidingSnail(game, entity) && !TeammateBlockingSnail(game, entity);
        }

        private bool OtherTeamRidingSnail(Game game, Entity entity) {
            bool res = false;
            if (blackboard.snailRiderID != 0) {
                Entity snailRiderEntity = game.gameState.GetEntityByEntityID(blackboard.snailRiderID);
                if (entity.teamColor != snailRiderEntity.teamColor) {
                    res = true;
                }
            }
            return res;
        }

        private bool TeammateBlockingSnail(Game game, Entity entity) {
            bool blockingSnail = false;
            for (int i = 0; i < blackboard.aiEntityIDs[entity.teamColor.Index()].Count; ++i) {
                uint partnerID = blackboard.aiEntityIDs[entity.teamColor.Index()][i];
                if (partnerID != entity.id) {
                    Entity partner = game.gameState.GetEntityByEntityID(partnerID);
                    if (blackboard.CurrentState(partner) == State.BlockSnail) {
                        blockingSnail = true;
                        break;
                    }
                }
            }
            return blockingSnail;
        }

        private bool TeamHasOpenBerryDepositSlots(Entity entity) {
            return blackboard.openBerryDepositIDs[entity.teamColor.Index()].Count > 0;
        }

        private bool OpponentTeamHasClosedBerryDepositSlots(Entity entity) {
            return blackboard.openBerryDepositIDs[entity.teamColor.OtherTeamIndex()].Count > 0;
        }

        /// <summary>
        /// Weight rises as the snail nears the gate found by indexing snailGateRects with the
        /// snail's own team. Distances are squared, so the thresholds are in squared units, tested
        /// in order high, mid, low, and the first bound the distance is under wins. Example: with
        /// thresholds 4, 16 and 64, a snail 3 units away (9) gets the mid weight.
        /// </summary>
        private float BlockSnailWeight(Game game) {
            Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
            Rect opponentGoal = blackboard.snailGateRects[snailEntity.teamColor.Index()];
            float squareDist = (opponentGoal.center - snailEntity.pos).squareMagnitude;

            float high = blackboard.thresholds.snail.high;
            float mid = blackboard.thresholds.snail.mid;
            float low = blackboard.thresholds.snail.low;

            if (squareDist < high) {
                return blackboard.weights.blockSnail.high;
            }
            else if (squareDist < mid) {
                return blackboard.weights.blockSnail.mid;
            }
            else if (squareDist < low) {
                return blackboard.weights.blockSnail.low;
            }
            return blackboard.weights.blockSnail.neutral;
        }

        /// <summary>
        /// Each tier accepts either gate, so the gate the snail is nearer decides. Example: with
        /// thresholds 4, 16 and 64, squared distances of 100 and 49 fall under 64 only, giving the
        /// low weight.
        /// </summary>
        private float RideSnailWeight(Game game, Entity entity) {
            Entity snailEntity = game.gameState.GetEntityByEntityID(blackboard.snailID);
            Rect myGoal = blackboard.snailGateRects[entity.teamColor.Index()];
            Rect enemyGoal = blackboard.snailGateRects[entity.teamColor.OtherTeamIndex()];
            float myGoalSquareDist = (myGoal.center - snailEntity.pos).squareMagnitude;
            float enemyGoalSquareDist = (enemyGoal.center - snailEntity.pos).squareMagnitude;

            float high = blackboard.thresholds.snail.high;
            float mid = blackboard.thresholds.snail.mid;
            float low = blackboard.thresholds.snail.low;

            if (myGoalSquareDist < high || enemyGoalSquareDist < high) {
                return blackboard.weights.rideSnail.high;
            }
            else if (myGoalSquareDist < mid || enemyGoalSquareDist < mid) {
                return blackboard.weights.rideSnail.mid;
            }
            else if (myGoalSquareDist < low || enemyGoalSquareDist < low) {
                return blackboard.weights.rideSnail.low;
            }
            return blackboard.weights.rideSnail.neutral;
        }

        /// <summary>
        /// Unlike the snail weights, this compares with &gt;=, so more team berries give a higher
        /// tier. Example: with thresholds high 10, mid 5 and low 1, a count of 6 gets the mid
        /// weight and 0 gets the neutral weight.
        /// </summary>
        private float EconWeight(Game game, Entity entity, State state) {
            int teamBerryCount = game.gameState.teams[entity.teamColor.Index()].berryCount;

            float high = blackboard.thresholds.econ.high;
            float mid = blackboard.thresholds.econ.mid;
            float low = blackboard.thresholds.econ.low;

            if (teamBerryCount >= high) {
                return blackboard.weights.econ.high;
            }
            else if (teamBerryCount >= mid) {
                return blackboard.weights.econ.mid;
            }
            else if (teamBerryCount >= low) {
                return blackboard.weights.econ.low;
            }
            return blackboard.weights.econ.neutral;
        }
    }
}

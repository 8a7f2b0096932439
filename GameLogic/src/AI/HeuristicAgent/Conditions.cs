/*
 * Picks a movement target for one AI entity per call by walking an ordered list of plans, each
 * pairing a check delegate with an execute delegate. Subclass constructors fill plans and
 * defaultPlan. PlanAhead runs the first plan whose check passes, or the default if none does, and
 * each execute writes into the AIManager's targetLocations entry for the entity's team and
 * inputID.
 */
using System;
using System.Collections.Generic;

namespace GameLogic.AI.HeuristicAgent
{
    public abstract class Conditions
    {
        /// <summary>
        /// Priority order: PlanAhead tests entries from index 0 and stops at the first passing
        /// check, so position decides which goal wins.
        /// </summary>
        protected List<Plan> plans;

        /// <summary>
        /// Run when no plan in the list matches; it stays null until a subclass constructor assigns
        /// it.
        /// </summary>
        protected Plan defaultPlan;

        public Conditions()
        {
            plans = new List<Plan>();
            defaultPlan = null;
        }

        /// <summary>
        /// Swaps each position with a random index anywhere in the list, so only the plans present
        /// at the call are reordered. Plans inserted at the front afterwards therefore keep a fixed
        /// top priority.
        /// </summary>
        protected void Shuffle(Random rnd)
        {
            for (int p = 0; p < plans.Count; p++)
            {
                int n = rnd.Next(plans.Count);
                var t = plans[p];
                plans[p] = plans[n];
                plans[n] = t;
            }
        }

        /// <summary>
        /// Maps Red to Blue and Blue to Red; any other colour, including None, gives None.
        /// </summary>
        protected Team.Color GetOppositeColor(Team.Color color)
        {
            if (color == Team.Color.Red)
                return Team.Color.Blue;
            else if (color == Team.Color.Blue)
                return Team.Color.Red;
            return Team.Color.None;
        }

        public Plan PlanAhead(Game game, Statistics stats, Entity entity, AIManager manager)
        {
            if (entity == null)
                return null;
            // Saves the current target into prevLocations before any execute overwrites it; this
            // is skipped when this inputID has no target yet.
            if (manager.targetLocations[entity.teamColor].ContainsKey(entity.inputID))
                manager.prevLocations[entity.teamColor][entity.inputID] = manager.targetLocations[entity.teamColor][entity.inputID];
            foreach (Plan p in plans)
            {
                if (p.Check(stats, entity, manager))
                {
                    p.Execute(stats, entity, manager);
                    if (Game.gameConfiguration.ai.debug)
                        LogPlan(game, manager, p, entity);
                    return p;
                }
            }
            // Reached only when every check failed or plans is empty.
            defaultPlan.Execute(stats, entity, manager);
            if (Game.gameConfiguration.ai.debug)
                LogPlan(game, manager, defaultPlan, entity);
            return defaultPlan;
        }

        #region check functions

        public bool CheckTrue(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return true;
        }

        public bool CheckRunnerExists(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // These shared checks look at the opposing team's lists, where a non-empty list means
            // at least one such enemy.
            return stats.distanceToRunner[GetOppositeColor(entity.teamColor)].Count > 0;
        }

        public bool CheckRunnerBerryExists(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)].Count > 0;
        }

        public bool CheckWarriorExists(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToWarrior[GetOppositeColor(entity.teamColor)].Count > 0;
        }

        public bool CheckQueenExists(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // The queen entry is a single value rather than a list, so existence is tested through
            // its entity.
            return stats.distanceToQueen[GetOppositeColor(entity.teamColor)].entity != null;
        }

        #endregion

        #region execute functions

        public void ExecuteFollowTarget(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.followEntity;
        }

        public void ExecuteFollowLocation(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            manager.targetLocations[entity.teamColor][entity.inputID] = new NumberEntity(manager.debugFollowPosition);
        }

        public void ExecuteStationary(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            manager.targetLocations[entity.teamColor][entity.inputID] = new NumberEntity(entity, 0);
        }

        #endregion
        #region debugging functions

        private void LogPlan(Game game, AIManager manager, Plan p, Entity entity)
        {
            string pre = game.gameState.GetPlayer(entity.actorNr, entity.inputID).nickname + ": ";
            Game.staticLogger.Debug(pre + "Executing plan: " + p.name);
            // The detail line is written only when the target has an entity, because it reads that
            // entity's id.
            if (manager.targetLocations[entity.teamColor][entity.inputID].entity != null)
                Game.staticLogger.Debug(pre + entity.colliderCenter.ToString() + " " + p.check.Method.Name + "  " + manager.targetLocations[entity.teamColor][entity.inputID].entity.id.ToString() + " " + manager.targetLocations[entity.teamColor][entity.inputID].ToString());
        }

        #endregion
    }
}

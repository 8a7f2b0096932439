/*
 * Builds the plan list for a warrior agent and supplies warrior checks and executes that aim it at
 * enemy runners, berry-carrying runners, warriors, a queen or a snail. Most checks test the
 * opposing team's statistics against distance thresholds of 4 or 5. Executes pick a team through
 * the plan's isOther flag and write the first entry of the matching statistics into the agent's
 * own targetLocations slot. Tutorial objectives install fixed lists, while the default constructor
 * and the All objective use CreateDefaultPlans, where a few urgent checks sit ahead of a shuffled
 * block.
 */
using System;

namespace GameLogic.AI.HeuristicAgent
{
    public class WarriorConditions : Conditions
    {
        public WarriorConditions(Random rnd)
        {
            CreateDefaultPlans(rnd);
        }
        public WarriorConditions(Tutorial.AIObjective.Type objective, Random rnd)
        {
            switch (objective)
            {
                case Tutorial.AIObjective.Type.AvoidQueen:
                    // Inserted first, so it ends up last; its always-true check catches every case
                    // the plans ahead of it reject.
                    plans.Insert(0, new Plan("Stationary", CheckTrue, ExecuteStationary, false, false));
                    plans.Insert(0, new Plan("NearBerryRunner", CheckNearBerryRunner, ExecuteBerryRunner, true, true));
                    plans.Insert(0, new Plan("NearRunner", CheckNearRunner, ExecuteRunner, true, true));
                    plans.Insert(0, new Plan("NearWarrior", CheckNearWarrior, ExectureWarrior, true, true));
                    plans.Insert(0, new Plan("WarriorExists", CheckWarriorExists, ExectureWarrior, false, true));
                    plans.Insert(0, new Plan("RunnerBerryExists", CheckRunnerBerryExists, ExecuteBerryRunner, false, true));
                    // Final order: RunnerExists, RunnerBerryExists, WarriorExists, NearWarrior,
                    // NearRunner, NearBerryRunner, Stationary.
                    plans.Insert(0, new Plan("RunnerExists", CheckRunnerExists, ExecuteRunner, false, true));
                    break;
                case Tutorial.AIObjective.Type.Stationary:
                case Tutorial.AIObjective.Type.Economy:
                case Tutorial.AIObjective.Type.Snail:
                    // These three objectives leave the warrior with one always-true plan, which
                    // also becomes the default after the switch.
                    plans.Add(new Plan("Stationary", CheckTrue, ExecuteStationary, false, false));
                    break;
                case Tutorial.AIObjective.Type.Attack:
                    plans.Insert(0, new Plan("Stationary", CheckTrue, ExecuteStationary, false, false));
                    plans.Insert(0, new Plan("NearQueen", CheckNearQueen, ExecuteQueen, true, true));
                    plans.Insert(0, new Plan("NearBerryRunner", CheckNearBerryRunner, ExecuteBerryRunner, true, true));
                    plans.Insert(0, new Plan("NearRunner", CheckNearRunner, ExecuteRunner, true, true));
                    plans.Insert(0, new Plan("NearWarrior", CheckNearWarrior, ExectureWarrior, true, true));
                    plans.Insert(0, new Plan("QueenExists", CheckQueenExists, ExecuteQueen, false, true));
                    plans.Insert(0, new Plan("WarriorExists", CheckWarriorExists, ExectureWarrior, false, true));
                    plans.Insert(0, new Plan("RunnerBerryExists", CheckRunnerBerryExists, ExecuteBerryRunner, false, true));
                    // Same pattern as AvoidQueen with the queen plans added, and Stationary again
                    // last.
                    plans.Insert(0, new Plan("RunnerExists", CheckRunnerExists, ExecuteRunner, false, true));
                    break;
                case Tutorial.AIObjective.Type.All:
                    // CreateDefaultPlans assigns its own default, but the assignment after the
                    // switch replaces it with plans[0], which is the QueenDanger plan.
                    CreateDefaultPlans(rnd);
                    break;
            }
            // Applies to every branch. In the lists ending in Stationary an always-true plan
            // matches first, so PlanAhead does not reach this default.
            defaultPlan = plans[0];
        }

        private void CreateDefaultPlans(Random rnd)
        {
            // After these nine inserts and before shuffling, the order is NearWarrior, NearRunner,
            // NearBerryRunner, NearQueen, WarriorExists, RunnerExists, RunnerBerryExists,
            // ResourceWin, SnailWin.
            plans.Insert(0, new Plan("SnailWin", CheckSnailWin, ExecuteSnail, false, false));
            plans.Insert(0, new Plan("ResourceWin", CheckResourceWin, ExecuteBerryRunner, false, false));
            plans.Insert(0, new Plan("RunnerBerryExists", CheckRunnerBerryExists, ExecuteBerryRunner, false, true));
            plans.Insert(0, new Plan("RunnerExists", CheckRunnerExists, ExecuteRunner, false, true));
            plans.Insert(0, new Plan("WarriorExists", CheckWarriorExists, ExectureWarrior, false, true));
            plans.Insert(0, new Plan("NearQueen", CheckNearQueen, ExecuteQueen, true, true));
            plans.Insert(0, new Plan("NearBerryRunner", CheckNearBerryRunner, ExecuteBerryRunner, true, true));
            plans.Insert(0, new Plan("NearRunner", CheckNearRunner, ExecuteRunner, true, true));
            plans.Insert(0, new Plan("NearWarrior", CheckNearWarrior, ExectureWarrior, true, true));
            // Only those nine are shuffled. The four inserted next always lead, in the order
            // QueenDanger, OtherResourceWin, OtherQueenAlmostDead, OtherSnailWin.
            Shuffle(rnd);
            plans.Insert(0, new Plan("OtherSnailWin", CheckOtherSnailWin, ExecuteSnail, false, true));
            plans.Insert(0, new Plan("OtherQueenAlmostDead", CheckOtherQueenAlmostDead, ExecuteQueen, false, true));
            plans.Insert(0, new Plan("OtherResourceWin", CheckOtherResourceWin, ExecuteBerryRunner, false, true));
            plans.Insert(0, new Plan("QueenDanger", CheckQueenDanger, ExecuteQueen, false, false));
            // Used when no plan matches, but only for the default constructor, since the All
            // objective overwrites it. ExecuteQueen writes a target only if the chosen queen entry
            // has an entity.
            defaultPlan = new Plan("ExecuteQueen", CheckTrue, ExecuteQueen, false, true);
        }

        #region check functions

        private bool CheckNearQueen(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            bool isNearQueen = false;
            // A missing enemy queen counts as not near, so its distance is not read.
            if (stats.distanceToQueen[GetOppositeColor(entity.teamColor)].entity != null)
            {
                isNearQueen = stats.distanceToQueen[GetOppositeColor(entity.teamColor)].value < 4;
            }
            return isNearQueen;
        }

        private bool CheckNearWarrior(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToWarrior[GetOppositeColor(entity.teamColor)].Count > 0 && stats.distanceToWarrior[GetOppositeColor(entity.teamColor)][0].value < 4;
        }

        private bool CheckNearBerryRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)].Count > 0 && stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)][0].value < 4;
        }

        private bool CheckNearRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Runners use a threshold of 5, while the warrior, berry-runner and queen checks use
            // 4.
            return stats.distanceToRunner[GetOppositeColor(entity.teamColor)].Count > 0 && stats.distanceToRunner[GetOppositeColor(entity.teamColor)][0].value < 5;
        }

        private bool CheckOtherQueenAlmostDead(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Passes at one life or fewer even when no enemy queen entity is present; ExecuteQueen
            // then leaves the target unchanged.
            return stats.queenLives[GetOppositeColor(entity.teamColor)] <= 1;
        }

        private bool CheckOtherResourceWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Example: an enemy team with 3 remaining resources and at least one berry-carrying
            // runner passes; with 4 remaining it does not.
            return stats.remainingResources[GetOppositeColor(entity.teamColor)] < 4 && stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)].Count > 0;
        }

        private bool CheckOtherSnailWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.isRidingSnail[GetOppositeColor(entity.teamColor)] && stats.remainingSnail[GetOppositeColor(entity.teamColor)] < 8;
        }

        private bool CheckQueenDanger(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Either a surroundingQueen value above 2 or the own queen being down to one life
            // triggers it.
            return stats.surroundingQueen[entity.teamColor].value > 2 || stats.queenLives[entity.teamColor] <= 1;
        }

        private bool CheckResourceWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Mirrors CheckOtherResourceWin for the own team.
            return stats.remainingResources[entity.teamColor] < 4 && stats.distanceToBerryRunner[entity.teamColor].Count > 0;
        }

        private bool CheckSnailWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.isRidingSnail[entity.teamColor] && stats.remainingSnail[entity.teamColor] < 8;
        }

        #endregion

        #region execute functions

        private void ExecuteRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            int i = 0;
            // Index 0 is read without a count check. RunnerExists and NearRunner, the checks
            // paired with this execute, first test Count on the opposing team's runner list.
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToRunner[teamColor][i];
        }

        private void ExecuteBerryRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            int i = 0;
            // Also used by ResourceWin and OtherResourceWin, whose checks confirm that the team
            // they test has a berry runner listed.
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToBerryRunner[teamColor][i];
        }

        private void ExectureWarrior(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            int i = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToWarrior[teamColor][i];
        }

        private void ExecuteQueen(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            // With no queen entity the previous target is left in place.
            if (stats. distanceToQueen[teamColor].entity != null)
            {
                manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToQueen[teamColor];
            }
        }

        private void ExecuteSnail(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            // As in the runner version, isOther only picks whose snail is read, and the write
            // always goes to the agent's own slot.
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToSnail[teamColor];
        }

        #endregion
    }
}

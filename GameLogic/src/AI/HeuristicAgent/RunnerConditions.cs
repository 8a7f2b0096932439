/*
 * Builds the plan list a runner agent uses and supplies runner checks and executes that aim it at
 * berries, warrior-transform spots, its base or the snail. The default constructor and the
 * AvoidQueen and All objectives share CreateDefaultPlans, while the other tutorial objectives
 * install short fixed lists. ExecuteWarriorTransform reads index 0 of its list without a count
 * check and relies on the checks paired with it.
 */
using System;

namespace GameLogic.AI.HeuristicAgent
{
    public class RunnerConditions : Conditions
    {
        public RunnerConditions(Random rnd)
        {
            CreateDefaultPlans(rnd);
        }
        public RunnerConditions(Tutorial.AIObjective.Type objective, Random rnd)
        {
            switch (objective)
            {
                case Tutorial.AIObjective.Type.AvoidQueen:
                    CreateDefaultPlans(rnd);
                    break;
                case Tutorial.AIObjective.Type.Stationary:
                    plans.Add(new Plan("Stationary", CheckTrue, ExecuteStationary, false, false));
                    // The single always-true plan is both the whole list and the default.
                    defaultPlan = plans[0];
                    break;
                case Tutorial.AIObjective.Type.Attack:
                    plans.Add(new Plan("Berry", CheckNoBerry, ExecuteBerry, false, false));
                    plans.Add(new Plan("Transform", CheckCanTransform, ExecuteWarriorTransform, false, false));
                    // The default is the Berry plan, so when neither check passes ExecuteBerry
                    // still runs; with no berries it sets the target to NumberEntity.Empty.
                    defaultPlan = plans[0];
                    break;
                case Tutorial.AIObjective.Type.Economy:
                    plans.Add(new Plan("Berry", CheckNoBerry, ExecuteBerry, false, false));
                    plans.Add(new Plan("ResourceWinBase", CheckResourceWin, ExecuteBase, false, false));
                    plans.Add(new Plan("NearBase", CheckNearBase, ExecuteBase, true, false));
                    // The default is again the Berry plan. NearBase passes only while the runner
                    // holds a berry and the first own-base entry has a value under 5.
                    defaultPlan = plans[0];
                    break;
                case Tutorial.AIObjective.Type.Snail:
                    plans.Add(new Plan("WinSnailRide", CheckWinSnailRide, ExecuteSnail, false, false));
                    plans.Add(new Plan("NearSnail", CheckNearSnail, ExecuteSnail, true, false));
                    plans.Add(new Plan("EmptySnail", CheckEmptySnail, ExecuteSnail, true, false));
                    // The default is the WinSnailRide plan, whose ExecuteSnail reads a per-team
                    // value rather than a list, so it can run even after its check fails.
                    defaultPlan = plans[0];
                    break;
                case Tutorial.AIObjective.Type.All:
                    CreateDefaultPlans(rnd);
                    break;
                default:
                    // After the assertion, plans stays empty and defaultPlan stays null.
                    Game.staticPlatform.Assert(false, "Unknown Runner tutorial objective");
                    break;
            }
        }

        private void CreateDefaultPlans(Random rnd)
        {
            // Each Insert(0) pushes earlier plans back. After these six inserts the order is
            // EmptySnail, NearSnail, ResourceWinBase, NearWarriorTransform, LowWarriorTransform,
            // Berry.
            plans.Insert(0, new Plan("Berry", CheckNoBerry, ExecuteBerry, false, false));
            plans.Insert(0, new Plan("LowWarriorTransform", CheckLowWarriors, ExecuteWarriorTransform, false, false));
            plans.Insert(0, new Plan("NearWarriorTransform", CheckNearWarriorTransform, ExecuteWarriorTransform, true, false));
            plans.Insert(0, new Plan("ResourceWinBase", CheckResourceWin, ExecuteBase, false, false));
            plans.Insert(0, new Plan("NearSnail", CheckNearSnail, ExecuteSnail, true, false));
            plans.Insert(0, new Plan("EmptySnail", CheckEmptySnail, ExecuteSnail, true, false));
            // Randomises the priority of those six for each instance, so runners built from
            // different Random states pursue goals in different orders.
            Shuffle(rnd);
            // Inserted after the shuffle so WinSnailRide is always checked first.
            plans.Insert(0, new Plan("WinSnailRide", CheckWinSnailRide, ExecuteSnail, false, false));
            // Kept outside plans, so it runs only when all seven checks fail, for example for a
            // runner without a berry when no berries are listed and the snail checks fail.
            defaultPlan = new Plan("Stationary", CheckTrue, ExecuteStationary, false, false);
        }

        #region check functions

        private bool CheckNearWarriorTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // The Count test comes before the index, so index 0 is never read on an empty list;
            // the first entry's value must also be under 5.
            return entity.isHoldingBerry && stats.distanceToWarriorTransform[entity.teamColor].Count > 0 && stats.distanceToWarriorTransform[entity.teamColor][0].value < 5;
        }

        private bool CheckNearBase(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return entity.isHoldingBerry && stats.distanceToBase[entity.teamColor].Count > 0 && stats.distanceToBase[entity.teamColor][0].value < 5;
        }

        private bool CheckEmptySnail(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // True only when neither team is riding the snail.
            return !stats.isRidingSnail[Team.Color.Red] && !stats.isRidingSnail[Team.Color.Blue];
        }

        private bool CheckNearSnail(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // distanceToSnail holds one value per team, not a list, so no count check is needed.
            return !stats.isRidingSnail[Team.Color.Red] && !stats.isRidingSnail[Team.Color.Blue] && stats.distanceToSnail[entity.teamColor].value < 5;
        }

        private bool CheckWinSnailRide(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            bool check1 = !stats.isRidingSnail[entity.teamColor];
            // Either team being under 8 remaining counts: with Red at 6 and Blue at 20, a Blue
            // runner whose team is not riding passes.
            bool check2 = stats.remainingSnail[Team.Color.Red] < 8 || stats.remainingSnail[Team.Color.Blue] < 8;
            return check1 && check2;
        }

        private bool CheckNoBerry(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            int berryCount = stats.distanceToCherry[entity.teamColor].Count;
            return !entity.isHoldingBerry && berryCount > 0;
        }

        private bool CheckCanTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return entity.isHoldingBerry && stats.distanceToWarriorTransform[entity.teamColor].Count > 0;
        }

        private bool CheckResourceWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return entity.isHoldingBerry;
        }

        private bool CheckLowWarriors(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            // Compares the own team's warrior-to-runner ratio against 0.4, and also requires a
            // transform spot to be listed.
            return entity.isHoldingBerry && (stats.numWarrior[entity.teamColor] / stats.numRunner[entity.teamColor]) < 0.4  && stats.distanceToWarriorTransform[entity.teamColor].Count > 0;
        }

        #endregion

        #region execute functions

        private void ExecuteWarriorTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            int i = 0;
            // Reads the first own-team entry without a count check. Each check paired with this
            // execute first tests that the list is non-empty.
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToWarriorTransform[entity.teamColor][i];
        }

        private void ExecuteSnail(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            // The target always goes into the agent's own team slot; isOther only chooses whose
            // snail value is read.
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToSnail[teamColor];
        }

        private void ExecuteBase(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;
            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);
            // With no base entry the target stays as it was, and PlanAhead has already copied that
            // target to prevLocations.
            if (stats.distanceToBase[teamColor].Count > 0)
                manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToBase[teamColor][0];
        }

        private void ExecuteBerry(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color teamColor = entity.teamColor;

            if (plan.isOther)
                teamColor = GetOppositeColor(entity.teamColor);


            int cherryCount = stats.distanceToCherry[teamColor].Count;

            if (cherryCount > 0)
            {
                int i = 0;
                manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToCherry[teamColor][i];
            }
            else
            {
                // With no berries the target is cleared to NumberEntity.Empty rather than keeping
                // the previous one.
                manager.targetLocations[entity.teamColor][entity.inputID] = NumberEntity.Empty;
            }
        }

        #endregion
    }
}

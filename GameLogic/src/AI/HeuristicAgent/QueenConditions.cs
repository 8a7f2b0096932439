/*
 * Builds the queen's ordered list of heuristic plans and supplies the condition and execution
 * callbacks those plans hold. A constructor chooses the plan set from a tutorial objective, or
 * builds the full default set, and then sets defaultPlan. Each condition reads Statistics for the
 * entity's own team or, through GetOppositeColor, the other team. Most conditions test that a
 * distance list is non-empty, and some also test that its first entry is under 4.0 or 5.0. Each
 * Execute callback copies one Statistics entry into manager.targetLocations at the entity's team
 * and inputID, and plan.isOther decides whether that entry comes from the own or the opposing
 * team.
 */
using System;
using GameLogic.Tutorial;
using GameLogic.WebService.Model;

namespace GameLogic.AI.HeuristicAgent
{
    /// <summary>
    /// Plans live in the inherited plans list. Every Insert(0, …) below pushes a plan to the front,
    /// so within one build the last plan inserted ends up first.
    /// </summary>
    public class QueenConditions : Conditions
    {
        /// <summary>
        /// Without an objective, builds the full default plan set.
        /// </summary>
        public QueenConditions(Random rnd)
        {
            CreateDefaultPlans(rnd);
        }

        /// <summary>
        /// Builds a reduced plan set for a tutorial objective. An unknown objective adds no plans
        /// and only triggers the assertion.
        /// </summary>
        public QueenConditions(AIObjective.Type objective, Random rnd)
        {
            switch (objective)
            {
                case AIObjective.Type.All:
                    CreateDefaultPlans(rnd);
                    break;

                // Stationary uses Add rather than Insert, so its single plan is appended after
                // anything already in the list.
                case AIObjective.Type.Stationary:
                    plans.Add(new Plan("Stationary",
                                  new EvaluateCondition(CheckTrue),
                                  new ExecutePlan(ExecuteStationary),
                                  false,
                                  false));
                    break;

                // Resulting front-to-back order: ExecuteRunner, ExecuteBerryRunner,
                // ExecuteWarrior, NearSnail, NearShieldTransform, NearSpeedTransform,
                // NearWarriorTransform, NearWarrior, NearRunner, NearBerryRunner, then Stationary.
                // No plan here targets a queen, unlike Attack.
                case AIObjective.Type.AvoidQueen:
                    // Stationary is inserted first so that it ends up at the back, behind every
                    // plan inserted after it.
                    plans.Insert(0, new Plan("Stationary",
                                  new EvaluateCondition(CheckTrue),
                                  new ExecutePlan(ExecuteStationary),
                                  false,
                                  false));

                    // Each Near* plan pairs a proximity check with the executor for the same
                    // target type.
                    plans.Insert(0, new Plan(
                        "NearBerryRunner",
                        new EvaluateCondition(CheckNearBerryRunner),
                        new ExecutePlan(ExecuteBerryRunner),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearRunner",
                        new EvaluateCondition(CheckNearRunner),
                        new ExecutePlan(ExecuteRunner),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearWarrior",
                        new EvaluateCondition(CheckNearWarrior),
                        new ExecutePlan(ExecuteWarrior),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearWarriorTransform",
                        new EvaluateCondition(CheckNearWarriorTransform),
                        new ExecutePlan(ExecuteWarriorTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearSpeedTransform",
                        new EvaluateCondition(CheckNearSpeedTransform),
                        new ExecutePlan(ExecuteSpeedTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearShieldTransform",
                        new EvaluateCondition(CheckNearShieldTransform),
                        new ExecutePlan(ExecuteShieldTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearSnail",
                        new EvaluateCondition(CheckNearSnail),
                        new ExecutePlan(ExecuteSnail),
                        true,
                        true));

                    // These three are inserted last, so they sit ahead of all the Near* plans in
                    // the final list.
                    plans.Insert(0, new Plan(
                        "ExecuteWarrior",
                        new EvaluateCondition(CheckWarriorExists),
                        new ExecutePlan(ExecuteWarrior),
                        false,
                        true));
                    plans.Insert(0, new Plan(
                        "ExecuteBerryRunner",
                        new EvaluateCondition(CheckRunnerBerryExists),
                        new ExecutePlan(ExecuteBerryRunner),
                        false,
                        true));
                    plans.Insert(0, new Plan(
                        "ExecuteRunner",
                        new EvaluateCondition(CheckRunnerExists),
                        new ExecutePlan(ExecuteRunner),
                        false,
                        true));
                    break;

                // Same as AvoidQueen plus NearQueen and ExecuteQueen. Front-to-back order:
                // ExecuteRunner, ExecuteBerryRunner, ExecuteWarrior, ExecuteQueen, NearSnail,
                // NearShieldTransform, NearSpeedTransform, NearWarriorTransform, NearWarrior,
                // NearRunner, NearBerryRunner, NearQueen, Stationary.
                case AIObjective.Type.Attack:
                    plans.Insert(0, new Plan("Stationary",
                                  new EvaluateCondition(CheckTrue),
                                  new ExecutePlan(ExecuteStationary),
                                  false,
                                  false));

                    // NearQueen is inserted right after Stationary, so it sits just ahead of it at
                    // the back.
                    plans.Insert(0, new Plan(
                        "NearQueen",
                        new EvaluateCondition(CheckNearQueen),
                        new ExecutePlan(ExecuteQueen),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearBerryRunner",
                        new EvaluateCondition(CheckNearBerryRunner),
                        new ExecutePlan(ExecuteBerryRunner),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearRunner",
                        new EvaluateCondition(CheckNearRunner),
                        new ExecutePlan(ExecuteRunner),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearWarrior",
                        new EvaluateCondition(CheckNearWarrior),
                        new ExecutePlan(ExecuteWarrior),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearWarriorTransform",
                        new EvaluateCondition(CheckNearWarriorTransform),
                        new ExecutePlan(ExecuteWarriorTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearSpeedTransform",
                        new EvaluateCondition(CheckNearSpeedTransform),
                        new ExecutePlan(ExecuteSpeedTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearShieldTransform",
                        new EvaluateCondition(CheckNearShieldTransform),
                        new ExecutePlan(ExecuteShieldTransform),
                        true,
                        true));
                    plans.Insert(0, new Plan(
                        "NearSnail",
                        new EvaluateCondition(CheckNearSnail),
                        new ExecutePlan(ExecuteSnail),
                        true,
                        true));

                    // ExecuteQueen goes in before the other Execute* plans, so it ends up fourth,
                    // behind ExecuteRunner, ExecuteBerryRunner and ExecuteWarrior.
                    plans.Insert(0, new Plan(
                        "ExecuteQueen",
                        new EvaluateCondition(CheckQueenExists),
                        new ExecutePlan(ExecuteQueen),
                        false,
                        true));
                    plans.Insert(0, new Plan(
                        "ExecuteWarrior",
                        new EvaluateCondition(CheckWarriorExists),
                        new ExecutePlan(ExecuteWarrior),
                        false,
                        true));
                    plans.Insert(0, new Plan(
                        "ExecuteBerryRunner",
                        new EvaluateCondition(CheckRunnerBerryExists),
                        new ExecutePlan(ExecuteBerryRunner),
                        false,
                        true));
                    plans.Insert(0, new Plan(
                        "ExecuteRunner",
                        new EvaluateCondition(CheckRunnerExists),
                        new ExecutePlan(ExecuteRunner),
                        false,
                        true));
                    break;

                default:
                    // This assertion is the only report of an unlisted objective; no plans are
                    // added for it.
                    Game.staticPlatform.Assert(false, "Unknown Queen tutorial objective");
                    break;
            }
            // Whatever plan sits at the front becomes the default; for AvoidQueen and Attack that
            // is ExecuteRunner.
            defaultPlan = plans[0];
        }

        /// <summary>
        /// Inserts thirteen plans, passes rnd to Shuffle, then inserts three more at the front, so
        /// those three keep a fixed position whatever Shuffle does. It finally builds a separate
        /// ExecuteQueen default plan.
        /// </summary>
        private void CreateDefaultPlans(Random rnd)
        {
            // The first eight inserts are the proximity plans, each pairing a Near* check with the
            // matching Execute* target.
            plans.Insert(0, new Plan(
                "NearQueen",
                new EvaluateCondition(CheckNearQueen),
                new ExecutePlan(ExecuteQueen),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearBerryRunner",
                new EvaluateCondition(CheckNearBerryRunner),
                new ExecutePlan(ExecuteBerryRunner),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearRunner",
                new EvaluateCondition(CheckNearRunner),
                new ExecutePlan(ExecuteRunner),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearWarrior",
                new EvaluateCondition(CheckNearWarrior),
                new ExecutePlan(ExecuteWarrior),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearWarriorTransform",
                new EvaluateCondition(CheckNearWarriorTransform),
                new ExecutePlan(ExecuteWarriorTransform),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearSpeedTransform",
                new EvaluateCondition(CheckNearSpeedTransform),
                new ExecutePlan(ExecuteSpeedTransform),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearShieldTransform",
                new EvaluateCondition(CheckNearShieldTransform),
                new ExecutePlan(ExecuteShieldTransform),
                true,
                true));
            plans.Insert(0, new Plan(
                "NearSnail",
                new EvaluateCondition(CheckNearSnail),
                new ExecutePlan(ExecuteSnail),
                true,
                true));
            // QueenWin sends the entity after a queen once the opposing queen has at most one life
            // left.
            plans.Insert(0, new Plan(
                "QueenWin",
                new EvaluateCondition(CheckQueenWin),
                new ExecutePlan(ExecuteQueen),
                false,
                true));

            // ResourceWin sends the entity to a berry runner when its own team has fewer than 4
            // resources remaining.
            plans.Insert(0, new Plan(
                "ResourceWin",
                new EvaluateCondition(CheckResourceWin),
                new ExecutePlan(ExecuteBerryRunner),
                false,
                false));

            // These three apply whenever the opposing colour has any gate entry of that transform
            // kind, at any distance.
            plans.Insert(0, new Plan(
                "WarriorTransform",
                new EvaluateCondition(CheckWarriorTransform),
                new ExecutePlan(ExecuteWarriorTransform),
                false,
                true));
            plans.Insert(0, new Plan(
                "SpeedTransform",
                new EvaluateCondition(CheckSpeedTransform),
                new ExecutePlan(ExecuteSpeedTransform),
                false,
                true));
            plans.Insert(0, new Plan(
                "ShieldTransform",
                new EvaluateCondition(CheckShieldTransform),
                new ExecutePlan(ExecuteShieldTransform),
                false,
                true));

            // Shuffle runs before the last three inserts, so any reordering it makes can only
            // touch plans already in the list at this point.
            Shuffle(rnd);
            // Inserted after the shuffle, these three end up at the very front in reverse order:
            // SnailRider, SurviveProtection, SurviveTransformation.
            plans.Insert(0, new Plan(
                "SurviveTransformation",
                new EvaluateCondition(CheckSurviveTransformation),
                new ExecutePlan(ExecuteWarriorTransform),
                true,
                true));
            plans.Insert(0, new Plan(
                "SurviveProtection",
                new EvaluateCondition(CheckSurviveProtection),
                new ExecutePlan(ExecuteWarrior),
                true,
                false));
            // SnailRider has no distance limit: it applies whenever the other team is riding the
            // snail.
            plans.Insert(0, new Plan(
                "SnailRider",
                new EvaluateCondition(CheckSnailRider),
                new ExecutePlan(ExecuteSnail),
                true,
                true));


            // This plan is kept outside the plans list and has CheckTrue as its condition.
            defaultPlan = new Plan(
                "ExecuteQueen",
                new EvaluateCondition(CheckTrue),
                new ExecutePlan(ExecuteQueen),
                false,
                true);
        }

        /// <summary>
        /// This method and the next two return true when the opposing colour's list for that
        /// transform kind has at least one entry; distance is not tested.
        /// </summary>
        private bool CheckWarriorTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToWarriorTransform[GetOppositeColor(entity.teamColor)].Count > 0;
        }
        private bool CheckSpeedTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToSpeedTransform[GetOppositeColor(entity.teamColor)].Count > 0;
        }
        private bool CheckShieldTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToSheildTransform[GetOppositeColor(entity.teamColor)].Count > 0;
        }

        /// <summary>
        /// Both tests use the entity's own colour. For example, 3 remaining resources and one own
        /// berry runner gives true, while 4 remaining gives false whatever the runner count.
        /// </summary>
        private bool CheckResourceWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.remainingResources[entity.teamColor] < 4 && stats.distanceToBerryRunner[entity.teamColor].Count > 0;
        }
        /// <summary>
        /// An opposing queen at 1 life or fewer, including 0, gives true.
        /// </summary>
        private bool CheckQueenWin(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.queenLives[GetOppositeColor(entity.teamColor)] <= 1;
        }

        /// <summary>
        /// distanceToQueen holds a single entry, not a list. A null entity means no queen was
        /// found, and the method then returns false without comparing value. Otherwise the test is
        /// strict: value 3.5 gives true and 4.0 gives false.
        /// </summary>
        private bool CheckNearQueen(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            bool retVal = false;
            if (stats.distanceToQueen[GetOppositeColor(entity.teamColor)].entity != null)
            {
                retVal = stats.distanceToQueen[GetOppositeColor(entity.teamColor)].value < 4.0;
            }
            return retVal;
        }

        /// <summary>
        /// The &amp;&amp; short-circuit keeps [0] from being read on an empty list. Only the first
        /// entry is compared, against a strict 4.0, the same threshold as for berry runners.
        /// </summary>
        private bool CheckNearWarrior(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToWarrior[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToWarrior[GetOppositeColor(entity.teamColor)][0].value < 4.0;
        }
        private bool CheckNearBerryRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToBerryRunner[GetOppositeColor(entity.teamColor)][0].value < 4.0;
        }
        /// <summary>
        /// The runner threshold is 5.0. A first runner at 4.5 therefore counts here, but it would
        /// fail the 4.0 warrior and berry-runner tests.
        /// </summary>
        private bool CheckNearRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToRunner[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToRunner[GetOppositeColor(entity.teamColor)][0].value < 5.0;
        }
        
        /// <summary>
        /// True when the entity's own queen is at 1 life or fewer and the opposing colour has at
        /// least one warrior-transform entry.
        /// </summary>
        private bool CheckSurviveTransformation(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.queenLives[entity.teamColor] <= 1 &&
                stats.distanceToWarriorTransform[GetOppositeColor(entity.teamColor)].Count > 0;
        }
        /// <summary>
        /// Unlike CheckSurviveTransformation, this checks the entity's own warrior list, not the
        /// opposing one.
        /// </summary>
        private bool CheckSurviveProtection(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.queenLives[entity.teamColor] <= 1 &&
                stats.distanceToWarrior[entity.teamColor].Count > 0;
        }
        
        /// <summary>
        /// All three transform proximity checks compare the first entry of the opposing colour's
        /// list against a strict 5.0.
        /// </summary>
        private bool CheckNearWarriorTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToWarriorTransform[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToWarriorTransform[GetOppositeColor(entity.teamColor)][0].value < 5.0;
        }
        private bool CheckNearSpeedTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToSpeedTransform[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToSpeedTransform[GetOppositeColor(entity.teamColor)][0].value < 5.0;
        }
        private bool CheckNearShieldTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.distanceToSheildTransform[GetOppositeColor(entity.teamColor)].Count > 0 &&
                stats.distanceToSheildTransform[GetOppositeColor(entity.teamColor)][0].value < 5.0;
        }
        
        /// <summary>
        /// distanceToSnail is a single entry with no null test. Its distance is compared only when
        /// the opposing team is riding the snail, because &amp;&amp; stops on false.
        /// </summary>
        private bool CheckNearSnail(Plan plan , Statistics stats, Entity entity, AIManager manager)
        {
            return stats.isRidingSnail[GetOppositeColor(entity.teamColor)] &&
                stats.distanceToSnail[GetOppositeColor(entity.teamColor)].value < 5.0;
        }

        /// <summary>
        /// True whenever the opposing team is riding the snail, at any distance.
        /// </summary>
        private bool CheckSnailRider(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            return stats.isRidingSnail[GetOppositeColor(entity.teamColor)];
        }

        /// <summary>
        /// Takes the first warrior-transform entry for the own colour, or for the opposing colour
        /// when plan.isOther is set. Either way it stores the entry under the entity's own team and
        /// inputID, replacing any earlier target. Entry 0 is read without a count test, so the
        /// chosen list must be non-empty when this runs.
        /// </summary>
        private void ExecuteWarriorTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            // Index 0 is the same entry that the Near* checks compare against their thresholds.
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToWarriorTransform[color][index];
        }
        /// <summary>
        /// Follows the same pattern as ExecuteWarriorTransform, reading the shield-transform list.
        /// </summary>
        private void ExecuteShieldTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToSheildTransform[color][index];
        }
        /// <summary>
        /// Follows the same pattern, reading the speed-transform list.
        /// </summary>
        private void ExecuteSpeedTransform(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToSpeedTransform[color][index];
        }

        /// <summary>
        /// Follows the same pattern over distanceToRunner; the list for the chosen colour must be
        /// non-empty.
        /// </summary>
        private void ExecuteRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToRunner[color][index];
        }
        /// <summary>
        /// Follows the same pattern over distanceToBerryRunner. ResourceWin also uses this
        /// executor, and its condition checks the own-colour berry-runner list.
        /// </summary>
        private void ExecuteBerryRunner(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToBerryRunner[color][index];
        }
        /// <summary>
        /// SurviveProtection also uses this executor. Its condition checks the own-colour warrior
        /// list, so with isOther unset this reads the entry that condition found.
        /// </summary>
        private void ExecuteWarrior(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            const int index = 0;
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToWarrior[color][index];
        }
        /// <summary>
        /// Unlike the list-based executors, this writes only when a queen entity was found.
        /// Otherwise targetLocations keeps whatever target it already held.
        /// </summary>
        private void ExecuteQueen(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            if (stats.distanceToQueen[color].entity != null)
            {
                manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToQueen[color];
            }
        }
        /// <summary>
        /// Writes the single snail entry without testing its entity, unlike ExecuteQueen.
        /// </summary>
        private void ExecuteSnail(Plan plan, Statistics stats, Entity entity, AIManager manager)
        {
            Team.Color color = entity.teamColor;
            if (plan.isOther)
            {
                color = GetOppositeColor(entity.teamColor);
            }
            manager.targetLocations[entity.teamColor][entity.inputID] = stats.distanceToSnail[color];
        }
    }
}

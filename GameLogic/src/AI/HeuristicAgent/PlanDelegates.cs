/*
 * Delegate signatures a plan holds: one tests whether it applies, one carries it out.
 */
namespace GameLogic.AI.HeuristicAgent
{
    public delegate bool EvaluateCondition(Plan plan, Statistics stats, Entity entity, AIManager manager);
    public delegate void ExecutePlan(Plan plan, Statistics statistics, Entity entity, AIManager manager);
}

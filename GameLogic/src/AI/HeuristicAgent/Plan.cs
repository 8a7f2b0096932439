/*
 * Holds a named pair of delegates plus two flags. Check and Execute call the condition and action
 * delegates with the plan itself along with the statistics, entity and manager, so the delegates
 * can read the plan's name and flags.
 */
using GameLogic.Math;

namespace GameLogic.AI.HeuristicAgent
{
    public class Plan
    {
        public string name;
        public EvaluateCondition check;
        public ExecutePlan execute;
        public bool isNear;
        public bool isOther;
        public Plan(string name, EvaluateCondition check, ExecutePlan execute, bool isNear, bool isOther)
        {
            this.name = name;
            this.check = check;
            this.execute = execute;
            this.isNear = isNear;
            this.isOther = isOther;
        }

        public bool Check(Statistics stats, Entity entity, AIManager manager)
        {
            return check(this, stats, entity, manager);
        }
        public void Execute(Statistics stats, Entity entity, AIManager manager)
        {
            execute(this, stats, entity, manager);
        }
    }
}

/*
 * Declares AI goal kinds, a delegate that scores a target position for an entity, and the
 * interface through which an agent returns an action for an entity.
 */
using GameLogic.Math;

namespace GameLogic
{
    namespace AI
    {
        public enum GoalType
        {
            GetBerry,
            Transform
        }

        public delegate double HeuristicFunction(AIManager manager, Game game, uint entityId, Vector2 targetPos);
        public interface AgentInterface
        {
            int GetAction(Game game, Entity entity, AIManager manager);
        }
    }
}

/*
 * Plays a one-shot spawn effect as a linear sequence of initial, spawning, burst and empty. It
 * advances on the entity's isSpawning flag and on elapsed time measured against the durations in
 * configMap, which must be assigned before Update runs.
 */
namespace GameLogic.Animation
{
    public static class QueenSpawnAnimator
    {
        public static ConfigMap configMap = null;

        public static void Update(Game game, Entity entity, float dT)
        {
            var data = entity.animationData[0];
            data.animationCurrentTime += dT;

            if (data.animationState == Game.animationStates.initial)
            {
                if (entity.isSpawning == true)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.spawning);
                    entity.startSpawnTime = -1;
                }
            }
            else if (data.animationState == Game.animationStates.spawning)
            {
                // This uses >= while the burst check uses >, so spawning ends on the tick that
                // reaches its duration, but burst needs to pass its duration.
                if (data.animationCurrentTime >= configMap[Game.animationStates.spawning].duration)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.burst);
                }
            }
            else if (data.animationState == Game.animationStates.burst)
            {
                if (data.animationCurrentTime > configMap[data.animationState].duration)
                {
                    // The empty state has no outgoing transition here, so the sequence stays
                    // there.
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.empty);
                }
            }

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }
    }
}

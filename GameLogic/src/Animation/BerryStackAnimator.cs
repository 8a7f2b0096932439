/*
 * Drives a berry stack's main animation slot each tick. The slot waits in the initial state until
 * the entity spawns, plays the spawning animation once, and then shows the state matching the
 * current berry count. configMap is a static field assigned by ConfigImporter, and it must be set,
 * with an entry for every state reached, before Update runs.
 */
namespace GameLogic.Animation
{
    public static class BerryStackAnimator
    {
        public static ConfigMap configMap;

        public static void Update(Entity entity, float dT)
        {
            var data = entity.animationData[Data.MainIndex];

            // Time advances before any transition, so a transition below throws away this tick's
            // dT by restarting the clock.
            data.animationCurrentTime += dT;

            if (data.animationState == Game.animationStates.initial)
            {
                if (entity.isSpawning)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.spawning);
                }
            }
            else if (data.animationState == Game.animationStates.spawning)
            {
                // The stack leaves spawning only once the elapsed time passes the spawning
                // duration.
                if (data.animationCurrentTime > configMap[data.animationState].duration)
                {
                    // A stack with fewer than six berries joins its count animation at time 1.0
                    // instead of 0. A full stack of six starts from 0.
                    float currentTime = 0;
                    if (entity.berryCount < 6)
                    {
                        currentTime = 1.0f;
                    }
                    AnimatorHelper.TransitionToNewState(data, StateForBerryCount(entity), currentTime);
                }
            }
            else
            {
                // The animation restarts at time 0 only when the berry count changes. Otherwise it
                // keeps playing.
                var state = StateForBerryCount(entity);
                if (state != data.animationState)
                {
                    AnimatorHelper.TransitionToNewState(data, state);
                }
            }

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }

        /// <summary>
        /// Counts 0 through 6 map to their own states, and any other count yields 0.
        /// </summary>
        private static int StateForBerryCount(Entity entity)
        {
            var result = 0;
            switch (entity.berryCount)
            {
                case 6:
                    result = Game.animationStates.sixBerries;
                    break;
                case 5:
                    result = Game.animationStates.fiveBerries;
                    break;
                case 4:
                    result = Game.animationStates.fourBerries;
                    break;
                case 3:
                    result = Game.animationStates.threeBerries;
                    break;
                case 2:
                    result = Game.animationStates.twoBerries;
                    break;
                case 1:
                    result = Game.animationStates.oneBerry;
                    break;
                case 0:
                    result = Game.animationStates.empty;
                    break;
            }
            return result;
        }
    }
}

/*
 * Advances the dust's main slot by dT and wraps or clamps the time against its configured
 * duration. The state itself is never changed.
 */
namespace GameLogic.Animation
{
    public static class DustAnimator
    {
        public static ConfigMap configMap;

        public static void Update(Game game, Entity entity, float dT)
        {
            var data = entity.animationData[Data.MainIndex];

            data.animationCurrentTime += dT;

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }
    }
}

/*
 * Advances the muzzle flash's main slot each tick and wraps or clamps its time by the config. The
 * animator type is set to BlueMuzzleFlash on every update, whatever the team.
 */
namespace GameLogic.Animation
{
    public static class LaserMuzzleFlashAnimator
    {
        public static ConfigMap configMap;

        public static void Update(Game game, Entity entity, float dT)
        {
            var data = entity.animationData[Data.MainIndex];

            data.animationCurrentTime += dT;

            UpdateAnimatorType(game, entity, data);

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }

        private static void UpdateAnimatorType(Game game, Entity entity, Data data)
        {
            data.animatorType = AnimatorType.BlueMuzzleFlash;
        }
    }
}

/*
 * Drives a queen's two animation layers each tick, with slot 0 holding the body and slot 1 the
 * wings. For each layer it first picks the team-specific animator type and then hands the layer to
 * FlyerAnimator. The body step uses the queen move spec and the queen animation parameters. The
 * wing step also receives the body data it follows. Both config maps are static and start null, so
 * they must be assigned before Update runs.
 */
using GameLogic.ServerCommands;

namespace GameLogic.Animation
{
    public static class QueenAnimator
    {
        public static ConfigMap bodyConfigMap = null;
        public static ConfigMap wingsConfigMap = null;

        public static void Update(Game game, Entity entity, float dT, InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            // Update body
            var bodyData = entity.animationData[0];
            UpdateAnimatorType(game, entity, bodyData);
            // This runs before the wing step, which then reads the same bodyData this call has
            // just updated.
            FlyerAnimator.UpdateBody(game, entity, currentInputCommand, lastInputCommand, bodyData, dT, bodyConfigMap, QueenBrain.moveSpec, Game.gameConfiguration.animationParams.queen);

            // Update wings
            var wingData = entity.animationData[1];
            UpdateWingsAnimatorType(game, entity, wingData);
            FlyerAnimator.UpdateWings(game, entity, bodyData, wingData, dT, wingsConfigMap);
        }

        public static void UpdateAnimatorType(Game game, Entity entity, Data data)
        {
            Team team = game.GetEntityTeam(entity);
            // The black-team check comes first, so a black team gets the black skin whatever its
            // color; any color other than Blue falls through to gold.
            if (team.blackTeam == true)
            {
                data.animatorType = AnimatorType.BlackQueen;
            }
            else if (team.color == Team.Blue)
            {
                data.animatorType = AnimatorType.BlueQueen;
            }
            else
            {
                data.animatorType = AnimatorType.GoldQueen;
            }
        }

        static void UpdateWingsAnimatorType(Game game, Entity entity, Data data)
        {
            Team team = game.GetEntityTeam(entity);
            if (team.blackTeam == true)
            {
                data.animatorType = AnimatorType.BlackQueenWings;
            }
            else if (team.color == Team.Blue)
            {
                data.animatorType = AnimatorType.BlueQueenWings;
            }
            else
            {
                data.animatorType = AnimatorType.GoldQueenWings;
            }
        }
    }
}

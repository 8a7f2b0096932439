using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;

namespace GameLogic
{
    /// <summary>
    /// Movement of the snail: a rider drives it along its track towards its team's goal; without
    /// a rider it only falls until it lands. Gravity, air caps and drag come from the runner
    /// (RunnerBrain.UpdateParameters), the ground speed from the snail configuration.
    /// </summary>
    public static class SnailBrain
    {
        public static MoveSpec moveSpec;
        public static float horizontalAcceleration;

        public static void UpdateParameters(Game game, GameConfigurationSerializer.SnailParams snailParams)
        {
            horizontalAcceleration = snailParams.horizontalAcceleration;
            moveSpec.maxGroundedVelocityH = new Vector2(-snailParams.maxGroundVelocityH, snailParams.maxGroundVelocityH);
            moveSpec.speedBoostMaxGroundedVelocityH = moveSpec.maxGroundedVelocityH * Game.gameConfiguration.speedBoostMultiplier;
        }

        /// <summary>
        /// Holding the direction the snail faces (its team's goal) pushes it forward; anything else
        /// lets drag stop it. An eating snail stands still. The rider is carried along.
        /// </summary>
        public static void MoveSnailWithRunner(Game game, Entity runner, Entity snail, InputCommand currentInputCommand)
        {
            uint snailId = snail.id;
            bool forward = snail.facingRight ? currentInputCommand.right : currentInputCommand.left;
            if (snail.isSnailEating || !forward)
            {
                snail.ddP = Vector2.zero;
            }
            else
            {
                float acceleration = BrainHelpers.CalculateSpeed(snail, horizontalAcceleration);
                snail.ddP = new Vector2(snail.facingRight ? acceleration : -acceleration, 0f);
            }
            if (snail.isSnailEating)
            {
                snail.dP = Vector2.zero;
            }
            else
            {
                Simulation.MoveEntity(game, snail, currentInputCommand.deltaTime, true, moveSpec, game.simulationMemory);
            }

            if (snail.IsValid(snailId) && runner.isRidingSnail)
            {
                RunnerBrain.MoveRunnerForSnail(game, runner, snail);
            }
        }

        public static void MoveSnailNoRunner(Game game, Entity snail, float dT)
        {
            snail.ddP = Vector2.zero;
            Simulation.MoveEntity(game, snail, dT, true, moveSpec, game.simulationMemory);
        }
    }
}

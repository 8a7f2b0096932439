/*
 * Runs the warrior's per-frame control the same way QueenBrain.SharedThink does. It copies the
 * configured MoveSpec, lets the jump, dash, flight and horizontal helpers adjust the copy by ref,
 * updates the attack, and calls MoveEntity once. Unlike the queen, flight never allows a dive, and
 * air speed is also used for the dive state. When the current attack pauses on cooldown and the
 * entity is in its cooldown phase, all movement helpers are skipped. MoveEntity still runs, using
 * the unmodified copy of the spec.
 */
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
namespace GameLogic
{
    public static class WarriorBrain
    {
        public static float airSpeed;
        public static float groundSpeed;
        public static int flapAnimationFrames;
        public static Vector2 colliderOffset;
        public static Vector2 dim;
        public static Vector2 hitBoxColliderOffset;
        public static Vector2 hitBoxDim;
        public static GameConfigurationSerializer.JumpParams jumpParams;
        public static MoveSpec moveSpec;

        public static void UpdateParameters(GameConfigurationSerializer.WarriorParams warriorParams)
        {
            // The configuration's acceleration values are stored under speed names and passed to
            // GetHorizontalSpeed.
            airSpeed = warriorParams.horizontalAirAcceleration;
            groundSpeed = warriorParams.horizontalGroundAcceleration;
            flapAnimationFrames = warriorParams.flapAnimationFrames;

            colliderOffset = warriorParams.colliderOffset;
            dim = warriorParams.dim;
            hitBoxDim = warriorParams.hitBoxDim;
            hitBoxColliderOffset = warriorParams.hitBoxColliderOffset;
            jumpParams = warriorParams.jumpParams;

            moveSpec.UpdateFromGameConfiguration(warriorParams.moveSpec);
        }

        public static void SharedThink(Game game, Entity entity, ClientInputFrame inputFrame)
        {
            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            InputCommand lastInputCommand = inputFrame.lastInputCommand;
            float dT = currentInputCommand.deltaTime;

            // The copy keeps per-frame changes out of the shared spec.
            MoveSpec tempSpec = moveSpec;

            // update facing
            BrainHelpers.UpdateFacingDirection( game, entity, currentInputCommand );

            // update attack trigger
            AttackSystem.UpdateAttackTrigger(game, entity);

            GameConfigurationSerializer.FlightParams flightParams = Game.gameConfiguration.warrior.flight;

            // if not cooling down
            bool performMovement = true;

            // if not moving during a cool down then block all movements
            if ( entity.attack.pauseOnCooldown && AttackSystem.InCoolDownPhase( entity ) )
            {
                performMovement = false;
            }

            if ( performMovement )
            {
                // update jump
                BrainHelpers.HandleJump( game, entity, currentInputCommand, lastInputCommand, jumpParams, ref tempSpec );

                // update dash
                BrainHelpers.HandleDash( game, entity, inputFrame, ref tempSpec );

                // update flight
                BrainHelpers.HandleFlight( game, entity, currentInputCommand, lastInputCommand, ref tempSpec, false, flapAnimationFrames, ref flightParams );

                // update horizontal
                float horizontalSpeed = BrainHelpers.GetHorizontalSpeed( entity, groundSpeed, airSpeed, airSpeed );
                BrainHelpers.HandleHorizontalMovement( game, entity, currentInputCommand, horizontalSpeed, ref tempSpec );
            }

            // update attack
            AttackSystem.Update( game, entity, currentInputCommand, lastInputCommand, true );

            // move entity
            Simulation.MoveEntity( game, entity, dT, inputFrame.simulateChildren, tempSpec, game.simulationMemory );
        }
    }
}

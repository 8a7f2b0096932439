/*
 * Runs the queen's per-frame control from a client input frame. The work starts from a copy of the
 * configured MoveSpec, which the helpers adjust by ref before the entity is moved once with it.
 * Facing and the attack trigger are updated first. Jump, dash, flight and horizontal input then
 * shape the spec, and the attack update runs just before movement. UpdateParameters copies the
 * queen section of the configuration into the static fields, including separate normal and
 * horizontal collider and hit box shapes.
 */
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
namespace GameLogic
{
    public static class QueenBrain
    {
        public static Attack.Type attackType;
        public static float airSpeed;
        public static float diveSpeed;
        public static float groundSpeed;
        public static bool allowDive;
        public static int flapAnimationFrames;

        public static Vector2 colliderOffset;
        public static Vector2 dim;
        public static Vector2 hitBoxColliderOffset;
        public static Vector2 hitBoxDim;
        public static Vector2 horizontalColliderOffset;
        public static Vector2 horizontalDim;
        public static Vector2 horizontalHitBoxColliderOffset;
        public static Vector2 horizontalHitBoxDim;
        public static GameConfigurationSerializer.JumpParams jumpParams;
        public static MoveSpec moveSpec;

        public static void UpdateParameters( GameConfigurationSerializer.QueenParams queenParams )
        {
            // The configuration's acceleration values are stored under speed names. They are later
            // passed to GetHorizontalSpeed in ground, air, dive order.
            airSpeed = queenParams.horizontalAirAcceleration;
            diveSpeed = queenParams.horizontalDiveAcceleration;
            groundSpeed = queenParams.horizontalGroundAcceleration;
            allowDive = queenParams.allowDive;
            jumpParams = queenParams.jumpParams;
            flapAnimationFrames = queenParams.flapAnimationFrames;

            colliderOffset = queenParams.colliderOffset;
            dim = queenParams.dim;
            hitBoxDim = queenParams.hitBoxDim;
            hitBoxColliderOffset = queenParams.hitBoxColliderOffset;

            horizontalColliderOffset = queenParams.horizontalColliderOffset;
            horizontalDim = queenParams.horizontalDim;
            horizontalHitBoxDim = queenParams.horizontalHitBoxDim;
            horizontalHitBoxColliderOffset = queenParams.horizontalHitBoxColliderOffset;

            moveSpec.UpdateFromGameConfiguration( queenParams.moveSpec );
        }

        public static void SharedThink( Game game, Entity entity, ClientInputFrame inputFrame )
        {
            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            InputCommand lastInputCommand = inputFrame.lastInputCommand;
            // The step length comes from the client's input command, so replays of the same frame
            // use the same dT.
            float dT = currentInputCommand.deltaTime;

            // Per-frame changes go into this copy, so the shared spec is never modified.
            MoveSpec tempSpec = moveSpec;

            // The queen's flight section goes to HandleFlight together with allowDive and the flap
            // animation frame count.
            GameConfigurationSerializer.FlightParams flightParams = Game.gameConfiguration.queen.flight;

            // update facing
            BrainHelpers.UpdateFacingDirection( game, entity, currentInputCommand );

            // update attack trigger
            AttackSystem.UpdateAttackTrigger( game, entity );
            
            // update jump
            BrainHelpers.HandleJump( game, entity, currentInputCommand, lastInputCommand, jumpParams, ref tempSpec );

            // update dash
            BrainHelpers.HandleDash( game, entity, inputFrame, ref tempSpec );

            // update flight
            BrainHelpers.HandleFlight( game, entity, currentInputCommand, lastInputCommand, ref tempSpec, allowDive, flapAnimationFrames, ref flightParams );

            // update horizontal
            float horizontalSpeed = BrainHelpers.GetHorizontalSpeed( entity, groundSpeed, airSpeed, diveSpeed );
            BrainHelpers.HandleHorizontalMovement( game, entity, currentInputCommand, horizontalSpeed, ref tempSpec );

            // update attack
            AttackSystem.Update( game, entity, currentInputCommand, lastInputCommand, true );

            // move entity
            Simulation.MoveEntity( game, entity, dT, inputFrame.simulateChildren, tempSpec, game.simulationMemory );
        }
    }
}

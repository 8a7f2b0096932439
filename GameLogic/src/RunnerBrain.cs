/*
 * Holds the runner's tuning and its control logic. SharedThink handles input-driven movement, and
 * ServerThink handles server-only transitions. Helpers cover dropping and throwing berries and
 * riding a snail. While riding, SharedThink only handles jump-off and attacks. It returns early
 * while the runner is occupied, being eaten or at a berry deposit. Otherwise it runs the facing,
 * jump, dash, horizontal, wall-slide and attack updates before one MoveEntity call. ServerThink
 * steers a ridden snail, times transformations and reads gate menu input, throws berries on a jump
 * press, and closes gates. UpdateParameters also pushes the runner's gravity, velocity caps and
 * drags into SnailBrain's move spec.
 */
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;
using static GameLogic.Utility.SimulationUtility;

namespace GameLogic
{
    public static class RunnerBrain
    {
        public static float horizontalAcceleration;
        public static float wallSlideVelocity;
        public static GameConfigurationSerializer.JumpParams jumpParams;
        public static MoveSpec moveSpec;
        public static Vector2 dim;
        public static Vector2 colliderOffset;
        public static Vector2 hitBoxColliderOffset;
        public static Vector2 hitBoxDim;

        public static Quadratic jumpQuadratic = new Quadratic(-.5345267f, 2.6699042f, -.14069384f);
        /// <summary>
        /// Computed once when the type initializes, by shifting jumpQuadratic by its own
        /// x-intercept distance.
        /// </summary>
        public static Quadratic jumpQuadraticTranslated = jumpQuadratic.Translate(jumpQuadratic.xInterceptDistance);

        public static Attack.Type attackType;

        public static void UpdateParameters( GameConfigurationSerializer.RunnerParams runnerParams )
        {
            horizontalAcceleration = runnerParams.horizontalAcceleration;
            wallSlideVelocity = runnerParams.wallSlideVelocity;

            dim = runnerParams.dim;
            colliderOffset = runnerParams.colliderOffset;
            hitBoxDim = runnerParams.hitBoxDim;
            hitBoxColliderOffset = runnerParams.hitBoxColliderOffset;
            jumpParams = runnerParams.jumpParams;

            moveSpec.UpdateFromGameConfiguration( runnerParams.moveSpec );

            // The line above refreshes moveSpec first, so the snail receives the newly configured
            // values.
            SnailBrain.moveSpec.gravity = moveSpec.gravity;
            SnailBrain.moveSpec.maxGroundedVelocityH = moveSpec.maxGroundedVelocityH;
            SnailBrain.moveSpec.maxGroundedVelocityV = moveSpec.maxGroundedVelocityV;
            SnailBrain.moveSpec.maxAirVelocityH = moveSpec.maxAirVelocityH;
            SnailBrain.moveSpec.maxAirVelocityV = moveSpec.maxAirVelocityV;
            SnailBrain.moveSpec.groundDrag = moveSpec.groundDrag;
            SnailBrain.moveSpec.airDrag = moveSpec.airDrag;
        }

        public static void SharedThink( Game game, Entity entity, ClientInputFrame inputFrame )
        {
            MoveSpec tempSpec = moveSpec;

            // The id is captured so that, after MoveEntity, IsValid can tell whether this is still
            // the same live entity before ddP is written.
            uint prevEntityID = entity.id;

            InputCommand currentInputCommand = inputFrame.currentInputCommand;
            InputCommand lastInputCommand = inputFrame.lastInputCommand;

            // if on snail
            if ( entity.isRidingSnail )
            {
                Entity mount = game.gameState.GetEntityReferenceOfType( entity, Entity.EntityType.Snail );

                // While the snail is eating, jump input is ignored and the rider stays mounted.
                if ( !mount.isSnailEating )
                {
                    // update jump
                    BrainHelpers.HandleJump( game, entity, currentInputCommand, lastInputCommand, jumpParams, ref tempSpec );

                    // A successful jump is the only way off the snail in this method.
                    if ( entity.didJump )
                    {
                        MatchGameMode.DisengageSnail( game, entity );
                    }
                }

                // update attack
                AttackSystem.Update( game, entity, currentInputCommand, lastInputCommand, true );
                // Riders skip MoveEntity here. MoveRunnerForSnail sets their position from the
                // snail instead.
                return;
            }
            else
            {
                // In these states the runner gets no facing, jump, movement or attack update this
                // frame.
                if ( entity.isOccupied || entity.isBeingEatenBySnail || entity.berryDepositInteractionType != Entity.BerryDepositInteractionType.None )
                    return;

                // if switched directions
                if ( BrainHelpers.UpdateFacingDirection( game, entity, currentInputCommand ) && entity.isGrounded )
                {
                    // Dust appears only when a direction change happens on the ground.
                    game.AddDustEntity( entity, Game.animationStates.large );
                }

                // Runners never flap, so the flag is cleared every frame.
                entity.isFlapping = false;

                // update jump
                BrainHelpers.HandleJump( game, entity, currentInputCommand, lastInputCommand, jumpParams, ref tempSpec );

                // update dash
                BrainHelpers.HandleDash( game, entity, inputFrame, ref tempSpec );

                // update horizontal
                float horizontalSpeed = BrainHelpers.GetHorizontalSpeed( entity, horizontalAcceleration, horizontalAcceleration, horizontalAcceleration );
                BrainHelpers.HandleHorizontalMovement( game, entity, currentInputCommand, horizontalSpeed, ref tempSpec );

                // do not wall slide if jumped
                if ( !entity.didJump )
                    BrainHelpers.HandleWallSlide( game, entity, wallSlideVelocity, currentInputCommand, ref tempSpec );

                // update attack
                AttackSystem.Update( game, entity, currentInputCommand, lastInputCommand, true );
            }

            // move entity
            Simulation.MoveEntity( game, entity, currentInputCommand.deltaTime, inputFrame.simulateChildren, tempSpec, game.simulationMemory );

            if ( entity.IsValid( prevEntityID ) )
            {
                // Acceleration is zeroed after the move so it does not carry into the next frame.
                entity.ddP = Vector2.zero;
            }
        }

        // Server
        public static void ServerThink( Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand )
        {
            if ( entity.isRidingSnail )
            {
                Entity mount = game.gameState.GetEntityReferenceOfType( entity, Entity.EntityType.Snail );

                // Riders are always treated as grounded.
                entity.isGrounded = true;

                if ( Game.gameConfiguration.snail.allowRiderToFaceBackwards )
                {
                    // update facing
                    BrainHelpers.UpdateFacingDirection( game, entity, currentInputCommand );
                }

                // update snail being mounted
                SnailBrain.MoveSnailWithRunner( game, entity, mount, currentInputCommand );
            }

            // If Transforming
            else if ( entity.IsTransforming() )
            {
                // Finish transformation
                if ( game.gameState.serverTime > entity.serverTimeToTransform )
                {
                    MatchGameMode.FinishTransformation( game, entity, currentInputCommand, lastInputCommand );
                }
                // transformation menu input
                else
                {
                    TransformGate transGate = game.gameState.GetGateByEntityID( entity.gateEnteredId );
                    Entity gateRep = game.gameState.GetEntityByEntityID( entity.gateEnteredId );

                    // Despite its name, this local holds the selected upgrade index. It is written
                    // back only when GetSelectedUpgrade reports a change.
                    uint tempSpec = gateRep.selectedUpgradeIndex;
                    if ( UpgradeSelector.GetSelectedUpgrade( currentInputCommand, lastInputCommand, gateRep, transGate, ref tempSpec ) )
                    {
                        gateRep.selectedUpgradeIndex = tempSpec;
                    }
                }
            }

            var berryThrow = Game.gameConfiguration.runner.berryThrow;
            if ( berryThrow.enabled )
            {
                // update berry throw
                if ( !AttackSystem.InCoolDownPhase( entity )
                    && entity.serverTimeToTransform <= 0.0f
                    && !currentInputCommand.alertOrEmote
                    && InputCommand.ButtonPressed( InputCommand.Button.JUMP, currentInputCommand, lastInputCommand ) )
                {
                    var throwParams = ( entity.isRidingSnail ? Game.gameConfiguration.runner.berryThrowSnail : berryThrow );
                    HandleBerryThrow( game, entity, throwParams );
                }
            }

            // check if done transforming
            if ( entity.serverTimeToTransform > 0.0f && game.gameState.serverTime >= entity.serverTimeToTransform )
            {
                Entity transformTo = game.gameState.GetEntityByEntityID( entity.gateEnteredId );

                // The transformation happens only into a gate that is uncoloured or matches the
                // runner's team. Otherwise the gate is deactivated.
                if ( transformTo.teamColor == Team.None || transformTo.teamColor == entity.teamColor )
                {
                    MatchGameMode.TransformEntity( game, entity, transformTo );
                }
                else
                {
                    // attempt to force close the transform gate on other on the opponent gate of incorrect color
                    MatchGameMode.DeactivateGate( game, entity );
                }
            }
            else if ( entity.gateEnteredId != 0 && !entity.isOccupied && !entity.isHoldingBerry )
            {
                MatchGameMode.DeactivateGate( game, entity );
            }
        }

        internal static void DropBerry( Game game, Entity entity )
        {
            // drop berry
            Entity berry = game.AddBerryEntity();

            // The berry lands one unit behind the runner's facing and half a unit up. Facing right
            // at x 5, it appears at x 4.
            float dropdir = entity.facingRight ? -1.0f : 1.0f;
            Simulation.ChangeEntityPosition( game, berry, new Vector2( entity.pos.x + dropdir, entity.pos.y + 0.5f ) );
            entity.isHoldingBerry = false;
            entity.AssignPlayerInteractionLayer();
        }

        // AFTER berry simulation phase
        private static void HandleBerryThrow( Game game, Entity entity, GameConfigurationSerializer.BerryThrow berryThrow )
        {
            if ( entity.isHoldingBerry )
            {
                Vector2 offset = berryThrow.offset;
                // The configured offset points right, so it is mirrored when the runner faces
                // left.
                offset.x = entity.facingRight ? offset.x : -offset.x;

                // we need to check here for potential overlapping wall entities
                Entity berryClone = game.AddBerryEntity();
                Simulation.ChangeEntityPosition( game, berryClone, entity.pos );
                Simulation.WarpTraversal traversal = Simulation.CheckForWarp( game, berryClone, offset );
                var passiveCollisionResponses = game.simulationMemory.passiveCollisionResponses;
                // The shared collision list is cleared because simulationMemory is reused between
                // traces.
                passiveCollisionResponses.Clear();

                var traceContext = game.world.TraceEntity( game, berryClone, offset );
                var traceEntities = traceContext.entities;

                Simulation.PassiveObjectCollisionResponse collisionResponse = new Simulation.PassiveObjectCollisionResponse();
                for ( int i = 0; i < traceEntities.Count; ++i )
                {
                    Entity traceEntity = traceEntities[i];
                    if ( traceEntity.isWall )
                    {
                        Simulation.WarpTraversal walltraversal = Simulation.GetWarpTraversalForEntity( game, traceEntity );
                        Simulation.TraceCollision( game, traversal, walltraversal, berryClone, traceEntity, offset, ref collisionResponse, passiveCollisionResponses, game.simulationMemory );
                        if ( collisionResponse.hitEntity != null )
                        {
                            // The first wall hit is enough to cancel the throw.
                            break;
                        }
                    }
                }
                // The trace context is released before the early return below, so it is freed in
                // both outcomes.
                game.world.ReleaseTraceContext( traceContext );

                if ( collisionResponse.hitEntity != null )
                {
                    game.RemoveEntity( berryClone.id );
                    return;
                }

                // trigger new attack
                entity.triggeredNewAttack = true;

                // make thrown
                BerryBrain.MakeBerryThrown( berryClone, entity );

                // calculate velocity
                float degreesToRadians = (berryThrow.degrees * 3.1415927f) / 180.0f;
                float throwBerrySpeed = berryThrow.velocity;
                Vector2 berryPos = Simulation.TraceRay( game, entity.pos, offset );
                Vector2 throwVelocity = Vector2.right * throwBerrySpeed;
                throwVelocity = throwVelocity.Rotate( degreesToRadians );
                throwVelocity.x = entity.facingRight ? throwVelocity.x : -throwVelocity.x;

                // use runner dP to modify velocity
                Vector2 velocity = ((entity.dP * berryThrow.velocityMultiplier) + throwVelocity);

                berryClone.dP = velocity;
                // The berry is placed at the point TraceRay returns along the offset from the
                // runner.
                Simulation.ChangeEntityPosition( game, berryClone, berryPos );

                entity.isHoldingBerry = false;
                entity.AssignPlayerInteractionLayer();
            }
        }

        // Shared
        internal static void MoveRunnerForSnail( Game game, Entity entity, Entity snail )
        {
            // Dead runners are not repositioned.
            if ( !entity.died )
            {
                uint prevEntityId = entity.id;

                float offset = Game.gameConfiguration.animationParams.runner.snailRiderOffset.x;
                // The rider offset is mirrored with facing, so a left-facing rider sits on the
                // other side of the snail.
                if ( !entity.facingRight )
                    offset = -offset;
                Simulation.ChangeEntityPosition( game, entity, new Vector2( snail.pos.x + offset, snail.pos.y + Game.gameConfiguration.animationParams.runner.snailRiderOffset.y ) );
                // Changing position can invalidate the entity, so velocity and flags are written
                // only if the id is still valid.
                if ( entity.IsValid( prevEntityId ) )
                {
                    // The rider copies the snail's horizontal motion and has its vertical motion
                    // zeroed, so it stays on the snail.
                    entity.dP = new Vector2( snail.dP.x, 0 );
                    entity.ddP = new Vector2( snail.ddP.x, 0 );
                    entity.didJump = false;
                    entity.isGrounded = true;
                }
            }
        }
    }
}

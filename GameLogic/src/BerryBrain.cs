/*
 * Holds the shared tuning for berries and, on each server tick, switches a berry between its
 * regular and thrown states based on its speed. A thrown berry's air drag grows the longer it
 * flies, and then the berry is moved through the simulation. The static fields keep their default
 * values until UpdateParameters copies them from configuration. A berry becomes thrown either
 * through MakeBerryThrown with a thrower or, when looseBerryCanBecomeThrown is set, when a loose
 * berry gets fast enough.
 */
using GameLogic.Math;
using GameLogic.ServerCommands;
using GameLogic.Utility;

namespace GameLogic
{
    public static class BerryBrain
    {
        public static MoveSpec moveSpec;

        public static Vector2 kickImpulse;
        public static Vector2 shieldPushImpulse;

        public static bool looseBerryCanBecomeThrown;
        public static float thrownBerryAirDragMultiplier;

        public static void UpdateParameters( GameConfigurationSerializer.BerryParams berryParams )
        {
            moveSpec.UpdateFromGameConfiguration( berryParams.moveSpec );

            kickImpulse = berryParams.kickImpulse;
            shieldPushImpulse = berryParams.shieldPushImpulse;
            looseBerryCanBecomeThrown = berryParams.looseBerryCanBecomeThrown;
            thrownBerryAirDragMultiplier = berryParams.thrownBerryAirDragMultiplier;
        }

        public static void ServerThink( Game game, Entity entity, float dT )
        {
            float throwVelocity = Game.gameConfiguration.runner.berryThrow.minThrownBerryVelocity;

            // handle drop if slows below threshold
            if ( entity.dP.squareMagnitude < ( throwVelocity * throwVelocity ) )
            {
                if ( entity.isThrownBerry )
                {
                    MakeBerryRegular( entity );
                }
            }
            // is not thrown berry previously
            else if ( !entity.isThrownBerry && looseBerryCanBecomeThrown )
            {
                MakeBerryThrown( entity );
            }

            // moveSpec is used without being constructed, so it is a value type. This copy lets
            // the drag be scaled for this tick only, without changing the shared spec.
            MoveSpec tempSpec = moveSpec;
            if ( entity.isThrownBerry )
            {
                // attackTime counts seconds since the throw and is reset by MakeBerryThrown.
                entity.attackTime += dT;
                // Drag scales linearly with flight time. With attackTime 0.5 and a multiplier of
                // 2, airDrag is multiplied by 1 + 0.5*2 = 2.
                tempSpec.airDrag *= 1.0f + ( entity.attackTime * thrownBerryAirDragMultiplier );
            }

            Simulation.MoveEntity( game, entity, dT, true, tempSpec, game.simulationMemory );
        }

        public static void MakeBerryRegular( Entity entity )
        {
            entity.isThrownBerry = false;
            // Regular berries get a near-zero mass, while thrown berries take their mass from the
            // throw configuration.
            entity.mass = 0.001f;
            // Clearing the reference count drops the thrower link that MakeBerryThrown may have
            // added.
            entity.entityReferenceCount = 0;
        }

        public static void MakeBerryThrown( Entity entity, Entity thrower = null )
        {
            entity.isThrownBerry = true;
            entity.mass = Game.gameConfiguration.runner.berryThrow.mass;
            // Restarting attackTime makes the drag growth in ServerThink start again from the base
            // drag.
            entity.attackTime = 0.0f;
            if ( thrower != null )
            {
                entity.AddEntityReferenceId( thrower.id );
            }
        }
    }
}

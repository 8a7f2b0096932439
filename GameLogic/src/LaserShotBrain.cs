/*
 * Moves a laser shot each server tick and, while the shot is narrower than visualDim.x, stretches
 * both the shot and its linked visual entity by the horizontal distance travelled. The shot's
 * width is capped at the laser attack width and the visual's width at visualDim. A move can pass
 * through warps, so the new position is mapped back through the crossed traversals to measure the
 * distance in the frame the shot started in. The shot is then re-centred so its leading edge stays
 * where the move left it and the added width reaches back along its path.
 */
using GameLogic.Math;
using GameLogic.Utility;
using System;
using System.Collections.Generic;

namespace GameLogic
{
    public static class LaserShotBrain
    {
        public static MoveSpec moveSpec;
        public static Vector2 visualDim;

        public static void UpdateParameters( GameConfigurationSerializer.LaserShotParams laserShotParams )
        {
            moveSpec.UpdateFromGameConfiguration( laserShotParams.moveSpec );
            visualDim = laserShotParams.visualDim;
        }

        public static void ServerThink( Game game, Entity entity, float dT )
        {
            // get visual ref
            Entity vizEntity = game.gameState.GetEntityReferenceOfType( entity, Entity.EntityType.LaserShotViz );

            Vector2 attackDim = Attack.GetAttack( Attack.Type.Laser ).attackDim;
            Vector2 maxVizDim = visualDim;
            // The position and both widths are captured before MoveEntity changes them. The
            // stretch is measured against these values.
            Vector2 prevPos = entity.pos;
            float entityWidth = entity.dim.x;
            float vizWidth = vizEntity.dim.x;

            Simulation.MoveEntity( game, entity, dT, true, moveSpec, game.simulationMemory );

            // adjust viz size
            if ( entityWidth < maxVizDim.x )
            {
                // convert new position back through time
                Vector2 newPos = entity.pos;
                List<Simulation.WarpTraversal> warpTraversalsCrossed = game.simulationMemory.warpTraversalsCrossed;
                int numTraversals = warpTraversalsCrossed.Count;
                // Traversals are undone from last to first, which is the reverse of the order in
                // which they were crossed.
                while ( --numTraversals >= 0 )
                {
                    Simulation.WarpTraversal t = warpTraversalsCrossed[numTraversals];
                    newPos = Simulation.ReverseTransformPointThroughWarpTraversal( newPos, t );
                }

                Vector2 delta = newPos - prevPos;
                Vector2 origPos = entity.pos;

                // attack width
                float entityUnclampWidth = entityWidth + System.Math.Abs( delta.x );
                float vizUnclampWidth = vizWidth + System.Math.Abs( delta.x );

                float entityNewWidth = entityUnclampWidth;
                float vizNewWidth = vizUnclampWidth;

                if ( entityNewWidth > attackDim.x )
                    entityNewWidth = attackDim.x;
                if ( vizNewWidth > maxVizDim.x )
                    vizNewWidth = maxVizDim.x;

                // to adjust center
                int dir = entity.dP.x > 0 ? 1 : -1;

                // The centre shifts back against the travel direction by half the growth. With
                // origPos.x 10, dir 1, and width going from 1 to 1.6, x becomes 9.7, so the front
                // edge stays at 10.5.
                float x = ( origPos.x + ( 0.5f * dir * ( entityWidth - entityNewWidth ) ) );

                Simulation.SetEntityDim( game, entity, new Vector2( entityNewWidth, entity.dim.y ) );
                Vector2 pos = entity.pos;
                pos.x = x;
                Simulation.ChangeEntityPosition( game, entity, pos, false );

                // The visual entity only has its width changed here. Its position is left to
                // whatever else places it.
                Simulation.SetEntityDim( game, vizEntity, new Vector2( vizNewWidth, vizEntity.dim.y ) );
            }
        }
    }
}

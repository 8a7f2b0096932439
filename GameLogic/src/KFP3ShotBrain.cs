/*
 * Keeps one movement spec loaded from configuration and moves each entity with it, children
 * included, over the elapsed time.
 */
namespace GameLogic
{
    public static class KFP3ShotBrain
    {
        /// <summary>
        /// Static, so one spec is shared by every entity this brain moves; UpdateParameters changes
        /// it for all of them.
        /// </summary>
        public static MoveSpec moveSpec;

        public static void UpdateParameters(GameLogic.Utility.GameConfigurationSerializer.KFP3ShotParams kfp3ShotParams)
        {
            moveSpec.UpdateFromGameConfiguration(kfp3ShotParams.moveSpec);
        }

        public static void ServerThink(Game game, Entity entity, float dT)
        {
            Simulation.MoveEntity(game: game, entity: entity, dT: dT, simulateChildren: true, spec: moveSpec, memory: game.simulationMemory);
        }
    }
}

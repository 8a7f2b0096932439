namespace GameLogic
{
    public static class KFP3ShotBrain
    {
        /// <summary>
        /// Shared by every shot of this kind, so a configuration update changes all shots at once.
        /// </summary>
        public static MoveSpec moveSpec;

        public static void UpdateParameters(GameLogic.Utility.GameConfigurationSerializer.KFP3ShotParams kfp3ShotParams)
        {
            moveSpec.UpdateFromGameConfiguration(kfp3ShotParams.moveSpec);
        }

        public static void ServerThink(Game game, Entity entity, float dT)
        {
            // explode: true makes the shot detonate on impact instead of stopping.
            Simulation.MoveEntity(game: game, entity: entity, dT: dT, explode:true, spec: moveSpec, logger: game.simulationMemory);
        }
    }
}

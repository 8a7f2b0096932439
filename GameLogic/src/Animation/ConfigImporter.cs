/*
 * Reads a JSON file or byte array that holds one list of state configs per animated object. Each
 * list becomes a ConfigMap keyed by state id, and the maps are stored in the static fields of the
 * animators. Import or ImportFromByes must run before those animators update, because their maps
 * start unset. Calling either one again replaces every map assigned in UpdateAnimators in one
 * pass.
 */
using GameLogic.Interfaces;
using GameLogic.Utility;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace GameLogic.Animation
{
    /// <summary>
    /// Only fields marked JsonProperty are read, and each is filled from the JSON key of the same
    /// name.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class ConfigImporter
    {
        [JsonProperty]public List<Config> berryOffering;
        [JsonProperty]public List<Config> berryStacks;
        [JsonProperty]public List<Config> brokenShield;
        [JsonProperty]public List<Config> runner;
        [JsonProperty]public List<Config> warrior;
        [JsonProperty]public List<Config> warriorWings;
        [JsonProperty]public List<Config> queen;
        [JsonProperty]public List<Config> queenWings;
        [JsonProperty]public List<Config> dust;
        [JsonProperty]public List<Config> laserMuzzleShot;
        [JsonProperty]public List<Config> laserShot;
        [JsonProperty]public List<Config> laserWeapon;
        [JsonProperty]public List<Config> shield;
        [JsonProperty]public List<Config> snail;
        [JsonProperty]public List<Config> queenSpawn;
        [JsonProperty] public List<Config> morningStarAttack;
        [JsonProperty] public List<Config> transformGate;
        [JsonProperty] public List<Config> transformGateUpgrade;

        /// <summary>
        /// The using block disposes the platform's stream once deserialization ends, even if it
        /// throws.
        /// </summary>
        public static ConfigImporter LoadConfig(IPlatform platform, string filePath)
        {
            ConfigImporter configImporter;
            using (Stream stream = platform.LoadResource(filePath))
            {
                configImporter = DeserializeFromStream(stream);
            }
            return configImporter;
        }

        public static void Import(States animationStates, IPlatform platform, string filePath)
        {
            ConfigImporter configImporter = LoadConfig(platform, filePath);
            UpdateAnimators(animationStates, configImporter);
        }

        /// <summary>
        /// Does the same as Import but reads from bytes already in memory rather than from a
        /// platform resource.
        /// </summary>
        public static void ImportFromByes(States animationStates, byte[] bytes)
        {
            MemoryStream stream = new MemoryStream(bytes);
            stream.Seek(0, SeekOrigin.Begin);

            ConfigImporter configImporter = DeserializeFromStream(stream);
            UpdateAnimators(animationStates, configImporter);
        }

        /// <summary>
        /// Each list handed to CreateConfigMap must have been present in the JSON. A missing key
        /// leaves the list null, and building that map then throws on configs.Count.
        /// </summary>
        private static void UpdateAnimators(States animationStates, ConfigImporter config)
        {
            Game.staticLogger.Debug("Updating animation configuration");
            BerryStackAnimator.configMap = CreateConfigMap(animationStates, config.berryStacks);
            RunnerAnimator.configMap = CreateConfigMap(animationStates, config.runner);
            RunnerAnimator.berryOfferingConfigMap = CreateConfigMap(animationStates, config.berryOffering);
            WarriorAnimator.bodyConfigMap = CreateConfigMap(animationStates, config.warrior);
            WarriorAnimator.wingsConfigMap = CreateConfigMap(animationStates, config.warriorWings);
            QueenAnimator.bodyConfigMap = CreateConfigMap(animationStates, config.queen);
            QueenAnimator.wingsConfigMap = CreateConfigMap(animationStates, config.queenWings);
            DustAnimator.configMap = CreateConfigMap(animationStates, config.dust);
            LaserMuzzleFlashAnimator.configMap = CreateConfigMap(animationStates, config.laserMuzzleShot);
            LaserShotAnimator.configMap = CreateConfigMap(animationStates, config.laserShot);
            LaserWeaponAnimator.configMap = CreateConfigMap(animationStates, config.laserWeapon);
            ShieldAnimator.configMap = CreateConfigMap(animationStates, config.shield);
            SnailAnimator.configMap = CreateConfigMap(animationStates, config.snail);
            QueenSpawnAnimator.configMap = CreateConfigMap(animationStates, config.queenSpawn);
            TransformGateAnimator.gateConfigMap = CreateConfigMap(animationStates, config.transformGate);
            TransformGateAnimator.upgradeConfigMap = CreateConfigMap(animationStates, config.transformGateUpgrade);
        }

        public static ConfigImporter DeserializeFromStream(Stream stream)
        {
            return GameLogic.Utility.JsonSerializer.DeserializeFromStream<ConfigImporter>(stream);
        }

        /// <summary>
        /// Turns each config's name into a state id through the States table. When two entries
        /// resolve to the same id, the later one in list order wins, because the indexer
        /// overwrites.
        /// </summary>
        private static ConfigMap CreateConfigMap(States animationStates, List<Config> configs)
        {
            ConfigMap configMap = new ConfigMap();
            for (int i = 0; i < configs.Count; ++i)
            {
                Config config = configs[i];
                configMap[animationStates.StateNameToID(config.name)] = config;
            }

            return configMap;
        }
    }
}

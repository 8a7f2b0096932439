/*
 * Defines the JSON form of a map's entities and reads or writes an array of them through
 * JsonSerializer.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace GameLogic.Utility
{
    public static class MapJSONSerializer
    {
        /// <summary>
        /// Count is not an entity kind; it equals the number of kinds before it, 19. If enums are
        /// written as numbers, as Newtonsoft does by default, inserting or reordering members
        /// changes the meaning of existing map files.
        /// </summary>
        public enum EntityType
        {
            Collider,
            BerryStack,
            SpawnLocationQueen,
            SpawnLocationRunner,
            TransformGate,
            Snail,
            SnailGate,
            SnailRope,
            Warp,
            BombGate,
            RunnerReadyPlatform,
            QueenReadyPlatform,
            BerryDeposit,
            BerryDepositBase,
            StartGate,
            QueenWall,
            QueenDashAdjustZone,
            BaseAlert,
            Moon,
            Count
        }

        /// <summary>
        /// With OptIn, only members marked JsonProperty are read or written, so a new field needs
        /// the attribute to reach the file.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class Entity
        {
            [JsonProperty]
            public int entityID;
            [JsonProperty]
            public byte tag;
            [JsonProperty]
            public EntityType type;
            [JsonProperty]
            public Team.Color team;
            [JsonProperty]
            public float positionX;
            [JsonProperty]
            public float positionY;
            [JsonProperty] 
            public float colliderOffsetX;
            [JsonProperty]
            public float colliderOffsetY;
            [JsonProperty]
            public float dimX;
            [JsonProperty]
            public float dimY;
            [JsonProperty]
            public float radius;
            [JsonProperty]
            public bool hasFriction;
            [JsonProperty]
            public int entityReference;  // Use depends on entity type (e.g. warpID)
            [JsonProperty]
            public GameLogic.Entity.WarpDirection warpDirection; // Only relevant for warp entities
            [JsonProperty]
            public float rotationInRadians;
            [JsonProperty]
            public int order; // Used for sorting entities (SpawnLocationRunner and SpawnLocationQueen)
            [JsonProperty]
            public List<Upgrade.Type> upgrades;

            // AI Stuff
            [JsonProperty]
            public bool ai;             // Defaults to false ( if true, one player will be spawn here )
            [JsonProperty]
            public Tutorial.AIObjective.Type aiObjective;  // Defaults to none

            /// <summary>
            /// The list is created here so a map entry without an upgrades property still gets an
            /// empty list rather than null.
            /// </summary>
            public Entity()
            {
                upgrades = new List<Upgrade.Type>();
            }
        }

        public static void Serialize(Entity[] entities, string filePath)
        {
            JsonSerializer.Serialize(entities, filePath);
        }

        public static Entity[] Deserialize(Stream stream)
        {
            Entity[] entities = null;
            // Reads the whole stream as one array of entities.
            entities = JsonSerializer.DeserializeFromStream<Entity[]>(stream);
            return entities;
        }
    }
}

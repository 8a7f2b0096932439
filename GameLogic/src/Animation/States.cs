/*
 * Holds the numeric ID of every named animation state, loaded from a JSON resource with
 * Newtonsoft.Json, and looks up an ID by field name. Because of OptIn, only fields marked
 * JsonProperty are read or written. The name map is built by reflection after loading, so
 * StateNameToID works only on an instance that went through DeserializeFromResource or a direct
 * PopulateNameToIDMap call. The animators read these IDs through Game.animationStates.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Reflection;

namespace GameLogic.Animation
{
    [JsonObject(MemberSerialization.OptIn)]
    public class States
    {
        [JsonProperty]
        public int alert;
        [JsonProperty]
        public int anger;
        [JsonProperty]
        public int attack;
        [JsonProperty]
        public int breaking;
        [JsonProperty]
        public int broken;
        [JsonProperty]
        public int burst;
        [JsonProperty]
        public int closed;
        [JsonProperty]
        public int confirmed;
        [JsonProperty]
        public int confused;
        [JsonProperty]
        public int dash;
        [JsonProperty]
        public int deposit;
        [JsonProperty]
        public int dive;
        [JsonProperty]
        public int eat;
        [JsonProperty]
        public int eatSpeed;
        [JsonProperty]
        public int empty;
        [JsonProperty]
        public int exitBerry;
        [JsonProperty]
        public int exitJump;
        [JsonProperty]
        public int fall;
        [JsonProperty]
        public int fallLong;
        [JsonProperty]
        public int fiveBerries;
        [JsonProperty]
        public int flap;
        [JsonProperty]
        public int flyDirectional;
        [JsonProperty]
        public int flyIdle;
        [JsonProperty]
        public int fourBerries;
        [JsonProperty]
        public int idle;
        [JsonProperty]
        public int initial;
        [JsonProperty]
        public int jump;
        [JsonProperty]
        public int land;
        [JsonProperty]
        public int large;
        [JsonProperty]
        public int look;
        [JsonProperty]
        public int love;
        [JsonProperty]
        public int move;
        [JsonProperty]
        public int none;
        [JsonProperty]
        public int oneBerry;
        [JsonProperty]
        public int offerBerry;
        [JsonProperty]
        public int opening;
        [JsonProperty]
        public int rideSnail;
        [JsonProperty]
        public int run;
        [JsonProperty]
        public int selected;
        [JsonProperty]
        public int sixBerries;
        [JsonProperty]
        public int small;
        [JsonProperty]
        public int spawning;
        [JsonProperty]
        public int spawnStart;
        [JsonProperty]
        public int spawnEnd;
        [JsonProperty]
        public int taunt;
        [JsonProperty]
        public int threeBerries;
        [JsonProperty]
        public int twoBerries;
        [JsonProperty]
        public int unselected;

        /// <summary>
        /// This map is not serialized and stays null until PopulateNameToIDMap runs.
        /// </summary>
        Dictionary<string, int> nameToIDMap;

        // after deserializing, we need to populate a hashable dict
        // of state name -> state ID pairs
        public void PopulateNameToIDMap()
        {
            nameToIDMap = new Dictionary<string, int>();

            // The Public flag leaves out this private map, and DeclaredOnly limits the scan to
            // fields declared in this class. Any public field added here becomes a lookup key
            // under its exact C# name, for example "eatSpeed".
            FieldInfo[] fields = this.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            foreach (FieldInfo field in fields)
            {
                // Indexer assignment overwrites rather than throws, so two fields holding the same
                // ID are both accepted.
                nameToIDMap[field.Name] = (int)field.GetValue(this);
            }
        }

        public int StateNameToID(string stateName)
        {
            // An unknown name throws KeyNotFoundException, and calling this before the map is
            // built throws a NullReferenceException.
            return nameToIDMap[stateName];
        }


        /// <summary>
        /// Writes only the JsonProperty fields, not the name map.
        /// </summary>
        public static void Serialize(States states, string filePath)
        {
            GameLogic.Utility.JsonSerializer.Serialize(states, filePath);
        }

        public static States DeserializeFromResource(GameLogic.Interfaces.IPlatform platform, string filePath)
        {
            States states = GameLogic.Utility.JsonSerializer.DeserializeFromResource<States>(platform, filePath);
            states.PopulateNameToIDMap();
            return states;
        }
    }
}

/*
 * One animation state's settings read from JSON: the state name, its duration, and whether it
 * loops.
 */
using Newtonsoft.Json;

namespace GameLogic.Animation
{
    [JsonObject(MemberSerialization.OptIn)]
    public class Config
    {
        [JsonProperty] public string name;
        [JsonProperty] public float duration;
        [JsonProperty] public bool loop;
    }
}

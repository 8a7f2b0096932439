using Newtonsoft.Json;
using GameLogic.Interfaces;

namespace GameLogic.Utility
{
    /// <summary>
    /// The build's version, read from the version resource that ships with the data. Client and
    /// server compare it in the connection handshake.
    /// </summary>
    public static class Version
    {
        public const string ResourceName = "Version.json";

        [JsonObject(MemberSerialization.OptIn)]
        public class VersionInfo
        {
            [JsonProperty]
            public string version;
        }

        public static VersionInfo GetVersionInfo(IPlatform platform)
        {
            return JsonSerializer.DeserializeFromResource<VersionInfo>(platform, ResourceName);
        }

        public static string GetVersion(IPlatform platform)
        {
            return GetVersionInfo(platform).version;
        }
    }
}

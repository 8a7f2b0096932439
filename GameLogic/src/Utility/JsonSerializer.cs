using System.IO;
using System.Text;
using Newtonsoft.Json;
using GameLogic.Interfaces;

namespace GameLogic.Utility
{
    /// <summary>
    /// The project's JSON reading and writing, over Newtonsoft.Json. Text is UTF-8 without a byte
    /// order mark.
    /// </summary>
    public static class JsonSerializer
    {
        static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        };

        public static void Serialize(object value, string filePath)
        {
            File.WriteAllText(filePath, JsonConvert.SerializeObject(value, Formatting.Indented, settings), new UTF8Encoding(false));
        }

        public static byte[] Serialize(object value)
        {
            return new UTF8Encoding(false).GetBytes(JsonConvert.SerializeObject(value, settings));
        }

        /// <summary>
        /// filePath is a resource name the platform resolves.
        /// </summary>
        public static T DeserializeFromResource<T>(IPlatform platform, string filePath)
        {
            using (Stream stream = platform.LoadResource(filePath))
            {
                return DeserializeFromStream<T>(stream);
            }
        }

        /// <summary>
        /// The stream is left open for the caller to dispose.
        /// </summary>
        public static T DeserializeFromStream<T>(Stream stream)
        {
            using (var reader = new StreamReader(stream, Encoding.UTF8, true, 1024, true))
            using (var jsonReader = new JsonTextReader(reader))
            {
                return Newtonsoft.Json.JsonSerializer.Create(settings).Deserialize<T>(jsonReader);
            }
        }

        public static T DeserializeFromPath<T>(string filePath)
        {
            using (Stream stream = File.OpenRead(filePath))
            {
                return DeserializeFromStream<T>(stream);
            }
        }

        public static T DeserializeFromBytes<T>(byte[] bytes)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(bytes), settings);
        }
    }
}

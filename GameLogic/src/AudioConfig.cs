/*
 * Loads one global set of per-sound settings from JSON into the static Instance. At startup it
 * reads a platform resource; on reload it reads a file from disk. Both routes pass their stream to
 * LoadFromStream, which rewinds it and replaces Instance with a newly deserialized object. Each
 * named sound field holds a clip file name plus minimum and maximum volume and pitch.
 */
using GameLogic.Interfaces;
using GameLogic.Utility;
using Newtonsoft.Json;
using System.IO;

/// <summary>
/// Opt-in serialization means only fields marked JsonProperty are read, so Instance and configName
/// never come from the JSON.
/// </summary>
[JsonObject(MemberSerialization.OptIn)]
public class AudioConfig
{
    public static AudioConfig Instance;

    private static string configName = "JSON/AudioConfig";

    public static void Init(IPlatform platform)
    {
        using (Stream stream = platform.LoadResource(configName))
        {
            LoadFromStream(stream);
        }
    }

    public static void Reload(IPlatform platform)
    {
        // The path is built from configName, giving Assets/Resources/JSON/AudioConfig.json. The
        // whole file is read into memory before parsing.
        using (MemoryStream stream = new MemoryStream(platform.LoadFile("Assets/Resources/" + configName + ".json")))
        {
            LoadFromStream(stream);
        }
    }

    private static void LoadFromStream(Stream stream)
    {
        // Rewinds before reading. The stream must be seekable, because Seek on a non-seekable
        // stream throws NotSupportedException.
        stream.Seek(0, SeekOrigin.Begin);

        Instance = GameLogic.Utility.JsonSerializer.DeserializeFromStream<AudioConfig>(stream);
    }

    [JsonObject(MemberSerialization.OptIn)]
    public class AudioClipConfig
    {
        [JsonProperty]
        public string fileName;
        [JsonProperty]
        public float volumeMin;
        [JsonProperty]
        public float volumeMax;
        [JsonProperty]
        public float pitchMin;
        [JsonProperty]
        public float pitchMax;
    }

    [JsonProperty]
    public AudioClipConfig blessGate;
    [JsonProperty]
    public AudioClipConfig dash;
    [JsonProperty]
    public AudioClipConfig death;
    [JsonProperty]
    public AudioClipConfig depositBerry;
    [JsonProperty]
    public AudioClipConfig dive;
    [JsonProperty]
    public AudioClipConfig endGameShowScore;
    [JsonProperty]
    public AudioClipConfig endGameTextDrop;
    [JsonProperty]
    public AudioClipConfig endGameTextLand;
    [JsonProperty]
    public AudioClipConfig jump;
    [JsonProperty]
    public AudioClipConfig gameover;
    [JsonProperty]
    public AudioClipConfig glance;
    [JsonProperty]
    public AudioClipConfig laserShot;
    [JsonProperty]
    public AudioClipConfig laserShotExplosion;
    [JsonProperty]
    public AudioClipConfig pickUpBerry;
    [JsonProperty]
    public AudioClipConfig queenSpawn;
    [JsonProperty]
    public AudioClipConfig respawn;
    [JsonProperty]
    public AudioClipConfig rideSnail;
    [JsonProperty]
    public AudioClipConfig screenShake;
    [JsonProperty]
    public AudioClipConfig snailEat;
    [JsonProperty]
    public AudioClipConfig threeWaysToWin;
    [JsonProperty]
    public AudioClipConfig useGate;
    [JsonProperty]
    public AudioClipConfig wingFlap;
}

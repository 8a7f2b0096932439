/*
 * Loads the global table of audio event assets from JSON into the static Instance. At startup it
 * reads a platform resource; on reload it reads a file from disk. Both routes hand a stream to
 * LoadFromStream, which rewinds it and deserializes a new object. It then uses reflection to
 * gather every non-null single-asset field into the audioEventAssets list, and only after that
 * publishes the object. Each asset pairs a file name with an Other or Gameplay category, so
 * callers get named access to one event and a flat list of all configured assets.
 */
using GameLogic.Interfaces;
using GameLogic.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

[JsonObject(MemberSerialization.OptIn)]
public class AudioEventConfig
{
    /// <summary>
    /// Replaced only at the end of LoadFromStream, so if deserialization throws, the previous
    /// Instance stays in place.
    /// </summary>
    public static AudioEventConfig Instance;

    /// <summary>
    /// Serves as the resource name for Init. With the Assets/Resources/ prefix and the .json suffix
    /// added, it is also the file path for Reload.
    /// </summary>
    private static string configName = "JSON/AudioEventConfig";

    public static void Init(IPlatform platform)
    {
        // The resource stream is disposed when the using block ends, after LoadFromStream has
        // finished with it.
        using (Stream stream = platform.LoadResource(configName))
        {
            LoadFromStream(stream);
        }
    }

    public static void Reload(IPlatform platform)
    {
        // Reads Assets/Resources/JSON/AudioEventConfig.json into a byte array and wraps it in a
        // MemoryStream, which can always seek.
        using (MemoryStream stream = new MemoryStream(platform.LoadFile("Assets/Resources/" + configName + ".json")))
        {
            LoadFromStream(stream);
        }

    }

    private static void LoadFromStream(Stream stream)
    {
        // Rewinds before reading. Seek on a non-seekable stream throws NotSupportedException, so
        // LoadFromStream needs a seekable stream.
        stream.Seek(0, SeekOrigin.Begin);
        // Deserializes into a local object rather than into Instance, so the asset list is filled
        // before the new config is published.
        AudioEventConfig config = GameLogic.Utility.JsonSerializer.DeserializeFromStream<AudioEventConfig>(stream);
        // Scans all public fields by reflection, so a new asset field is picked up without changes
        // here. The list's order follows GetFields, which .NET does not promise to return in
        // declaration order.
        foreach (FieldInfo eventConfigField in typeof(AudioEventConfig).GetFields())
        {
            // Matches only fields whose type is exactly AudioEventAssetConfig. The acknowledge
            // list and audioEventAssets itself are therefore not collected.
            if (eventConfigField.FieldType == typeof(AudioEventConfig.AudioEventAssetConfig))
            {
                AudioEventAssetConfig eventAsset = (AudioEventAssetConfig)eventConfigField.GetValue(config);
                // Events missing from the JSON stay null and are skipped, so the list gets one
                // item per event that was actually configured.
                if (eventAsset != null)
                    config.audioEventAssets.Add(eventAsset);
            }
        }
        Instance = config;
    }

    /// <summary>
    /// Values are stored in the JSON by name, so renaming a member stops existing config entries
    /// from matching it.
    /// </summary>
    public enum AudioEventAssetType
    {
        Other,
        Gameplay
    }

    /// <summary>
    /// One audio event asset: a file name and its category. The same type backs every named event
    /// field below.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AudioEventAssetConfig
    {
        [JsonProperty]
        public string fileName;
        /// <summary>
        /// Read as a name through StringEnumConverter. An entry with no assetType keeps the default
        /// value, Other.
        /// </summary>
        [JsonProperty, JsonConverter(typeof(StringEnumConverter))]
        public AudioEventAssetType assetType;
    }

    /// <summary>
    /// Not marked JsonProperty, so it is never read from the JSON. Each new object starts with an
    /// empty list that LoadFromStream fills. Reload builds a fresh object, so entries do not pile
    /// up across reloads.
    /// </summary>
    public List<AudioEventAssetConfig> audioEventAssets = new List<AudioEventAssetConfig>();

    /// <summary>
    /// Each field below is read from the JSON key with its name. When it is present, it is also
    /// added to audioEventAssets.
    /// </summary>
    [JsonProperty]
    public AudioEventAssetConfig blessGate;
    [JsonProperty]
    public AudioEventAssetConfig dash;
    [JsonProperty]
    public AudioEventAssetConfig death;
    [JsonProperty]
    public AudioEventAssetConfig depositBerry;
    [JsonProperty]
    public AudioEventAssetConfig dive;
    [JsonProperty]
    public AudioEventAssetConfig endGameShowScore;
    [JsonProperty]
    public AudioEventAssetConfig endGameTextDrop;
    [JsonProperty]
    public AudioEventAssetConfig endGameTextLand;
    [JsonProperty]
    public AudioEventAssetConfig jump;
    [JsonProperty]
    public AudioEventAssetConfig gameover;
    [JsonProperty]
    public AudioEventAssetConfig glance;
    [JsonProperty]
    public AudioEventAssetConfig laserShot;
    [JsonProperty]
    public AudioEventAssetConfig laserShotExplosion;
    [JsonProperty]
    public AudioEventAssetConfig pickUpBerry;
    [JsonProperty]
    public AudioEventAssetConfig queenSpawn;
    [JsonProperty]
    public AudioEventAssetConfig queenSpawnBlue;
    [JsonProperty]
    public AudioEventAssetConfig queenSpawnGold;
    [JsonProperty]
    public AudioEventAssetConfig respawn;
    [JsonProperty]
    public AudioEventAssetConfig respawnBlue;
    [JsonProperty]
    public AudioEventAssetConfig respawnGold;
    [JsonProperty]
    public AudioEventAssetConfig rideSnail;
    [JsonProperty]
    public AudioEventAssetConfig screenShake;
    [JsonProperty]
    public AudioEventAssetConfig snailEat;
    [JsonProperty]
    public AudioEventAssetConfig threeWaysToWin;
    [JsonProperty]
    public AudioEventAssetConfig useGate;
    [JsonProperty]
    public AudioEventAssetConfig wingFlap;
    [JsonProperty]
    public AudioEventAssetConfig mutate;
    [JsonProperty]
    public AudioEventAssetConfig deathGood;
    [JsonProperty]
    public AudioEventAssetConfig deathBad;
    [JsonProperty]
    public AudioEventAssetConfig QueenDeathGood;
    [JsonProperty]
    public AudioEventAssetConfig QueenDeathBad;
    [JsonProperty]
    public AudioEventAssetConfig deathThisPlayer;
    [JsonProperty]
    public AudioEventAssetConfig roundOverWin;
    [JsonProperty]
    public AudioEventAssetConfig roundOverLose;
    [JsonProperty]
    public AudioEventAssetConfig levelBackground;
    [JsonProperty]
    public AudioEventAssetConfig levelStart;
    [JsonProperty]
    public AudioEventAssetConfig mainMenuMusic;
    [JsonProperty]
    public AudioEventAssetConfig throwBerry;
    [JsonProperty]
    public AudioEventAssetConfig runnerPowerUp;
    [JsonProperty]
    public AudioEventAssetConfig warriorBump;
    [JsonProperty]
    public AudioEventAssetConfig gateNeed;
    [JsonProperty]
    public AudioEventAssetConfig gateHold;
    [JsonProperty]
    public AudioEventAssetConfig ourBaseEconClose;
    [JsonProperty]
    public AudioEventAssetConfig ourBaseNeedClear;
    [JsonProperty]
    public AudioEventAssetConfig ourBaseRunningBerries;
    [JsonProperty]
    public AudioEventAssetConfig ourBaseDefending;
    [JsonProperty]
    public AudioEventAssetConfig enemyBaseWatchEcon;
    [JsonProperty]
    public AudioEventAssetConfig enemyBaseGuardingBase;
    [JsonProperty]
    public AudioEventAssetConfig enemyBaseGuardTheirEcon;
    [JsonProperty]
    public AudioEventAssetConfig snailGeneral;
    [JsonProperty]
    public AudioEventAssetConfig snailDefend;
    [JsonProperty]
    public AudioEventAssetConfig snailAttack;
    // Warrior Class Specific.
    [JsonProperty]
    public AudioEventAssetConfig attackLance;
    [JsonProperty]
    public AudioEventAssetConfig attackMorningStar;
    [JsonProperty]
    public AudioEventAssetConfig attackSword;
    [JsonProperty]
    public AudioEventAssetConfig shieldSpawn;
    [JsonProperty]
    public AudioEventAssetConfig shieldBreak;
    // Offer Berry.
    [JsonProperty]
    public AudioEventAssetConfig offerBerry;

    [JsonProperty]
    public AudioEventAssetConfig maidenSelectionToggle;
    [JsonProperty]
    public AudioEventAssetConfig maidenSelectionSelect;
    [JsonProperty]
    public AudioEventAssetConfig menuToggle;
    [JsonProperty]
    public AudioEventAssetConfig menuSelect;
    [JsonProperty]
    public AudioEventAssetConfig warDrums;
    [JsonProperty]
    public AudioEventAssetConfig voicePTTOn;
    [JsonProperty]
    public AudioEventAssetConfig voicePTTOff;
    [JsonProperty]
    public AudioEventAssetConfig voiceChannelJoin;
    [JsonProperty]
    public AudioEventAssetConfig voiceChannelLeave;
    /// <summary>
    /// Unlike the other events, this holds a list of assets. Its items never reach
    /// audioEventAssets, because the collection step matches only the single-asset type.
    /// </summary>
    [JsonProperty]
    public List<AudioEventAssetConfig> acknowledge;
    [JsonProperty]
    public AudioEventAssetConfig warriorAwakeLance;
    [JsonProperty]
    public AudioEventAssetConfig warriorAwakeMorningStar;
    [JsonProperty]
    public AudioEventAssetConfig warriorAwakeLaser;
    [JsonProperty]
    public AudioEventAssetConfig warriorAwakeSword;
    [JsonProperty]
    public AudioEventAssetConfig warriorAwakeShield;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_hex;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_hexFamily;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_headShot;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_hatTrick;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_onFire;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_amore;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_reunion;
    [JsonProperty]
    public AudioEventAssetConfig roundOverSpecial_nonStopSnail;
    [JsonProperty]
    public AudioEventAssetConfig pointsUp;
    [JsonProperty]
    public AudioEventAssetConfig promotion;
    [JsonProperty]
    public AudioEventAssetConfig tutorialToggle;
    [JsonProperty]
    public AudioEventAssetConfig unlockTutorial;
    [JsonProperty]
    public AudioEventAssetConfig tutorialSelect;
    [JsonProperty]
    public AudioEventAssetConfig textHighlight;
    [JsonProperty]
    public AudioEventAssetConfig promotionQueen;
    [JsonProperty]
    public AudioEventAssetConfig promotionFirst;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamChallenge;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamDefeat;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamDefeatDuringChallenge;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamChallengeWin;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamWin;
    [JsonProperty]
    public AudioEventAssetConfig blackTeam;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamLoseStatus;
    [JsonProperty]
    public AudioEventAssetConfig menuSubtleSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig blackTeamSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig skinSelectSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig skinSelectSoundtrack2;
    [JsonProperty]
    public AudioEventAssetConfig customMatchSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig tutorialSelectSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig postMatchSoundtrack;
    [JsonProperty]
    public AudioEventAssetConfig introLoadMusic;
    [JsonProperty]
    public AudioEventAssetConfig danceWarrior;
    [JsonProperty]
    public AudioEventAssetConfig danceQueen;
    [JsonProperty]
    public AudioEventAssetConfig clapWarrior;
    [JsonProperty]
    public AudioEventAssetConfig clapQueen;
    [JsonProperty]
    public AudioEventAssetConfig readyWarrior;
    [JsonProperty]
    public AudioEventAssetConfig readyQueen;
    [JsonProperty]
    public AudioEventAssetConfig readyWarriorOther;
    [JsonProperty]
    public AudioEventAssetConfig readyQueenOther;
    [JsonProperty]
    public AudioEventAssetConfig readyDeselect;
    [JsonProperty]
    public AudioEventAssetConfig simpleNotify;
    [JsonProperty]
    public AudioEventAssetConfig simpleNotifyEscape;
    [JsonProperty]
    public AudioEventAssetConfig victoryMilitary;
    [JsonProperty]
    public AudioEventAssetConfig victoryEconomic;
    [JsonProperty]
    public AudioEventAssetConfig victorySnail;
    [JsonProperty]
    public AudioEventAssetConfig allCharactersReady;
    [JsonProperty]
    public AudioEventAssetConfig uiPanelIn;
    [JsonProperty]
    public AudioEventAssetConfig uiPanelOut;
    [JsonProperty]
    public AudioEventAssetConfig friendInvite;
    [JsonProperty]
    public AudioEventAssetConfig friendAccept;
    [JsonProperty]
    public AudioEventAssetConfig friendDecline;
    [JsonProperty]
    public AudioEventAssetConfig friendLeft;
    [JsonProperty]
    public AudioEventAssetConfig friendPanelIn;
    [JsonProperty]
    public AudioEventAssetConfig friendPanelOut;
    [JsonProperty]
    public AudioEventAssetConfig friendProfile;
    [JsonProperty]
    public AudioEventAssetConfig friendGroupDisband;
    [JsonProperty]
    public AudioEventAssetConfig customMatchToggle;
    [JsonProperty]
    public AudioEventAssetConfig customMatchLock;
    [JsonProperty]
    public AudioEventAssetConfig customMatchUnlock;
    [JsonProperty]
    public AudioEventAssetConfig customMatchSelect;
    [JsonProperty]
    public AudioEventAssetConfig noMusicGlue;
    /// <summary>
    /// As with every single-asset field, a null here after loading means the JSON gave no value for
    /// this event.
    /// </summary>
    [JsonProperty]
    public AudioEventAssetConfig controllerConnect;
}

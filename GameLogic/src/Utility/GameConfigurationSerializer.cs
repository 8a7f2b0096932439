/*
 * Reads and writes the game's tuning configuration as JSON, and turns its attack section into
 * registered attacks. Serialize turns a GameConfiguration into indented JSON and replaces the file
 * at the given path. The four Deserialize methods pass a path, a platform resource, a byte array
 * or a stream to Utility.JsonSerializer with GameConfiguration as the target type. Every nested
 * struct opts in to serialization, so only members marked JsonProperty go through JSON, while
 * computed members such as playableLevels and DashParams.maxCollisionAngleCos stay out. After
 * loading, InitializeAttacks resets the global attack registry, adds one attack per configured
 * weapon, and copies the queen and runner attack choices and the menu magnitude into static fields
 * on other classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using GameLogic.Interfaces;
using GameLogic.Math;


namespace GameLogic.Utility
{
/// <summary>
/// Holds no instance state: every member is static or a nested type. The nested types are structs,
/// so a GameConfiguration that is passed to a method or read from a list is a copy, and changes
/// made to it do not reach the original.
/// </summary>
public static class GameConfigurationSerializer
{
    /// <summary>
    /// Named values for GameConfiguration.dashControls. That field is a plain int, so the JSON may
    /// hold any integer, and nothing here checks it against these three constants.
    /// </summary>
    public const int DashControlBothDirectionsTriggerDive = 0;
    public const int DashControlDashForwardTriggerDive = 1;
    public const int DashControlDashForwardDownDive = 2;

    /// <summary>
    /// Named values for GameConfiguration.controllerLayout. As with the dash constants, the stored
    /// int is not range-checked when the configuration is written or read.
    /// </summary>
    public const int ControllerLayoutClassic = 0;
    public const int ControllerLayoutTurboTrigger = 1;

    /// <summary>
    /// Writes the whole configuration, including every nested struct and list, as one indented JSON
    /// document. The text is built and encoded in memory before the file is opened, so an exception
    /// during serialization leaves any existing file untouched.
    /// </summary>
    public static void Serialize(
        GameConfiguration configuration, string filePath)
    {
        // ReferenceLoopHandling.Ignore makes Json.NET skip a property whose value is an object
        // already on the current write path, instead of throwing a self-referencing loop error.
        string serialized = JsonConvert.SerializeObject(configuration,
            Formatting.Indented,
            new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            });
        byte [] bytes = new System.Text.UTF8Encoding(true).GetBytes(serialized);
        // FileMode.Create makes a new file or truncates an existing one to zero length. The old
        // contents are therefore fully replaced, and a shorter JSON text leaves no stale tail
        // behind.
        using (FileStream stream = new FileStream(filePath, FileMode.Create))
        {
            stream.Write(bytes, 0, bytes.Length);
            // Flush pushes any buffered bytes to the file before the using block disposes the
            // stream, which also closes the handle.
            stream.Flush();
        }
    }

    public static GameConfiguration DeserializeFromPath(string filePath)
    {
        // The qualified name makes clear that the call goes to the JsonSerializer in
        // GameLogic.Utility, not to the Newtonsoft.Json type of the same name imported above.
        return Utility.JsonSerializer.DeserializeFromPath<GameConfiguration>(
            filePath);
    }

    /// <summary>
    /// Same as DeserializeFromPath, except that the platform is passed along with the path, so the
    /// lookup goes through IPlatform rather than a direct file path.
    /// </summary>
    public static GameConfiguration DeserializeFromResource(
        IPlatform platform, string filePath)
    {
        return Utility.JsonSerializer.DeserializeFromResource<GameConfiguration>(
            platform, filePath);
    }

    /// <summary>
    /// Counterpart to Serialize for JSON already held in memory, such as the UTF-8 bytes that
    /// Serialize writes.
    /// </summary>
    public static GameConfiguration DeserializeFromBytes(byte [] bytes)
    {
        return Utility.JsonSerializer.DeserializeFromBytes<GameConfiguration>(bytes);
    }

    /// <summary>
    /// Reads from whatever position the stream is currently at; this method neither rewinds nor
    /// disposes the stream itself.
    /// </summary>
    public static GameConfiguration DeserializeFromStream(Stream stream)
    {
        return Utility.JsonSerializer.DeserializeFromStream<GameConfiguration>(stream);
    }

    /// <summary>
    /// Root of the JSON document. Under MemberSerialization.OptIn, only members that carry
    /// JsonProperty are read or written, so adding a field without the attribute silently leaves it
    /// out of the file. Each key is the field name, except attackSettings, which maps to attack.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct GameConfiguration
    {
        [JsonProperty]
        public ClientParams clientParams;
        [JsonProperty]
        public RunnerParams runner;
        [JsonProperty]
        public SnailParams snail;
        [JsonProperty]
        public WarriorParams warrior;
        [JsonProperty]
        public QueenParams queen;
        [JsonProperty]
        public BerryParams berry;
        [JsonProperty]
        public LaserShotParams laserShot;
        [JsonProperty]
        public KFP3ShotParams kfp3Shot;
        [JsonProperty]
        public PhysicalMorningStarSpringParams physicalMorningStarSpring;

        [JsonProperty]
        public AIParams ai;
        [JsonProperty]
        public DebugParams debugParams;

        /// <summary>
        /// Full list of levels, playable or not; playableLevels filters it through each level's
        /// playable flag.
        /// </summary>
        [JsonProperty]
        public List<Level> levels;
        [JsonProperty]
        public List<TutorialLevel> tutorialLevels;

        [JsonProperty]
        public NonVerbalCommunication nonVerbalCommunication;

        [JsonProperty]
        public SuperlativeThresholds superlativeThresholds;

        [JsonProperty]
        public MapPoolParams mapPoolParams;

        [JsonProperty]
        public FrictionPlatform frictionPlatform;

        [JsonProperty]
        public Hex hex;

        [JsonProperty]
        public AIPlayerNames aiPlayerNames;

        /// <summary>
        /// The JSON object must be named attack. Renaming this C# field does not change the file
        /// format as long as this attribute keeps its explicit name.
        /// </summary>
        [JsonProperty("attack")]
        public AttackSettings attackSettings;

        /// <summary>
        /// Elements are the nested Upgrade struct declared further down in this class, not
        /// GameLogic.Upgrade.
        /// </summary>
        [JsonProperty]
        public List<Upgrade> upgrades;

        [JsonProperty]
        public bool alwaysShowUpgradeMenu;

        [JsonProperty]
        public float defaultSFXAudioVolume;

        [JsonProperty]
        public float defaultSFXSFXAudioVolume;
        
        [JsonProperty]
        public float defaultSFXMusicAudioVolume;

        [JsonProperty]
        public bool allowNonAttackGlances;

        [JsonProperty]
        public bool allowAttackGlances;

        [JsonProperty]
        public bool allowJoustOnJoustGlances;

        [JsonProperty]
        public bool allowJoustOnSuperGlances;

        [JsonProperty]
        public bool allowSuperOnSuperGlances;

        [JsonProperty]
        public bool allowJoustAttack;

        [JsonProperty]
        public int controllerLayout;

        /// <summary>
        /// glanceParams and shieldGlanceParams share the GlanceParams shape, but they are separate
        /// JSON objects that hold independent values.
        /// </summary>
        [JsonProperty]
        public GlanceParams glanceParams;

        [JsonProperty]
        public GlanceParams shieldGlanceParams;

        [JsonProperty]
        public VibrationParams vibrationParams;

        [JsonProperty]
        public ScreenShake screenShake;

        [JsonProperty]
        public GameParams gameParams;

        [JsonProperty]
        public int dashControls;

        [JsonProperty]
        public bool allowSquareDive;

        [JsonProperty]
        public bool downAndAttackDive;

        [JsonProperty]
        public float speedBoostMultiplier;

        [JsonProperty]
        public bool speedBoostWeaponCooldown;

        /// <summary>
        /// Not serialized, because it has no JsonProperty. Where is lazy, so the filter runs again
        /// on every enumeration and picks up later edits to levels. Where also checks its source at
        /// once and throws ArgumentNullException if levels is null.
        /// </summary>
        public IEnumerable<Level> playableLevels
        {
            get
            {
                return levels.Where(x => x.playable);
            }
        }

        [JsonProperty]
        public BounceParams bounceParams;

        [JsonProperty]
        public AnimationParamGroup animationParams;

        [JsonProperty]
        public PostMatchAnimationConfig postMatchAnimationConfig;

        [JsonProperty]
        public MatchScoreAnimationConfig matchScoreAnimationConfig;

        [JsonProperty]
        public bool bumpersChooseUpgrade;
        [JsonProperty]
        public List<MapPoolTemplate> mapPoolTemplates;

        /// <summary>
        /// Rebuilds the global attack set from attackSettings. Reset runs before any Add or
        /// AddDisabledAttack call, and then each of the nine weapons is constructed with its own
        /// AttackTypeParams and routed by AddAttack. The method only reads this struct's fields and
        /// writes nothing back, so calling it on a copy registers the same attacks.
        /// </summary>
        public void InitializeAttacks()
        {
            GameLogic.Attack.Reset();

            GameLogic.Attack attack;

            // The same AttackTypeParams value goes to the constructor and to AddAttack. Because it
            // is a struct, each receives its own copy, so nothing the constructor does to its copy
            // can change the warriorGateWeapon flag that AddAttack reads.
            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.Joust,
                attackSettings.joust);
            AddAttack(attack, attackSettings.joust);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.Sword,
                attackSettings.sword);
            AddAttack(attack, attackSettings.sword);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.QueenSword,
                attackSettings.queenSword);
            AddAttack(attack, attackSettings.queenSword);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.MorningStar,
                attackSettings.morningStar);
            AddAttack(attack, attackSettings.morningStar);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.Shield,
                attackSettings.shield);
            AddAttack(attack, attackSettings.shield);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.KFP3,
                attackSettings.kfp3);
            AddAttack(attack, attackSettings.kfp3);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.Lance,
                attackSettings.lance);
            AddAttack(attack, attackSettings.lance);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.Laser,
                attackSettings.laser);
            AddAttack(attack, attackSettings.laser);

            attack = new GameLogic.Attack(
                GameLogic.Attack.Type.BerryThrow,
                attackSettings.berryThrow);
            AddAttack(attack, attackSettings.berryThrow);

            // GetAttackType maps the queenAttack and runnerAttack name strings from JSON to attack
            // types. These lookups run only after all nine attacks have been added.
            GameLogic.QueenBrain.attackType = GameLogic.Attack.GetAttackType(attackSettings.queenAttack);
            GameLogic.RunnerBrain.attackType = GameLogic.Attack.GetAttackType(attackSettings.runnerAttack);
            // The float is copied, so later edits to attackSettings do not reach UpgradeSelector
            // until InitializeAttacks runs again.
            GameLogic.UpgradeSelector.selectionMenuMagnitude = attackSettings.selectionMenuMagnitude;
        }

        /// <summary>
        /// warriorGateWeapon decides which list the attack joins: true goes through Attack.Add, and
        /// false goes through AddDisabledAttack. Every attack passed in is therefore registered
        /// exactly once either way. For example, a sword entry with warriorGateWeapon false is
        /// still constructed, but it lands in the disabled set.
        /// </summary>
        public void AddAttack(GameLogic.Attack attack, AttackTypeParams attackParams)
        {
            if (attackParams.warriorGateWeapon)
            {
                GameLogic.Attack.Add(attack);
            }
            else
            {
                GameLogic.Attack.AddDisabledAttack(attack);
            }
        }
    }

    /// <summary>
    /// Per-weapon tuning used for every weapon entry in AttackSettings and for RunnerParams.attack.
    /// Values arrive from JSON as written, and Init converts some of them in place. Because Init
    /// mutates this struct, it must run on the stored value; running it on a copy changes only the
    /// copy.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AttackTypeParams
    {
        [JsonProperty]
        public bool pauseOnCooldown;

        [JsonProperty]
        public bool breaks;

        [JsonProperty]
        public bool breaksOnBerry;

        [JsonProperty]
        public float damping;

        [JsonProperty]
        public float stiffness;

        [JsonProperty]
        public bool kills;

        /// <summary>
        /// Read only by AddAttack in this document, where it chooses between the enabled and
        /// disabled attack lists.
        /// </summary>
        [JsonProperty]
        public bool warriorGateWeapon;

        [JsonProperty]
        public bool trigger;

        [JsonProperty]
        public float radius;

        [JsonProperty]
        public float endRadius;

        [JsonProperty]
        public Vector2 offset;

        [JsonProperty]
        public Vector2 runnerOffset;

        [JsonProperty]
        public Vector2 diveOffset;

        [JsonProperty]
        public Vector2 weaponPoint;

        [JsonProperty]
        public Vector2 diveWeaponPoint;

        [JsonProperty]
        public Vector2 attackDim;

        [JsonProperty]
        public float diveRadius;

        [JsonProperty]
        public float cooldown;

        [JsonProperty]
        public float warmUp;

        [JsonProperty]
        public float diveCooldown;

        [JsonProperty]
        public float duration;

        [JsonProperty]
        public bool dashAttack;

        [JsonProperty]
        public bool canCancel;

        /// <summary>
        /// The nested DashParams has its own Init, which computes maxCollisionAngleCos.
        /// AttackTypeParams.Init does not call it, so each of the two needs its own call.
        /// </summary>
        [JsonProperty]
        public DashParams dashParams;

        /// <summary>
        /// A loaded value of exactly (0,0) counts as unset here, and Init replaces it with (1,1);
        /// the same rule applies to moveSpeedMultiplierV.
        /// </summary>
        [JsonProperty]
        public Vector2 moveSpeedMultiplierH;

        [JsonProperty]
        public Vector2 moveSpeedMultiplierV;

        [JsonProperty]
        public float moveSpeedMultiplierDuration;

        [JsonProperty]
        public bool moveSpeedMultiplierLastsThroughCooldown;

        [JsonProperty]
        public bool needsVisibilityTest;

        [JsonProperty]
        public bool spins;

        /// <summary>
        /// Given in degrees in the JSON; Init converts it to radians in place.
        /// </summary>
        [JsonProperty]
        public float spinStartAngle;

        [JsonProperty]
        public float spinStartDist;

        [JsonProperty]
        public float spinEndDist;

        [JsonProperty]
        public float spinStartVel;

        [JsonProperty]
        public float spinEndVel;

        [JsonProperty]
        public bool bounce;

        [JsonProperty]
        public bool preventClipping;

        [JsonProperty]
        public float spinAcceleration;

        [JsonProperty]
        public float impulseMultiplier;

        /// <summary>
        /// Converts loaded values into the forms used at runtime, and it must run exactly once per
        /// loaded value. For example, a spinStartAngle of 90 becomes about 1.5708 on the first call
        /// but about 0.0274 on a second call. The zero checks are exact: (0,0) turns into (1,1),
        /// while (0.5,0) is kept as it is, so a multiplier of exactly zero cannot be configured.
        /// </summary>
        public void Init()
        {
            if (moveSpeedMultiplierH == Vector2.zero)
            {
                moveSpeedMultiplierH = Vector2.one;
            }
            if (moveSpeedMultiplierV == Vector2.zero)
            {
                moveSpeedMultiplierV = Vector2.one;
            }
            // Degrees are turned into radians by multiplying by pi/180. For example, 180 becomes
            // about 3.1416, and 45 becomes about 0.7854.
            spinStartAngle = spinStartAngle * (float) System.Math.PI / 180.0f;
        }
    }

    /// <summary>
    /// Dash tuning nested inside AttackTypeParams. maxCollisionAngleCos is derived rather than
    /// loaded: it has no JsonProperty, so it reads 0 until Init is called on the stored value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct DashParams
    {
        [JsonProperty]
        public float startSpeed;

        [JsonProperty]
        public float endSpeed;

        [JsonProperty]
        public float duration;

        [JsonProperty]
        public bool directional;

        /// <summary>
        /// Backing field for the derived cosine. Under OptIn, private members without JsonProperty
        /// never appear in the JSON.
        /// </summary>
        private float _maxCollisionAngleCos;
        public float maxCollisionAngleCos
        {
            get { return _maxCollisionAngleCos; }
            private set { _maxCollisionAngleCos = value; }
        }

        /// <summary>
        /// Computes cos(90° − maxCollisionAngle), which equals the sine of the angle. For example,
        /// 30 gives cos 60° = 0.5, 90 gives 1, and 0 gives a value very close to 0. Calling it
        /// again gives the same result, because it only reads maxCollisionAngle and overwrites the
        /// cosine.
        /// </summary>
        public void Init()
        {
            // The subtraction runs in float; the product with the double pi/180 factor then
            // promotes the value to double before Math.Cos, and the result is narrowed back to
            // float.
            maxCollisionAngleCos = (float) System.Math.Cos(
                (90.0f - maxCollisionAngle) * (System.Math.PI / 180.0));
        }

        /// <summary>
        /// In degrees. Changing this after Init leaves maxCollisionAngleCos holding the old value
        /// until Init runs again.
        /// </summary>
        [JsonProperty]
        public float maxCollisionAngle;

        [JsonProperty]
        public bool bottomDirectionalOnly;

        [JsonProperty]
        public bool directionalSnap;

        [JsonProperty]
        public float cooldown;

        [JsonProperty]
        public bool allowDirectionChange;

        [JsonProperty]
        public float flightRecoveryTime;

        [JsonProperty]
        public bool allowDiveDash;

        [JsonProperty]
        public bool allowDashDive;

        [JsonProperty]
        public int curvePolynomialOrder;

        [JsonProperty]
        public Vector2 vector;

        [JsonProperty]
        public bool allowFlight;

        [JsonProperty]
        public bool allowDashIntoVerticalCollider;

        [JsonProperty]
        public float dashIntoVerticalColliderPushBack;
    }

    /// <summary>
    /// One AIAttackTypeParams per weapon name. AIParams holds two sets with this same shape: one
    /// for default play and one for the tutorial.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIAttackParams
    {
        [JsonProperty]
        public AIAttackTypeParams sword;

        [JsonProperty]
        public AIAttackTypeParams lance;

        [JsonProperty]
        public AIAttackTypeParams morningStar;

        [JsonProperty]
        public AIAttackTypeParams laser;

        [JsonProperty]
        public AIAttackTypeParams queenSword;

        [JsonProperty]
        public AIAttackTypeParams queenDive;

        [JsonProperty]
        public AIAttackTypeParams berryThrow;
    }

    /// <summary>
    /// One Vector2 per role, keyed queen, warrior and runner in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIAttackTypeParams
    {
        [JsonProperty]
        public Vector2 queen;

        [JsonProperty]
        public Vector2 warrior;

        [JsonProperty]
        public Vector2 runner;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct AIEnabledFeatures
    {
        [JsonProperty]
        public bool economy;

        [JsonProperty]
        public bool rideSnail;

        [JsonProperty]
        public bool blockSnail;

        [JsonProperty]
        public bool waypoints;
    }

    /// <summary>
    /// Groups the AI's tuning. The weights and thresholds share the econ and snail naming,
    /// enabledFeatures holds separate on/off switches, and the two attack-parameter sets match the
    /// two noise values in AlgorithmParam.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIParams
    {
        [JsonProperty]
        public AIWeights weights;
        [JsonProperty]
        public AIThresholds thresholds;
        [JsonProperty]
        public AIEnabledFeatures enabledFeatures;
        [JsonProperty]
        public AlgorithmParam algorithmParam;
        [JsonProperty]
        public AIAttackParams defaultAttackParams;
        [JsonProperty]
        public AIAttackParams tutorialAttackParams;
        [JsonProperty]
        public bool enabled;
        [JsonProperty]
        public bool fillSlots;
        [JsonProperty]
        public bool debug;
    }

    /// <summary>
    /// A plain list of strings. The JSON may supply any number of names, including none, and
    /// nothing here checks for duplicates or null entries.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIPlayerNames
    {
        [JsonProperty]
        public List<string> names;
    }

    /// <summary>
    /// Three independent floats; nothing here enforces any order between low, mid and high.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIThreshold
    {
        [JsonProperty]
        public float low;
        [JsonProperty]
        public float mid;
        [JsonProperty]
        public float high;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct AIThresholds
    {
        [JsonProperty]
        public AIThreshold econ;
        [JsonProperty]
        public AIThreshold snail;
    }

    /// <summary>
    /// Four independent floats. neutral sits alongside the low, mid and high bands that AIThreshold
    /// also has, and nothing here enforces any order among them.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AIWeight
    {
        [JsonProperty]
        public float neutral;
        [JsonProperty]
        public float low;
        [JsonProperty]
        public float mid;
        [JsonProperty]
        public float high;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct AIWeights
    {
        [JsonProperty]
        public AIWeight econ;
        [JsonProperty]
        public AIWeight rideSnail;
        [JsonProperty]
        public AIWeight blockSnail;
    }

    /// <summary>
    /// algorithmName and heuristicName are free strings, so a misspelled name loads without error
    /// here. The grid sizes, action limits and depths are ints, while the noise and exploration
    /// values are doubles.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AlgorithmParam
    {
        [JsonProperty]
        public string algorithmName;
        [JsonProperty]
        public string heuristicName;
        [JsonProperty]
        public int cellNumberX;
        [JsonProperty]
        public int cellNumberY;
        [JsonProperty]
        public int macroActions;
        [JsonProperty]
        public int maxMacroActions;
        [JsonProperty]
        public int flightTimer;

        [JsonProperty]
        public int maxTargetUpdate;
        /// <summary>
        /// Double rather than float, like C, Q, finalC and finalQ below; the default and tutorial
        /// variants are kept as separate values.
        /// </summary>
        [JsonProperty]
        public double defaultAttackDistanceNoise;
        [JsonProperty]
        public double tutorialAttackDistanceNoise;

        [JsonProperty]
        public int maxPlanUpdate;

        [JsonProperty]
        public int maxFavoriteIndex;

        [JsonProperty]
        public int simulationDepth;
        [JsonProperty]
        public int numIterations;
        [JsonProperty]
        public int maxTreeDepth;

        [JsonProperty]
        public double C; // Exploration parameter for MCTS.
        [JsonProperty]
        public double Q; // Q value for Pareto-Select.
        
        [JsonProperty]
        public double finalC; // Exploration parameter for final action selection in MCTS.
        [JsonProperty]
        public double finalQ; // Q value for final action selection in Pareto-Select.
    }

    /// <summary>
    /// One AnimationParams per role, plus values shared across roles, such as berry and snail
    /// timing and laser puff rates.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AnimationParamGroup
    {
        [JsonProperty]
        public AnimationParams queen;
        [JsonProperty]
        public AnimationParams warrior;
        [JsonProperty]
        public AnimationParams runner;
        [JsonProperty]
        public float berrySpawnDelay;
        /// <summary>
        /// Together with snailLookMaxInterval this forms an integer range, but nothing here
        /// enforces that the minimum is no larger than the maximum.
        /// </summary>
        [JsonProperty]
        public int snailLookMinInterval;
        [JsonProperty]
        public int snailLookMaxInterval;
        [JsonProperty]
        public bool alternateBerryOffering;
        [JsonProperty]
        public float laserPuffIdleRate;
        [JsonProperty]
        public float laserPuffMovingRate;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct AnimationParams
    {
        [JsonProperty]
        public float directionalFlightVelocityThreshold;
        [JsonProperty]
        public float wingFlapSpeed;
        [JsonProperty]
        public float runSpeed;
        [JsonProperty]
        public float minimumRunMultiplier;
        [JsonProperty]
        public float dustThrottle;
        [JsonProperty]
        public float attackSpeed;
        [JsonProperty]
        public bool slashAttackAnimation;
        [JsonProperty]
        public float berryDepositOffset;

        [JsonProperty]
        public Vector2 snailRiderOffset;
        [JsonProperty]
        public float berryExitWinFrameNormalizedTime;
    }

    /// <summary>
    /// Serialized under the key attack and holds ten AttackTypeParams entries. InitializeAttacks
    /// registers joust, sword, queenSword, morningStar, shield, kfp3, lance, laser and berryThrow,
    /// in that order.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct AttackSettings
    {
        [JsonProperty]
        public AttackTypeParams joust;
        [JsonProperty]
        public AttackTypeParams sword;
        [JsonProperty]
        public AttackTypeParams berryThrow;
        [JsonProperty]
        public AttackTypeParams queenSword;
        [JsonProperty]
        public AttackTypeParams morningStar;
        [JsonProperty]
        public AttackTypeParams physicalMorningStar;
        [JsonProperty]
        public AttackTypeParams shield;
        [JsonProperty]
        public AttackTypeParams kfp3;
        [JsonProperty]
        public AttackTypeParams lance;
        [JsonProperty]
        public AttackTypeParams laser;
        /// <summary>
        /// Weapon name strings that InitializeAttacks passes to Attack.GetAttackType; an unknown
        /// name is handled however that lookup handles it.
        /// </summary>
        [JsonProperty]
        public string queenAttack;
        [JsonProperty]
        public string runnerAttack;
        [JsonProperty]
        public float selectionMenuMagnitude;
    }

    /// <summary>
    /// moveSpec uses the MoveSpec shape shared with the shots, the spring and the three roles.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct BerryParams
    {
        [JsonProperty]
        public Vector2 kickImpulse;
        [JsonProperty]
        public Vector2 shieldPushImpulse;
        [JsonProperty]
        public MoveSpec moveSpec;
        [JsonProperty]
        public bool looseBerryCanBecomeThrown;
        [JsonProperty]
        public float throwInDistance;
        [JsonProperty]
        public float thrownBerryAirDragMultiplier;
    }

    /// <summary>
    /// RunnerParams carries two of these, berryThrow and berryThrowSnail, and each one holds its
    /// own GlanceParams.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct BerryThrow
    {
        [JsonProperty]
        public bool enabled;

        /// <summary>
        /// No conversion happens in this struct, unlike AttackTypeParams.spinStartAngle, which Init
        /// turns from degrees into radians.
        /// </summary>
        [JsonProperty]
        public float degrees;

        [JsonProperty]
        public float velocity;

        [JsonProperty]
        public float velocityMultiplier;

        [JsonProperty]
        public float mass;

        [JsonProperty]
        public Vector2 offset;

        [JsonProperty]
        public float minThrownBerryVelocity;

        [JsonProperty]
        public GlanceParams glanceParams;
    }

    /// <summary>
    /// A plain list; nothing here prevents two entries for the same pair of entity types, or pairs
    /// given in both orders.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct BounceParams
    {
        [JsonProperty]
        public List<BounceParamsEntry> entries;
    }

    /// <summary>
    /// Entity kinds are stored as raw ints rather than an enum, so any integer loads without error.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct BounceParamsEntry
    {
        [JsonProperty]
        public int entityAType;
        [JsonProperty]
        public int entityBType;
        [JsonProperty]
        public bool massOverride;
        [JsonProperty]
        public float entityAMass;
        [JsonProperty]
        public float entityBMass;
        [JsonProperty]
        public float restitution;
    }

    /// <summary>
    /// Both values are frame counts held as ints, with no range check applied here.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct ClientParams
    {
        [JsonProperty]
        public int interpolationLeadFrames;

        [JsonProperty]
        public int inputDelayFrames;
    }

    /// <summary>
    /// Debug switches that travel in the same JSON document as the gameplay values and load the
    /// same way.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct DebugParams
    {
        [JsonProperty]
        public bool entityInterpolationEnabled;
        [JsonProperty]
        public bool alwaysShowHurtBoxes;
        [JsonProperty]
        public bool alwaysShowJoustHurtBoxes;
        [JsonProperty]
        public bool alwaysShowHitBoxes;
        [JsonProperty]
        public bool alwaysShowCollisionBoxes;
        [JsonProperty]
        public bool alwaysShowSnailColliders;
        [JsonProperty]
        public bool morphHotkeyEnabled;
        [JsonProperty]
        public bool giveBerryHotkeyEnabled;
        [JsonProperty]
        public bool dropBerryHotkeyEnabled;
        [JsonProperty]
        public float simulatedLatency;
        [JsonProperty]
        public float simulatedPacketLoss;
        [JsonProperty]
        public bool predictInput;
        [JsonProperty]
        public bool controllerVibration;
        [JsonProperty]
        public bool allowTeamKills;
        [JsonProperty]
        public bool instantSpawn;
        [JsonProperty]
        public bool retainWeaponAfterDeath;
        [JsonProperty]
        public bool endAttackOnGlance;
        [JsonProperty]
        public bool endAttackOnGlanceAtEndOfFrame;
    }

    /// <summary>
    /// Shared by QueenParams.flight and WarriorParams.flight; the gravity in it is separate from
    /// the gravity in each role's MoveSpec.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct FlightParams
    {
        [JsonProperty]
        public float flapForce;
        [JsonProperty]
        public float flapDuration;
        [JsonProperty]
        public Vector2 gravity;
        [JsonProperty]
        public float diveAcceleration;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct FrictionPlatform
    {
        [JsonProperty]
        public float friction;
        [JsonProperty]
        public float snailFriction;
    }

    /// <summary>
    /// Match flow, timing and feature flags. Most durations are floats, while the countdowns and
    /// counts are ints.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct GameParams
    {
        [JsonProperty]
        public int gameCountdownTime;
        [JsonProperty]
        public int tutorialGameCountdownTime;
        [JsonProperty]
        public int gamesInMatch;
        [JsonProperty]
        public int maxQueenLives;
        [JsonProperty]
        public float timeToTransform;
        [JsonProperty]
        public float startSpawnTimeDelay;
        [JsonProperty]
        public float skinSelectScreenTime;
        [JsonProperty]
        public float roleSelectScreenTime;
        [JsonProperty]
        public float matchEndScreenTime;
        [JsonProperty]
        public float postMatchScreenTime;
        [JsonProperty]
        public float postMatchScreenTimeDemo;
        [JsonProperty]
        public float diveYStickThreshold;
        /// <summary>
        /// Unsigned, so a negative number in the JSON cannot be stored in this field.
        /// </summary>
        [JsonProperty]
        public uint snapshotSendInterval;

        [JsonProperty]
        public float invincibilityAfterSpawnTime;
        [JsonProperty]
        public float invincibilityAfterBerryDepositTime;
        [JsonProperty]
        public float invincibilityAfterTransformTime;
        [JsonProperty]
        public float diveEdgeCollisionVelocityThreshold;
        [JsonProperty]
        public bool killBerryDepositThief;
        [JsonProperty]
        public float jumpWindowSeconds;
        [JsonProperty]
        public float attackWindowInSeconds;

        [JsonProperty]
        public bool consumableGates;
        [JsonProperty]
        public bool dPadMovement;
        [JsonProperty]
        public bool thrownBerryGlances;
        [JsonProperty]
        public bool wallSlideEnabled;
        [JsonProperty]
        public bool switchDemo;
        [JsonProperty]
        public bool beta;
        [JsonProperty]
        public bool forceBetaUIFlow;
        [JsonProperty]
        public bool forceBlackTeam;
        [JsonProperty]
        public bool playLocalMatch;
        [JsonProperty]
        public bool playLegacyQuickmatch;

        [JsonProperty]
        public float playerTrailSpawnInterval;
        [JsonProperty]
        public float playerTrailMaxLifetime;
        [JsonProperty]
        public int superlativeLimit;
        [JsonProperty]
        public bool superlativeVotingEnabled;
        [JsonProperty]
        public bool pulseCooldownEffect;

        [JsonProperty]
        public bool hittingWallEndsDash;

        [JsonProperty]
        public float nextLevelTime;

        // How long an alert is allowed to live before being removed from the
        // world
        [JsonProperty]
        public float alertDuration;

        // How long an emote is allowed to live before being removed from the
        // world
        [JsonProperty]
        public float emoteDuration;

        /// <summary>
        /// The custom-match idle limit below is its own value and is not derived from this one.
        /// </summary>
        [JsonProperty]
        public float kickAfterIdleSeconds;

        [JsonProperty]
        public float kickAfterIdleSecondsCustomMatch;

        [JsonProperty]
        public float customMatchLobbyTimeout;

        [JsonProperty]
        public bool rankedDisconnectTimeoutEnabled;
    }

    /// <summary>
    /// Used in three places: GameConfiguration.glanceParams, GameConfiguration.shieldGlanceParams
    /// and BerryThrow.glanceParams. Adding a field here therefore changes all three JSON objects.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct GlanceParams
    {
        [JsonProperty]
        public float groundDrag;
        [JsonProperty]
        public float restitution;
        [JsonProperty]
        public float glanceTime;
        [JsonProperty]
        public float baseImpulse;
        [JsonProperty]
        public float maxGroundedVelocity;
        [JsonProperty]
        public float maxAirVelocity;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct Hex
    {
        [JsonProperty]
        public float radius;

        [JsonProperty]
        public Rect viewBounds;
    }

    /// <summary>
    /// Shared by QueenParams, RunnerParams and WarriorParams, so each role carries its own copy of
    /// these jump values.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct JumpParams
    {
        [JsonProperty]
        public float initialJumpForce; // Initial upwards force of a jump.
        [JsonProperty]
        public float minJumpTime; // Minimum amount of jump time.
        [JsonProperty]
        public float maxJumpTime; // Max amount of jump time.
        [JsonProperty]
        public float cutoff; // If (duration - elapsedTime) < cutoff,
                             // then stop applying jump force.
        [JsonProperty]
        public bool canWallJump;
        [JsonProperty]
        public float wallJumpForce;
        /// <summary>
        /// No conversion is applied here, unlike AttackTypeParams.spinStartAngle, which its Init
        /// converts from degrees.
        /// </summary>
        [JsonProperty]
        public float wallJumpRadians;
    }

    /// <summary>
    /// Compared with LaserShotParams, this shape adds a speed field and has no visualDim; otherwise
    /// both hold a duration, a MoveSpec and a pass-through flag.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct KFP3ShotParams
    {
        [JsonProperty]
        public float duration;

        [JsonProperty]
        public float speed;

        [JsonProperty]
        public MoveSpec moveSpec;

        [JsonProperty]
        public bool passThroughPlayers;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct LaserShotParams
    {
        [JsonProperty]
        public float duration;

        [JsonProperty]
        public MoveSpec moveSpec;

        [JsonProperty]
        public bool passThroughPlayers;

        [JsonProperty]
        public Vector2 visualDim;
    }

    /// <summary>
    /// Counts are plain ints; nothing here checks that they are positive.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct MapPoolParams
    {
        [JsonProperty]
        public bool removeMapFromMapPool;
        [JsonProperty]
        public int newMapLotCount;
        [JsonProperty]
        public int numberMapsPerSelection;
        [JsonProperty]
        public bool useMapTemplates;
    }

    /// <summary>
    /// One weighted entry of GameConfiguration.mapPoolTemplates. Nothing here validates the weight
    /// or the ints in the template list.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct MapPoolTemplate
    {
        [JsonProperty]
        public int weight;
        [JsonProperty]
        public List<int> template;
    }

    /// <summary>
    /// Five tween timings, each an iTweenConfig made of a time and a delay.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct MatchScoreAnimationConfig
    {
        [JsonProperty]
        public iTweenConfig topBars;
        [JsonProperty]
        public iTweenConfig winnerText;
        [JsonProperty]
        public iTweenConfig bottom;
        [JsonProperty]
        public iTweenConfig scoreFlash;
        [JsonProperty]
        public iTweenConfig scoreFadeIn;
    }

    /// <summary>
    /// Reused by seven param structs: berry, both shots, the spring, queen, runner and warrior. The
    /// horizontal air limit is a float but the vertical air limit is a Vector2, so the JSON must
    /// give maxAirVelocityV as a two-component value.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct MoveSpec
    {
        [JsonProperty]
        public Vector2 gravity;

        [JsonProperty]
        public float maxGroundedVelocityH;

        [JsonProperty]
        public float maxGroundedVelocityV;

        [JsonProperty]
        public float maxAirVelocityH;

        [JsonProperty]
        public Vector2 maxAirVelocityV;

        [JsonProperty]
        public float maxDiveVelocity;

        [JsonProperty]
        public Vector2 groundDrag;

        [JsonProperty]
        public Vector2 airDrag;

        [JsonProperty]
        public float maxCeilingBounce;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct NonVerbalCommunication
    {
        [JsonProperty]
        public bool emotesEnabled;

        [JsonProperty]
        public bool alertsEnabled;
    }

    /// <summary>
    /// lengthConstraintIterations and iterationCount are ints that are accepted here without
    /// checks, including zero or negative values.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct PhysicalMorningStarSpringParams
    {
        [JsonProperty]
        public MoveSpec moveSpec;
        [JsonProperty]
        public float k;
        [JsonProperty]
        public float damping;
        [JsonProperty]
        public Vector2 lastJointGravity;
        [JsonProperty]
        public float dist;
        [JsonProperty]
        public float swingForce;
        [JsonProperty]
        public float maxStretchMultiplier;
        [JsonProperty]
        public float minStretchMultiplier;
        [JsonProperty]
        public int lengthConstraintIterations;
        [JsonProperty]
        public int iterationCount;
    }

    /// <summary>
    /// delayBetweenStatRows is a float kept separate from the delay inside each iTweenConfig below.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct PostMatchAnimationConfig
    {
        [JsonProperty]
        public float delayBetweenStatRows;
        [JsonProperty]
        public iTweenConfig countdownContainer;
        [JsonProperty]
        public iTweenConfig countdownText;
        [JsonProperty]
        public iTweenConfig statRow;
        [JsonProperty]
        public iTweenConfig whiteBackground;
        [JsonProperty]
        public iTweenConfig superlatives;
        [JsonProperty]
        public iTweenConfig winningTeamText;
    }

    /// <summary>
    /// Has everything WarriorParams has, plus spawnTime, dive settings and a second set of
    /// dimension, collider-offset and hit-box fields prefixed with horizontal.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct QueenParams
    {
        [JsonProperty]
        public float spawnTime;
        [JsonProperty]
        public float horizontalAirAcceleration;
        [JsonProperty]
        public float horizontalDiveAcceleration;
        [JsonProperty]
        public float horizontalGroundAcceleration;
        [JsonProperty]
        public bool allowDive;
        [JsonProperty]
        public float diveDashOffset;
        [JsonProperty]
        public JumpParams jumpParams;
        [JsonProperty]
        public int flapAnimationFrames;
        [JsonProperty]
        public Vector2 dim;
        [JsonProperty]
        public Vector2 colliderOffset;
        [JsonProperty]
        public Vector2 hitBoxDim;
        [JsonProperty]
        public Vector2 hitBoxColliderOffset;
        [JsonProperty]
        public Vector2 horizontalDim;
        [JsonProperty]
        public Vector2 horizontalColliderOffset;
        [JsonProperty]
        public Vector2 horizontalHitBoxDim;
        [JsonProperty]
        public Vector2 horizontalHitBoxColliderOffset;
        [JsonProperty]
        public MoveSpec moveSpec;
        [JsonProperty]
        public FlightParams flight;
    }

    /// <summary>
    /// attack is an AttackTypeParams kept outside AttackSettings, so InitializeAttacks does not
    /// register it.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct RunnerParams
    {
        [JsonProperty]
        public float spawnTime;
        [JsonProperty]
        public float horizontalAcceleration;
        [JsonProperty]
        public JumpParams jumpParams;
        [JsonProperty]
        public Vector2 dim;
        [JsonProperty]
        public Vector2 colliderOffset;
        [JsonProperty]
        public Vector2 hitBoxDim;
        [JsonProperty]
        public Vector2 hitBoxColliderOffset;
        [JsonProperty]
        public MoveSpec moveSpec;
        [JsonProperty]
        public BerryThrow berryThrow;
        [JsonProperty]
        public BerryThrow berryThrowSnail;
        [JsonProperty]
        public AttackTypeParams attack;
        [JsonProperty]
        public float wallSlideVelocity;

        // The impulse applied to the berry when it is exited from a warrior gate,
        // as seen when spawning berries with an "exit" class in a tutorial.
        [JsonProperty]
        public Vector2 exitBerryImpulse;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct ScreenShake
    {
        [JsonProperty]
        public bool enabled;

        [JsonProperty]
        public float xPos;

        [JsonProperty]
        public float yPos;

        [JsonProperty]
        public float duration;
    }

    /// <summary>
    /// Velocity, acceleration and timing values are floats, and the ride and head boxes are Vector2
    /// sizes with offsets.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct SnailParams
    {
        [JsonProperty]
        public float horizontalAcceleration;
        [JsonProperty]
        public float maxGroundVelocityH;
        [JsonProperty]
        public float rideThreshold;
        [JsonProperty]
        public float eatDuration;
        [JsonProperty]
        public float trailLifetime;
        [JsonProperty]
        public Vector2 rideDim;
        [JsonProperty]
        public Vector2 rideOffset;
        [JsonProperty]
        public Vector2 headDim;
        [JsonProperty]
        public Vector2 headOffset;
        [JsonProperty]
        public bool allowRiderToFaceBackwards;
        [JsonProperty]
        public float snailRideCooldown;
    }

    /// <summary>
    /// One float per superlative name, all loaded as given with no range check.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct SuperlativeThresholds
    {
        [JsonProperty]
        public float veryBusyBerry;
        [JsonProperty]
        public float snailRider;
        [JsonProperty]
        public float molluskMartyr;
        [JsonProperty]
        public float throwIns;
        [JsonProperty]
        public float brutal;
        [JsonProperty]
        public float queenSlayer;
        [JsonProperty]
        public float killStreak;
        [JsonProperty]
        public float swordMaster;
        [JsonProperty]
        public float morningStarMaster;
        [JsonProperty]
        public float laserMaster;
        [JsonProperty]
        public float lanceMaster;
    }

    /// <summary>
    /// Element type of GameConfiguration.upgrades; name and imagePath are strings stored exactly as
    /// they appear in the JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct Upgrade
    {
        /// <summary>
        /// Inside this class the name Upgrade refers to this struct, so the full
        /// GameLogic.Upgrade.Type is needed to reach the enum on the other type.
        /// </summary>
        [JsonProperty]
        public GameLogic.Upgrade.Type type;
        [JsonProperty]
        public string name;
        [JsonProperty]
        public bool enabled;
        [JsonProperty]
        public string imagePath;
    }

    [JsonObject(MemberSerialization.OptIn)]
    public struct VibrationParams
    {
        [JsonProperty]
        public float duration;
        [JsonProperty]
        public float intensity;
        [JsonProperty]
        public int motor; // Enum value, to avoid serializer hell that lives in this DLL.
    }

    /// <summary>
    /// Has the same movement fields as QueenParams, but without spawnTime, the dive settings and
    /// the horizontal dimension set.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct WarriorParams
    {
        [JsonProperty]
        public float horizontalAirAcceleration;
        [JsonProperty]
        public float horizontalGroundAcceleration;
        [JsonProperty]
        public JumpParams jumpParams;
        [JsonProperty]
        public int flapAnimationFrames;
        [JsonProperty]
        public Vector2 dim;
        [JsonProperty]
        public Vector2 colliderOffset;
        [JsonProperty]
        public Vector2 hitBoxDim;
        [JsonProperty]
        public Vector2 hitBoxColliderOffset;
        [JsonProperty]
        public MoveSpec moveSpec;
        [JsonProperty]
        public FlightParams flight;
    }

    /// <summary>
    /// Used by both MatchScoreAnimationConfig and PostMatchAnimationConfig; time and delay are
    /// plain floats with no range check.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct iTweenConfig
    {
        [JsonProperty]
        public float time;
        [JsonProperty]
        public float delay;
    }
}
}

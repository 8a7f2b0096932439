/*
 * Holds the whole per-object state of the game simulation: players, berries, snails, gates, warps,
 * shots, hit volumes and walls all share this one Entity shape, told apart by entityType. Most
 * boolean state lives as bits in the entityFlag mask, and each paired get/set property goes
 * through IsFlagSet, AddEntityFlag and RemoveEntityFlag. Collider geometry sits in the
 * ColliderVolume struct and is exposed through properties that carry the serializer attributes.
 * The id packs a 16-bit slot index with a 16-bit instance number, so IsValid rejects an id whose
 * instance number no longer matches. The constructor allocates the arrays once; Initialize and
 * ResetPlayer reset state in place, and CopyTo writes field by field into an existing instance,
 * reusing its arrays.
 */
using System;
using System.Collections.Generic;
using GameLogic.Animation;
using GameLogic.Interfaces;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
	/// <summary>
	/// Marks the class for the game-state serializer attributes used on its members. Fields and
	/// properties tagged with GameStateSerializerField are grouped under Common, Controlled, Remote
	/// or AccuratePhysics. Members without the attribute carry no such tag: entityReferenceIds,
	/// flaps, animationData, inWarp and the colliderVolume struct itself.
	/// </summary>
	[GameStateSerializerObject]
	public class Entity : ICopyable<Entity>
	{
        public const float EntityTimeoutThreshold = 0.25f;

        /// <summary>
        /// Fixed capacity of entityReferenceIds. AddEntityReferenceId asserts before the count
        /// reaches it, and the loops in CopyTo, Initialize and ClearUnusedEntityReferenceIds run
        /// over every one of these slots.
        /// </summary>
        public const int MaxEntityReferenceCount = 10;
        /// <summary>
        /// Number of animation Data slots that the constructor allocates and initializes for each
        /// entity.
        /// </summary>
        public const int MaxAnimationDataCount = 3;
        /// <summary>
        /// Fixed-size list of referenced entity ids. Only the first entityReferenceCount entries
        /// are live, and their order is not kept after removals. ClearUnusedEntityReferenceIds and
        /// Initialize keep the slots past the count at zero.
        /// </summary>
        public uint[] entityReferenceIds;
        /// <summary>
        /// Packed handle: the low 16 bits are the slot index (entityIndex) and the high 16 bits are
        /// the instance number (instanceNr). IsValid compares the whole value.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public uint id;

        // networked
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order:0)] public int actorNr;      // PlayerId / ActorId ownership id
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public int inputID;       // id to locate associated input
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public byte tag;            // used for misc information about the unit
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public EntityType entityType;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public InteractionLayer interactionLayer;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public Team.Color teamColor;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public EntityFlag entityFlag;
        /// <summary>
        /// Read through inverseMass, where a mass of zero gives an inverse of zero.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public float mass;

        /// <summary>
        /// Collider shape: type says whether radius (Circle) or dim (Box) applies. Each factory
        /// method sets only the matching member and leaves the other at its zero default.
        /// </summary>
        public struct ColliderVolume
        {
            public ColliderVolumeType type;
            public float radius;
            public Vector2 dim;
            public static ColliderVolume BoxCollider(Vector2 dim)
            {
                return new ColliderVolume() { type = ColliderVolumeType.Box, dim = dim };
            }
            public static ColliderVolume CircleCollider(float radius)
            {
                return new ColliderVolume() { type = ColliderVolumeType.Circle, radius = radius };

            }
        }
        /// <summary>
        /// Held as a struct field, so the colliderVolumeType, dim and radius properties below write
        /// its members in place. Those properties, not this field, carry the serializer attributes.
        /// </summary>
        public ColliderVolume colliderVolume;

        /// <summary>
        /// Offset from pos to the collider center, read through colliderOffset and
        /// GetColliderCenter.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public Vector2 _colliderOffset;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public int tweenBreak;
        /// <summary>
        /// Number of live entries at the front of entityReferenceIds, from 0 up to
        /// MaxEntityReferenceCount.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public int entityReferenceCount;

        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public bool facingRight;
        /// <summary>
        /// The fields from here down to attackType carry order: 1 rather than the order: 0 used
        /// above.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled, order: 1)]
        public bool didJump;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled, order: 1)]
        public float attackTime;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public float timeOfAttackStart;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public float timeOfAttackEnd;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public float timeOfAttackCooldownFinish;
        /// <summary>
        /// Holds an absolute server time set by MakeInvincibleFor, not a remaining duration.
        /// isInvincible only tests it against zero.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public float invincibilityTime;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public float respawnTime;
        /// <summary>
        /// mainAttackType and attackType are turned into Attack objects by mainAttack and attack.
        /// Every attack helper property below goes through attackType.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public Attack.Type mainAttackType;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 1)]
        public Attack.Type attackType;

        /// <summary>
        /// Listed under three tags at once. Only the Remote entry asks for QuantizedFloat delta
        /// encoding; the AccuratePhysics and Controlled entries give no encoding type.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.AccuratePhysics)]
        [GameStateSerializerField(GameStateSerializerFieldTag.Remote, deltaEncodingType: GameStateSerializer.DeltaEncodingType.QuantizedFloat)]
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public Vector2 pos;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        [GameStateSerializerField(GameStateSerializerFieldTag.AccuratePhysics)]
        [GameStateSerializerField(GameStateSerializerFieldTag.Remote, deltaEncodingType: GameStateSerializer.DeltaEncodingType.QuantizedFloat)]
        public Vector2 dP;
        /// <summary>
        /// Acceleration is tagged for Controlled and AccuratePhysics only, with no Remote entry,
        /// unlike pos and dP.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        [GameStateSerializerField(GameStateSerializerFieldTag.AccuratePhysics)]
        public Vector2 ddP;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        [GameStateSerializerField(GameStateSerializerFieldTag.AccuratePhysics)]
        [GameStateSerializerField(GameStateSerializerFieldTag.Remote, deltaEncodingType: GameStateSerializer.DeltaEncodingType.QuantizedFloat)]
        public float rotationInRadians;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        [GameStateSerializerField(GameStateSerializerFieldTag.AccuratePhysics)]
        public Vector2 localPos;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public float timeSinceLastFlap;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public int flapFrames;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public int flapCount;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public float dashTime;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public float glanceTime;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public Vector2 jumpNormal;
        /// <summary>
        /// The tick fields (jumpSimTick, lastGroundedSimTick, attackSimTick, simTickSpawned) are
        /// uint tick values. Initialize sets each of them back to 0, and ResetPlayer does the same
        /// for all but simTickSpawned.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public uint jumpSimTick;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public uint lastGroundedSimTick;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public uint attackSimTick;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public bool jumpReleased;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public bool inJumpCutoff;                       // marks the transition period between space down and departing from ground.
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public uint simTickSpawned;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public float flapForce;
        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public bool attackStartedFacingRight;

        [GameStateSerializerField(GameStateSerializerFieldTag.Controlled)]
        public BerryDepositInteractionType berryDepositInteractionType;

        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public GlanceType glanceType;
        /// <summary>
        /// These attack geometry properties look up the current Attack from attackType on every
        /// read and pass this entity to it. They therefore follow changes to attackType with no
        /// cached copy.
        /// </summary>
        public Vector2 attackOffset { get { return attack.Offset(this); } }
        public Vector2 attackOrigin { get { return attack.Origin(this); } }
        public Vector2 attackDim { get { return attack.attackDim; } }

        public Vector2 weaponPointOffset { get { return attack.WeaponPointOffset(this); } }
        public Vector2 weaponPoint { get { return attack.WeaponPoint(this); } }

        /// <summary>
        /// Picks one cooldown by priority. First comes the speed-boost scaling of the base
        /// cooldown, when the configuration enables it and hasSpeedBoost is set; otherwise the dive
        /// cooldown while diving; otherwise the base cooldown. A boosted diver therefore gets the
        /// scaled base cooldown, not diveCooldown.
        /// </summary>
        public float attackCooldown
        {
            get
            {
                if (Game.gameConfiguration.speedBoostWeaponCooldown && hasSpeedBoost)
                {
                    // Scales by 2 minus the multiplier. A base cooldown of 0.4 with a multiplier
                    // of 1.25 gives 0.4 * 0.75 = 0.3; a multiplier of 1 leaves the cooldown
                    // unchanged.
                    return attack.cooldown * (2f - Game.gameConfiguration.speedBoostMultiplier);
                }
                if (isDiving)
                {
                    return attack.diveCooldown;
                }

                return attack.cooldown;
            }
        }

        public float attackDuration { get { return attack.duration; } }
        /// <summary>
        /// Unit vector along x: right when facingRight is set, left otherwise.
        /// </summary>
        public Vector2 facingVector
        {
            get
            {
                return facingRight ? Vector2.right : Vector2.left;
            }
        }

        /// <summary>
        /// Resolved from attackType each time it is read; mainAttack does the same from
        /// mainAttackType.
        /// </summary>
        public Attack attack { get { return Attack.GetAttack(attackType); } }
        public Attack mainAttack { get { return Attack.GetAttack(mainAttackType); } }

        /// <summary>
        /// Every field from here to hitBoxType is marked optional for the serializer, all under
        /// Common with order 0. inUse is set true by Initialize and is half of the IsValid test.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public bool inUse;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public uint gateEnteredId = 0;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeCanRideSnail;
        /// <summary>
        /// Any nonzero value here makes isSnailEating true.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeForSnailToFinishEating = 0;
        /// <summary>
        /// A positive value, together with the Occupied flag, makes IsTransforming true. Initialize
        /// and ResetPlayer set it back to 0.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeToTransform = 0;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeTillNextDust;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public uint selectedUpgradeIndex;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public uint interactingEntityId = 0;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeToEndBerryDepositInteraction = 0;
        /// <summary>
        /// Read by warpNormal: Negative flips the normal, while None and Positive leave it pointing
        /// up or right.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public WarpDirection warpDirection;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float serverTimeToRemove;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public Vector2 deathPosition;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public float startSpawnTime;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public bool triggeredNewAttack;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public bool _colliderDirty;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public int berryCount;
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0, optional: true)] public AttackSystem.HitBoxType hitBoxType;
        /// <summary>
        /// A reference to another Entity, not an id. CopyTo copies the reference, so the clone and
        /// its source point at the same object; Initialize and ResetPlayer set it to null.
        /// </summary>
        public Entity inWarp;
        /// <summary>
        /// Five-slot buffer created by the field initializer for every instance. Because every
        /// buffer has the same length, CopyTo can copy it whole into another entity.
        /// </summary>
        public float[] flaps = new float[5];
        /// <summary>
        /// Allocated and filled by the constructor with MaxAnimationDataCount entries. Initialize,
        /// ResetAllAnimationData and CopyTo reuse these objects in place rather than replacing
        /// them.
        /// </summary>
        public GameLogic.Animation.Data[] animationData;
        public static int NullEntityID = -1;

        /// <summary>
        /// Low 16 bits of id. The setter keeps the instance number and uses only the low 16 bits of
        /// value. With id 0x00030005, setting 7 gives 0x00030007, and setting 0x10007 gives the
        /// same result.
        /// </summary>
        public uint entityIndex
        {
            get { return Entity.EntityIndex(this.id); }
            set { this.id = (uint)((this.id & 0xFFFF0000u) | (value & 0x0000FFFFu)); }
        }
        /// <summary>
        /// High 16 bits of id. The setter keeps the index and shifts value into the top half, so
        /// any bits of value above the low 16 are shifted out of the uint. With id 0x00030005,
        /// setting 4 gives 0x00040005.
        /// </summary>
        public uint instanceNr
        {
            get { return Entity.InstanceNr(this.id); }
            set { this.id = (uint)((this.id & 0x0000FFFFu) | (value << 16)); }
        }

        /// <summary>
        /// Returns 1/mass, so a mass of 4 gives 0.25. A mass of zero returns 0 instead of dividing
        /// by zero, and a negative mass gives a negative inverse.
        /// </summary>
        public float inverseMass
        {
            get
            {
                if (this.mass != 0.0f)
                    return 1.0f / mass;
                else
                    return 0;
            }
        }

        /// <summary>
        /// Each bool property of this form maps one EntityFlag bit. The getter tests it with
        /// IsFlagSet, and the setter adds or clears only that bit, leaving every other flag alone.
        /// </summary>
        public bool died
        {
            get { return IsFlagSet(EntityFlag.Died); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.Died);
                else
                    RemoveEntityFlag(EntityFlag.Died);
            }
        }

        public bool glanceOnly
        {
            get { return IsFlagSet(EntityFlag.GlanceOnly); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.GlanceOnly);
                else
                    RemoveEntityFlag(EntityFlag.GlanceOnly);
            }
        }

        /// <summary>
        /// Setting true adds the flag before calling DisableInvinciblity, so for a runner the
        /// reassigned interaction layer is already the berry-carrying one. Setting false only
        /// clears the bit and leaves invincibility and the layer unchanged.
        /// </summary>
        public bool isHoldingBerry
        {
            get { return IsFlagSet(EntityFlag.IsHoldingBerry); }
            set
            {
                if (value)
                {
                    AddEntityFlag(EntityFlag.IsHoldingBerry);
                    DisableInvinciblity();
                }
                else
                    RemoveEntityFlag(EntityFlag.IsHoldingBerry);
            }
        }

        /// <summary>
        /// True only when every bit of flag is set, so a combined mask needs all its bits, and a
        /// zero mask always reports as set.
        /// </summary>
        public bool IsFlagSet(EntityFlag flag)
        {
            return (entityFlag & flag) == flag;
        }

        /// <summary>
        /// ORs the bits in; adding a flag that is already set changes nothing.
        /// </summary>
        public void AddEntityFlag(EntityFlag flag)
        {
            entityFlag |= flag;
        }

        /// <summary>
        /// Clears exactly the bits of flag through an int cast and a complement; clearing a bit
        /// that is not set changes nothing.
        /// </summary>
        public void RemoveEntityFlag(EntityFlag flag)
        {
            entityFlag = (EntityFlag)((int)entityFlag & ~(int)flag);
        }

        /// <summary>
        /// Compares only against zero, not against the current server time. It stays true until the
        /// field is zeroed, as DisableInvinciblity and Initialize do.
        /// </summary>
        public bool isInvincible
        {
            get { return invincibilityTime > 0; }
        }

        public bool isGrounded
        {
            get { return IsFlagSet(EntityFlag.IsGrounded); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsGrounded);
                else
                    RemoveEntityFlag(EntityFlag.IsGrounded);
            }
        }

        public bool isFlapping
        {
            get { return IsFlagSet(EntityFlag.IsFlapping); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsFlapping);
                else
                    RemoveEntityFlag(EntityFlag.IsFlapping);
            }
        }

        public bool isDiving
        {
            get { return IsFlagSet(EntityFlag.IsDiving); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsDiving);
                else
                    RemoveEntityFlag(EntityFlag.IsDiving);
            }
        }

        public bool isRidingSnail
        {
            get { return IsFlagSet(EntityFlag.IsRidingSnail); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsRidingSnail);
                else
                    RemoveEntityFlag(EntityFlag.IsRidingSnail);
            }
        }

        public bool isBeingEatenBySnail
        {
            get { return IsFlagSet(EntityFlag.IsBeingEatenBySnail); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsBeingEatenBySnail);
                else
                    RemoveEntityFlag(EntityFlag.IsBeingEatenBySnail);
            }
        }

        public bool preventClipping
        {
            get { return IsFlagSet(EntityFlag.PreventClipping); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.PreventClipping);
                else
                    RemoveEntityFlag(EntityFlag.PreventClipping);
            }
        }
        public bool ignoresParentCollisions
        {
            get { return IsFlagSet(EntityFlag.IgnoresParentCollisions); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IgnoresParentCollisions);
                else
                    RemoveEntityFlag(EntityFlag.IgnoresParentCollisions);
            }
        }

        public bool hasShield
        {
            get { return IsFlagSet(EntityFlag.HasShield); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.HasShield);
                else
                    RemoveEntityFlag(EntityFlag.HasShield);
            }
        }

        public bool isTraceableChild
        {
            get { return IsFlagSet(EntityFlag.IsTraceableChild); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsTraceableChild);
                else
                    RemoveEntityFlag(EntityFlag.IsTraceableChild);
            }
        }

        public bool isAIControlled
        {
            get { return IsFlagSet(EntityFlag.IsAIControlled); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsAIControlled);
                else
                    RemoveEntityFlag(EntityFlag.IsAIControlled);
            }
        }

        public bool isDashing
        {
            get { return IsFlagSet(EntityFlag.IsDashing); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsDashing);
                else
                    RemoveEntityFlag(EntityFlag.IsDashing);
            }
        }

        /// <summary>
        /// Also read by attackCooldown when the configuration's speedBoostWeaponCooldown is on.
        /// </summary>
        public bool hasSpeedBoost
        {
            get { return IsFlagSet(EntityFlag.HasSpeedBoost); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.HasSpeedBoost);
                else
                    RemoveEntityFlag(EntityFlag.HasSpeedBoost);
            }
        }

        public bool isThrownBerry
        {
            get { return IsFlagSet(EntityFlag.IsThrownBerry); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsThrownBerry);
                else
                    RemoveEntityFlag(EntityFlag.IsThrownBerry);
            }
        }

        /// <summary>
        /// Derived from entityType rather than from a flag, so it has no setter.
        /// </summary>
        public bool isTransformGate
        {
            get { return entityType == EntityType.TransformGate; }
        }

        public bool isSpawning
        {
            get { return IsFlagSet(EntityFlag.IsSpawning); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsSpawning);
                else
                    RemoveEntityFlag(EntityFlag.IsSpawning);
            }
        }

        public bool hasFriction
        {
            get { return IsFlagSet(EntityFlag.HasFriction); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.HasFriction);
                else
                    RemoveEntityFlag(EntityFlag.HasFriction);
            }
        }

        public bool noSerialize
        {
            get { return IsFlagSet(EntityFlag.NoSerialize); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.NoSerialize);
                else
                    RemoveEntityFlag(EntityFlag.NoSerialize);
            }
        }

        /// <summary>
        /// Extracts the slot index, so 0x00030005 gives 5.
        /// </summary>
        public static uint EntityIndex(uint entityID)
        {
            return entityID & 0x0000FFFFu;
        }
        /// <summary>
        /// Extracts the instance number, so 0x00030005 gives 3.
        /// </summary>
        public static uint InstanceNr(uint entityID)
        {
            return (entityID & 0xFFFF0000u) >> 16;
        }
        /// <summary>
        /// True when pos, dim or radius differs between the two entities; only these three are
        /// compared.
        /// </summary>
        public bool CompareEntityForDirtiness(Entity other)
        {
            return (this.pos != other.pos
               || this.dim != other.dim
               || this.radius != other.radius);
        }
        /// <summary>
        /// Allocates the fixed-size reference and animation arrays once; Initialize and CopyTo
        /// later write into these same arrays and rely on them existing. Each animation slot starts
        /// with AnimatorType.None and the same integer and time arguments that Initialize and
        /// ResetAllAnimationData pass.
        /// </summary>
        public Entity()
        {
            this.entityReferenceCount = 0;
            this.entityReferenceIds = new uint[Entity.MaxEntityReferenceCount];
            animationData = new GameLogic.Animation.Data[MaxAnimationDataCount];
            for (int i = 0; i < MaxAnimationDataCount; ++i)
            {
                this.animationData[i] = new GameLogic.Animation.Data();
                this.animationData[i].Initialize(AnimatorType.None, -1639184457, 0f);
            }
        }

        /// <summary>
        /// Lists the entity types that may hold entity references. Any type not named in the
        /// switch, such as Wall or BerryStack, gets false.
        /// </summary>
        public bool CanHaveEntityReferences()
        {
            bool canRefer = false;
            switch (this.entityType)
            {
                case EntityType.Runner:
                case EntityType.Warrior:
                case EntityType.Queen:
                case EntityType.Berry:
                case EntityType.Snail:
                case EntityType.SnailGate:
                case EntityType.Warp:
                case EntityType.LaserShot:
                case EntityType.AttackVolume:
                case EntityType.HitBox:
                case EntityType.SnailHead:
                    canRefer = true; ;
                    break;
            }
            return canRefer;
        }

        /// <summary>
        /// Appends at index entityReferenceCount after asserting that the array is not full. It
        /// does not look for an existing copy, so adding an id twice stores it twice, and a later
        /// removal drops only one of them.
        /// </summary>
        public void AddEntityReferenceId(uint id)
        {
            Game.staticPlatform.Assert(entityReferenceCount!=MaxEntityReferenceCount, "entity refernce count == MaxEntityReferenceCount");
            this.entityReferenceIds[entityReferenceCount] = id;
            ++this.entityReferenceCount;
        }

        /// <summary>
        /// Finds the first entry equal to id and fills its slot with the last live entry, so order
        /// is not kept. Example: ids [4, 7, 9] with count 3; removing 4 writes 9 into slot 0, the
        /// count becomes 2, and the clear step zeroes slot 2, leaving [9, 7, 0]. An id that is not
        /// present leaves the count unchanged.
        /// </summary>
        public void RemoveEntityReferenceId(uint id)
        {
            for (int i = 0; i < this.entityReferenceCount; ++i)
            {
                if (this.entityReferenceIds[i] == id)
                {
                    int lastIndex = this.entityReferenceCount - 1;
                    if (i == lastIndex)
                    {
                        this.entityReferenceIds[i] = 0;
                    }
                    else
                    {
                        this.entityReferenceIds[i] = this.entityReferenceIds[lastIndex];
                    }
                    this.entityReferenceCount--;
                    break;
                }
            }
            // Runs whether or not a match was found, restoring zeros past the count.
            ClearUnusedEntityReferenceIds();
        }
        /// <summary>
        /// Zeroes every slot from entityReferenceCount to the end of the array, so the unused slots
        /// hold no old ids.
        /// </summary>
        public void ClearUnusedEntityReferenceIds()
        {
            for (int i = this.entityReferenceCount; i< Entity.MaxEntityReferenceCount; ++i)
            {
                this.entityReferenceIds[i] = 0;
            }
        }
        /// <summary>
        /// Matches the full packed id, instance number included, so an id with the same slot index
        /// but a different instance number fails. The entity must also be inUse.
        /// </summary>
        public bool IsValid(uint id)
        {
            return this.id == id && this.inUse;
        }

        /// <summary>
        /// Stores the server time at which invincibility ends: serverTime 12.0 and 2 seconds give
        /// 14.0. It also moves the entity onto an invincible interaction layer; runners get
        /// InvinciblieRunner and every other type gets InvincibleFlyer. DisableInvinciblity undoes
        /// both.
        /// </summary>
        public void MakeInvincibleFor(Game game, float seconds)
        {
            this.invincibilityTime = game.gameState.serverTime + seconds;

            if (this.isRunner)
            {
                this.interactionLayer = InteractionLayer.InvinciblieRunner;
            }
            else
            {
                this.interactionLayer = InteractionLayer.InvincibleFlyer;
            }
        }

        /// <summary>
        /// Requires both a pending transform time above zero and the Occupied flag.
        /// </summary>
        public bool IsTransforming()
        {
            return this.serverTimeToTransform > 0f && this.isOccupied;
        }

        /// <summary>
        /// Sets the team layer for runners, warriors and queens. It picks the Gold variant when
        /// teamColor equals Team.Red and the Blue variant otherwise, and a runner holding a berry
        /// gets the berry variant. Other entity types keep their current layer.
        /// </summary>
        public void AssignPlayerInteractionLayer()
        {
            if (isPlayerEntity)
            {
                switch (this.entityType)
                {
                    case EntityType.Runner:
                        if (this.isHoldingBerry)
                        {
                            this.interactionLayer = (this.teamColor == Team.Red) ? InteractionLayer.GoldRunnerBerry : InteractionLayer.BlueRunnerBerry;
                        }
                        else
                        {
                            this.interactionLayer = (this.teamColor == Team.Red) ? InteractionLayer.GoldRunner : InteractionLayer.BlueRunner;
                        }
                        break;
                    case EntityType.Warrior:
                        this.interactionLayer = (this.teamColor == Team.Red) ? InteractionLayer.GoldWarrior : InteractionLayer.BlueWarrior;
                        break;
                    case EntityType.Queen:
                        this.interactionLayer = (this.teamColor == Team.Red) ? InteractionLayer.GoldQueen : InteractionLayer.BlueQueen;
                        break;
                }
            }
        }

        /// <summary>
        /// Zeroes invincibilityTime, which clears isInvincible, then restores the team layer
        /// through AssignPlayerInteractionLayer. For non-player entities only the time changes.
        /// </summary>
        public void DisableInvinciblity()
        {
            this.invincibilityTime = 0f;
            AssignPlayerInteractionLayer();
        }

        /// <summary>
        /// StartGate counts as a wall alongside Wall.
        /// </summary>
        public bool isWall
        {
            get { return (this.entityType == EntityType.Wall || this.entityType == EntityType.StartGate); }
        }
        public bool isQueen
        {
            get { return this.entityType == EntityType.Queen; }
        }
        public bool isWarrior
        {
            get { return this.entityType == EntityType.Warrior; }
        }
        public bool isRunner
        {
            get { return this.entityType == EntityType.Runner; }
        }

        public bool isBerryStack
        {
            get { return this.entityType == EntityType.BerryStack; }
        }

        public bool isSnail
        {
            get { return this.entityType == EntityType.Snail; }
        }
        public bool isSnailHead
        {
            get { return this.entityType == EntityType.SnailHead; }
        }
        public bool isSnailRope
        {
            get { return this.entityType == EntityType.SnailRope; }
        }
        public bool isSnailGate
        {
            get { return this.entityType == EntityType.SnailGate; }
        }
        public bool isBerryDeposit
        {
            get { return this.entityType == EntityType.BerryDeposit; }
        }
        public bool isBerry
        {
            get { return this.entityType == EntityType.Berry; }
        }
        public bool isWarp
        {
            get { return this.entityType == EntityType.Warp; }
        }

        public bool isLaserShot
        {
            get { return this.entityType == EntityType.LaserShot; }
        }

        public bool isLaserShotViz
        {
            get { return this.entityType == EntityType.LaserShotViz; }
        }

        public bool isLaserWallBlast
        {
            get { return this.entityType == EntityType.LaserWallBlast; }
        }

        public bool isAttackVolume => this.entityType == EntityType.AttackVolume;

        public bool isHitBox
        {
            get => this.entityType == EntityType.HitBox;
        }

        public bool collides
        {
            get { return IsFlagSet(EntityFlag.Collides); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.Collides);
                else
                    RemoveEntityFlag(EntityFlag.Collides);
            }
        }

        /// <summary>
        /// These three properties read and write the members of colliderVolume in place and carry
        /// its serializer attributes.
        /// </summary>
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public ColliderVolumeType colliderVolumeType
        {
            get { return colliderVolume.type; }
            set { colliderVolume.type = value; }
        }
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public Vector2 dim
        {
            get { return colliderVolume.dim; }
            set { colliderVolume.dim = value; }
        }
        [GameStateSerializerField(GameStateSerializerFieldTag.Common, order: 0)]
        public float radius
        {
            get { return colliderVolume.radius; }
            set { colliderVolume.radius = value; }
        }

        public Vector2 colliderOffset
        {
            get { return _colliderOffset; }
        }

        /// <summary>
        /// Takes a position argument, so the center can be computed for any position and not only
        /// the current pos; colliderCenter passes pos.
        /// </summary>
        public Vector2 GetColliderCenter(Vector2 entityPos)
        {
            return entityPos + this.colliderOffset;
        }
        public Vector2 colliderCenter
        {
            get { return GetColliderCenter(this.pos); }
        }

        public enum ColliderVolumeType
        {
            Circle,
            Box,
            End
        }

        /// <summary>
        /// Builds an axis-aligned rectangle of full size dim, centered at entityPos plus the
        /// collider offset. It uses dim alone; radius and rotationInRadians do not enter. Example:
        /// pos (10, 5), offset (0, 1) and dim (2, 4) give center (10, 6), min (9, 4) and max (11,
        /// 8).
        /// </summary>
        public Rect GetColliderRect(Vector2 entityPos)
        {
            var center = this.GetColliderCenter(entityPos);
            var min = center - this.dim * 0.5f;
            var max = center + this.dim * 0.5f;
            return new Rect(min, max);
        }

        public Rect colliderRect
        {
            get { return GetColliderRect(this.pos); }
        }

        /// <summary>
        /// A flag bit of its own, separate from isPlayerEntity, which is decided by entityType.
        /// </summary>
        public bool isPlayerControlled
        {
            get { return IsFlagSet(EntityFlag.IsPlayerControlled); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.IsPlayerControlled);
                else
                    RemoveEntityFlag(EntityFlag.IsPlayerControlled);
            }

        }
        public bool canDie
        {
            get { return IsFlagSet(EntityFlag.CanDie); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.CanDie);
                else
                    RemoveEntityFlag(EntityFlag.CanDie);
            }

        }
        public bool canDeflect
        {
            get { return IsFlagSet(EntityFlag.CanDeflect); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.CanDeflect);
                else
                    RemoveEntityFlag(EntityFlag.CanDeflect);
            }

        }

        public bool isActivating
        {
            get { return IsFlagSet(EntityFlag.Activating); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.Activating);
                else
                    RemoveEntityFlag(EntityFlag.Activating);
            }
        }

        /// <summary>
        /// Together with Activating it decides isOpen, and IsTransforming also requires it.
        /// </summary>
        public bool isOccupied
        {
            get { return IsFlagSet(EntityFlag.Occupied); }
            set
            {
                if (value)
                    AddEntityFlag(EntityFlag.Occupied);
                else
                    RemoveEntityFlag(EntityFlag.Occupied);
            }
        }

        /// <summary>
        /// Open only when the entity is neither occupied nor activating.
        /// </summary>
        public bool isOpen
        {
            get { return !this.isOccupied && !this.isActivating; }
        }
        /// <summary>
        /// Server control here means exactly riding the snail; no other state makes it true.
        /// </summary>
        public bool isServerControlled
        {
            get { return isRidingSnail; }
        }

        /// <summary>
        /// A nonzero dim.x gives an up normal and a zero dim.x gives a right normal; Negative then
        /// flips it. Example: dim (4, 0) with Negative gives down, and dim (0, 3) with Positive
        /// gives right.
        /// </summary>
        public Vector2 warpNormal
        {
            get
            {
                var normal = this.dim.x != 0 ? Vector2.up : Vector2.right;
                if (this.warpDirection == WarpDirection.Negative)
                {
                    normal = -normal;
                }
                return normal;
            }
        }

        /// <summary>
        /// Runners and warriors share the runner spawn time from the configuration, and queens use
        /// the queen spawn time. A berry stack uses the duration of its spawning animation state,
        /// and every other type gets 0.
        /// </summary>
        public static float RespawnTime(EntityType entityType)
        {
            switch (entityType)
            {
                case EntityType.Runner:
                case EntityType.Warrior:
                    return Game.gameConfiguration.runner.spawnTime;
                case EntityType.Queen:
                    return Game.gameConfiguration.queen.spawnTime;
                case EntityType.BerryStack:
                    return GameLogic.Animation.BerryStackAnimator.configMap[Game.animationStates.spawning].duration;
            }
            return 0;
        }

        /// <summary>
        /// Runner, warrior and queen are the player types; AssignPlayerInteractionLayer acts only
        /// on these.
        /// </summary>
        public bool isPlayerEntity { get { return this.isRunner || this.isWarrior || this.isQueen; } }

        /// <summary>
        /// Any nonzero finish time counts as eating, including a negative one.
        /// </summary>
        public bool isSnailEating
        {
            get { return this.serverTimeForSnailToFinishEating != 0f; }
        }

        /// <summary>
        /// Copies this entity's state into an existing instance rather than creating one. Value
        /// fields are assigned, and the animation Data objects are copied through their own CopyTo.
        /// The reference ids and flaps are copied element by element into the target's arrays,
        /// which the constructor must already have allocated. inWarp is copied as a reference, so
        /// both instances share it.
        /// </summary>
        public void CopyTo(Entity entity)
        {
            entity.id = this.id;
            entity.actorNr = this.actorNr;
            entity.inputID = this.inputID;
            entity.tag = this.tag;
            entity.entityType = this.entityType;
            entity.interactionLayer = this.interactionLayer;
            entity.teamColor = this.teamColor;
            entity.pos = this.pos;
            entity.localPos = this.localPos;
            entity.dP = this.dP;
            entity.ddP = this.ddP;
            entity.entityFlag = this.entityFlag;
            entity.mass = this.mass;
            entity.colliderVolume = this.colliderVolume;
            entity._colliderOffset = this._colliderOffset;
            entity.rotationInRadians = this.rotationInRadians;
            entity.tweenBreak = this.tweenBreak;
            entity.hitBoxType = hitBoxType;
            // Loops over this instance's array length and indexes the target with it, so the
            // target needs at least as many animation slots. Both arrays are sized from
            // MaxAnimationDataCount in the constructor.
            for (int i = 0; i < this.animationData.Length; i++)
            {
                this.animationData[i].CopyTo(entity.animationData[i]);
            }
            entity.entityReferenceCount = this.entityReferenceCount;
            // Copies all slots, not just the live ones, so the zeroed tail is carried over too.
            for (int i = 0; i < Entity.MaxEntityReferenceCount; ++i)
            {
                entity.entityReferenceIds[i] = this.entityReferenceIds[i];
            }

            entity.isTraceableChild = this.isTraceableChild;
            entity.facingRight = this.facingRight;
            entity.died = this.died;
            entity.flapFrames = this.flapFrames;
            entity.didJump = this.didJump;
            entity.timeSinceLastFlap = this.timeSinceLastFlap;
            entity.attackTime = this.attackTime;
            entity.timeOfAttackStart = this.timeOfAttackStart;
            entity.timeOfAttackEnd = this.timeOfAttackEnd;
            entity.timeOfAttackCooldownFinish = this.timeOfAttackCooldownFinish;
            entity.flapForce = this.flapForce;
            entity.jumpNormal = this.jumpNormal;
            entity.jumpSimTick = this.jumpSimTick;
            entity.lastGroundedSimTick = this.lastGroundedSimTick;
            entity.attackSimTick = this.attackSimTick;
            entity.jumpReleased = this.jumpReleased;
            entity.inJumpCutoff = this.inJumpCutoff;
            entity.deathPosition = this.deathPosition;
            entity.respawnTime = this.respawnTime;
            entity.simTickSpawned = this.simTickSpawned;
            entity.invincibilityTime = this.invincibilityTime;
            entity.dashTime = this.dashTime;
            entity.glanceTime = this.glanceTime;
            entity.glanceType = glanceType;

            // Array.CopyTo throws if the target array is shorter than this one; both arrays are
            // five long.
            this.flaps.CopyTo(entity.flaps, 0);
            entity.flapCount = this.flapCount;
            entity.selectedUpgradeIndex = this.selectedUpgradeIndex;
            entity.triggeredNewAttack = this.triggeredNewAttack;
            entity.berryDepositInteractionType = this.berryDepositInteractionType;
            entity.berryCount = this.berryCount;
            entity.inWarp = this.inWarp;
            entity.inUse = this.inUse;
            entity.gateEnteredId = this.gateEnteredId;
            entity.serverTimeCanRideSnail = this.serverTimeCanRideSnail;
            entity.serverTimeForSnailToFinishEating = this.serverTimeForSnailToFinishEating;
            entity.serverTimeTillNextDust = this.serverTimeTillNextDust;
            entity.serverTimeToTransform = this.serverTimeToTransform;
            entity.interactingEntityId = this.interactingEntityId;
            entity.serverTimeToEndBerryDepositInteraction = this.serverTimeToEndBerryDepositInteraction;
            entity.warpDirection = this.warpDirection;
            entity.serverTimeToRemove = this.serverTimeToRemove;
            entity.startSpawnTime = this.startSpawnTime;
            entity.attackType = attackType;
            entity.mainAttackType = mainAttackType;
            entity.attackStartedFacingRight = attackStartedFacingRight;
            entity._colliderDirty = _colliderDirty;
        }

        /// <summary>
        /// Resets the entity's state in place to a baseline and marks it inUse, reusing the arrays
        /// allocated by the constructor. id is not touched, so the index and instance number stay
        /// whatever the caller set.
        /// </summary>
        public void Initialize()
        {
            this.actorNr = 0;
            this.inputID = 0;
            // The baseline is a Wall with a zero-size Box collider, no team and no interaction
            // layer.
            this.entityType = EntityType.Wall;
            this.teamColor = Team.Color.None;
            this.pos = Vector2.zero;
            this.localPos = Vector2.zero;
            this.dP = Vector2.zero;
            this.ddP = Vector2.zero;
            // Clears every flag-backed bool at once, collides and canDie included.
            this.entityFlag = (EntityFlag)0;
            this.interactionLayer = InteractionLayer.None;
            this.mass = 0;
            this.colliderVolume.type = ColliderVolumeType.Box;
            this.dim = Vector2.zero;
            this.radius = 0f;
            this._colliderOffset = Vector2.zero;
            this.rotationInRadians = 0f;
            this.tweenBreak = 0;

            this.entityReferenceCount = 0;
            for (int i = 0; i < Entity.MaxEntityReferenceCount; ++i)
            {
                this.entityReferenceIds[i] = 0;
            }
            for (int i = 0; i < this.animationData.Length; i++)
            {
                this.animationData[i].Initialize(AnimatorType.None, -1639184457, 0f);
            }

            this.isTraceableChild = false;
            this.facingRight = false;
            this.died = false;
            this.flapFrames = 0;
            this.didJump = false;
            // timeSinceLastFlap starts at 100 here, where ResetPlayer uses 0. The attack times and
            // startSpawnTime start at -1 rather than 0.
            this.timeSinceLastFlap = 100;
            this.attackTime = -1;
            this.timeOfAttackStart = -1;
            this.timeOfAttackEnd = -1;
            this.timeOfAttackCooldownFinish = -1;
            this.flapForce = 0;
            this.jumpNormal = Vector2.zero;
            this.jumpSimTick = 0;
            this.lastGroundedSimTick = 0;
            this.attackSimTick = 0;
            this.jumpReleased = false;
            this.inJumpCutoff = false;
            this.deathPosition = Vector2.zero;
            this.respawnTime = 0;
            this.simTickSpawned = 0;
            this.invincibilityTime = 0f;
            this.dashTime = 0f;
            this.glanceTime = 0f;
            this.glanceType = GlanceType.None;
            this.attackType = Attack.Type.None;
            this.mainAttackType = Attack.Type.None;
            this.attackStartedFacingRight = false;

            this.berryDepositInteractionType = BerryDepositInteractionType.None;
            this.berryCount = 0;
            this.inWarp = null;
            // Together with a matching id, this is what lets the entity pass IsValid.
            this.inUse = true;
            this.gateEnteredId = 0;
            this.serverTimeCanRideSnail = 0;
            this.serverTimeForSnailToFinishEating = 0;
            this.serverTimeToTransform = 0;
            this.serverTimeTillNextDust = 0;
            this.interactingEntityId = 0;
            this.serverTimeToEndBerryDepositInteraction = 0;
            this.warpDirection = WarpDirection.None;
            this.serverTimeToRemove = 0;
            startSpawnTime = -1;
            triggeredNewAttack = false;
        }

        /// <summary>
        /// Clears a player's motion and its jump, flap, attack, dash, glance, dive and
        /// berry-deposit state, while keeping position, type, team and invincibility. It then
        /// reinitializes the animations of every referenced AttackVolume entity and finally
        /// refreshes the collider through BrainHelpers.UpdatePlayerCollider.
        /// </summary>
        public void ResetPlayer(Game game)
        {
            this.dP = Vector2.zero;
            this.ddP = Vector2.zero;
            this.inWarp = null;
            this.didJump = false;
            this.attackTime = -1;
            this.timeOfAttackStart = -1;
            this.timeOfAttackEnd = -1;
            this.timeOfAttackCooldownFinish = -1;
            this.timeSinceLastFlap = 0;
            this.flapFrames = 0;
            this.flapForce = 0;
            this.jumpNormal = Vector2.zero;
            this.jumpSimTick = 0;
            this.lastGroundedSimTick = 0;
            this.attackSimTick = 0;
            this.jumpReleased = false;
            this.inJumpCutoff = false;
            this.isTraceableChild = false;
            this.berryDepositInteractionType = BerryDepositInteractionType.None;
            // Setting false only clears the bit; the invincibility side effect in isHoldingBerry
            // runs only when it is set true.
            this.isHoldingBerry = false;
            this.isDiving = false;
            this.isFlapping = false;
            this.inWarp = null;
            this.gateEnteredId = 0;
            this.serverTimeToTransform = 0;
            this.interactingEntityId = 0;
            this.serverTimeToEndBerryDepositInteraction = 0;
            this.dashTime = 0f;
            this.glanceTime = 0f;
            this.glanceType = GlanceType.None;
            this.isDashing = false;

            // Walks the live reference entries and resets animations only on the ones that are
            // attack volumes; other referenced entities are left as they are.
            for (int i = 0; i < this.entityReferenceCount; ++i)
            {
                Entity ent = game.gameState.GetEntityByEntityID(this.entityReferenceIds[i]);
                if(ent.isAttackVolume)
                {
                    ent.ResetAllAnimationData();
                }
            }
            // Called after the flags above are cleared, so it receives the already reset entity.
            BrainHelpers.UpdatePlayerCollider(game, this, false);
        }

        /// <summary>
        /// Puts each animation slot back into the same AnimatorType.None start state that the
        /// constructor uses; ResetPlayer calls it on attack volumes.
        /// </summary>
        private void ResetAllAnimationData()
        {
            for(int i = 0; i < animationData.Length; ++i)
            {
                animationData[i].Initialize(AnimatorType.None, -1639184457, 0f);
            }
        }

        /// <summary>
        /// Read by warpNormal, where only Negative changes the result.
        /// </summary>
        public enum WarpDirection
        {
            None,
            Positive,
            Negative

        }
        /// <summary>
        /// Value held in berryDepositInteractionType; Initialize and ResetPlayer set it to None.
        /// </summary>
        public enum BerryDepositInteractionType
        {
            None,
            Deposit,
            Exit,
            End
        }

        /// <summary>
        /// Selects the entity's role. The is* properties compare against it, and End follows the
        /// last real type.
        /// </summary>
        public enum EntityType
        {
            Wall,
            Runner,
            Warrior,
            Queen,
            Berry,
            Snail,
            BerryStack,
            TransformGate,
            SnailGate,
            Warp,
            DeathAnimationWarrior,
            DeathAnimationQueen,
            DeathAnimationRunner,
            BerryDeposit,
            LaserShot,
            QueenSpawn,
            AttackVolume,
            HitBox,
            SnailHead,
            Dust,
            LaserWallBlast,
            LaserMuzzleFlash,
            SnailRope,
            StartGate,
            GlanceEvent,
            QueenDashAdjustZone,
            BaseAlert,
            HeadBounceEvent,
            Moon,
            LaserShotViz,
            End

        }
        /// <summary>
        /// Single-bit values from 1 up to 1 &lt;&lt; 25, packed into entityFlag; End is 1 &lt;&lt;
        /// 26, one bit above the last flag. RemoveEntityFlag casts through int, which has room for
        /// all of these bits.
        /// </summary>
        public enum EntityFlag
        {
            IsGrounded = 1,
            CanDeflect = (1 << 1),
            CanDie = (1 << 2),
            IsFlapping = (1 << 3),
            IsDiving = (1 << 4),
            IsPlayerControlled = (1 << 5),
            IsHoldingBerry = (1 << 6),
            Collides = (1 << 7),
            Activating = (1 << 8),             // used for color flash activation time of gate
            Occupied = (1 << 9),               // used for determining if a gate is free to use
            IsRidingSnail = (1 << 10),
            IsAIControlled = (1 << 11),
            IsSpawning = (1 << 12),
            IsDashing = (1 << 13),
            HasSpeedBoost = (1 << 14),
            IsThrownBerry = (1 << 15),
            IsBeingEatenBySnail = (1 << 16),
            IsGlancing = (1 << 17),
            PreventClipping = (1 << 18),
            IgnoresParentCollisions = (1 << 19),
            HasShield = (1 << 20),
            IsTraceableChild = (1 << 21),
            Died = (1 << 22),
            GlanceOnly = (1 << 23),
            HasFriction = (1 << 24),
            NoSerialize = (1 << 25),
            End = (1 << 26)
        }

        public enum EntitySkin
        {
            None,
            Stripes,
            Skull,
            Bandolier,
            Checkers,
            End
        }

        /// <summary>
        /// Integer constants numbered 0 to 4 that share their names with the
        /// GameStateSerializerFieldTag values used in the attributes above.
        /// </summary>
        public static class FieldTag
        {
            public const int Common = 0;
            public const int Player = 1;
            public const int Controlled = 2;
            public const int Remote = 3;
            public const int AccuratePhysics = 4;
        }

        /// <summary>
        /// Stored in glanceType. Initialize and ResetPlayer set it to None, and CopyTo carries it
        /// over.
        /// </summary>
        public enum GlanceType
        {
            None,
            Regular,
            Berry,
            Bump,
            Shield,
            End
        };

        /// <summary>
        /// AssignPlayerInteractionLayer assigns the team runner, berry runner, warrior and queen
        /// pairs, and MakeInvincibleFor assigns the two invincible layers. Initialize sets None.
        /// </summary>
        public enum InteractionLayer
        {
            None,
            GoldSnailHead,
            BlueSnailHead,
            Snail,
            Berry,
            GoldBerryDeposit,
            BlueBerryDeposit,
            NeutralTransformGate,
            GoldTransformGate,
            BlueTransformGate,
            SnailGate,
            GoldRunner,
            BlueRunner,
            GoldRunnerBerry,
            BlueRunnerBerry,
            GoldWarrior,
            BlueWarrior,
            GoldQueen,
            BlueQueen,
            InvinciblieRunner,
            InvincibleFlyer,
            GoldHurtBox,
            BlueHurtBox,
            GoldHitBox,
            BlueHitBox,
            Wall,
            SnailRope,
            BerryStack,
            GoldLaserShot,
            BlueLaserShot,
            QueenWall,
            SnailRider,
            End,
        }
    }
}

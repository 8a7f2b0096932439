/*
 * Describes each weapon attack as a set of tuning values copied from a configuration parameter
 * object, and keeps a static registry of those attacks keyed by their enum type. Setup code calls
 * Reset, then Add or AddDisabledAttack for each attack it builds. GetAttack then looks a type up
 * in the enabled map first and the disabled map second. Per-frame queries take an entity and
 * derive facing-aware offsets, weapon points, hit radii, spin values and progress fractions from
 * its position, facing, dive, dash and attack-time state. The hit outline points are computed once
 * per attack by CalculateAttackVectors.
 */
using System;
using System.Collections.Generic;
using GameLogic.Math;
using GameLogic.Utility;

namespace GameLogic
{
	public class Attack
	{
		/// <summary>
		/// Joust, GroundSuck and Pound have no name in GetAttackType and no upgrade in
		/// AttackTypeForUpgrade, so they are only reached by code that names the enum value
		/// directly.
		/// </summary>
		public enum Type
		{
			None,
			Joust,
			Sword,
			QueenSword,
			MorningStar,
			Shield,
			KFP3,
			Lance,
            Laser,
			BerryThrow,
			GroundSuck,
			Pound
		}

		public const float InvalidAttackTime = -1f;

        /// <summary>
        /// Enabled attacks. IsAttackEnabled consults only this map, and a type can also be in the
        /// disabled map, since Add does not remove it from there.
        /// </summary>
        public static Dictionary<Type, Attack> availableTypesMap = new Dictionary<Type, Attack>(default(TypeComparer));
        public static Dictionary<Type, Attack> disabledTypesMap = new Dictionary<Type, Attack>(default(TypeComparer));
        public static Type defaultWeapon;

		/// <summary>
		/// Shared instance handed out for Type.None; it is built by the parameterless constructor,
		/// so its vector arrays stay null and its numeric values are zero.
		/// </summary>
		private static Attack none = new Attack();

		public bool pauseOnCooldown;
		public bool breaks;
		public bool breaksOnBerry;
		public bool kills;
		public Type type;
		public string name;
		public bool trigger;
		public float damping;
		public float stiffness;
		public float radius;
		public float endRadius;
		public float diveRadius;
		public Vector2 offset;
		public Vector2 runnerOffset;
		public Vector2 weaponPoint;
		public Vector2 diveOffset;
		public Vector2 diveWeaponPoint;
		public float cooldown;
		public float warmUp;
		public float diveCooldown;
		public float duration; // the duration of the attack animation 
		/// <summary>
		/// Eleven outline points each, filled by CalculateAttackVectors and picked per entity by
		/// Vectors.
		/// </summary>
		public Vector2[] rightFacingAttackVectors;
		public Vector2[] leftFacingAttackVectors;
		public Vector2[] diveAttackVectors;
		public Vector2 attackDim;
		public bool dashAttack;
		public bool canCancel;
		public GameConfigurationSerializer.DashParams dashParams;

		public Vector2 moveSpeedMultiplierH;
		public Vector2 moveSpeedMultiplierV;
		public float moveSpeedMultiplierDuration;
		public bool moveSpeedMultiplierLastsThroughCooldown;
		public bool needsVisibilityTest;
		public bool spins;
		public float spinStartAngle;
		public float spinStartDist;
		public float spinEndDist;
		public float spinStartVel;
		public float spinEndVel;
		public bool bounce;
		public bool preventClipping;
		public float spinAcceleration;
		public float impulseMultipler;

		// we use this for the default and "None" attacks right now
		public Attack()
		{
			// defaults to "none"
			this.type = Type.None;
		}

		/// <summary>
		/// The parameter object is initialised before any value is read from it, and
		/// CalculateAttackVectors runs last because it needs radius and diveRadius already set.
		/// </summary>
		public Attack(Type type, GameConfigurationSerializer.AttackTypeParams parameters)
		{
			parameters.Init();

			this.type = type;

			this.breaks = parameters.breaks;
			this.breaksOnBerry = parameters.breaksOnBerry;
			this.pauseOnCooldown = parameters.pauseOnCooldown;
			this.kills = parameters.kills;
			this.trigger = parameters.trigger;

			this.radius = parameters.radius;
			this.endRadius = parameters.endRadius;

			this.damping = parameters.damping;
			this.stiffness = parameters.stiffness;

			this.diveRadius = parameters.diveRadius;

			this.offset = parameters.offset;
			this.runnerOffset = parameters.runnerOffset;
			this.diveOffset = parameters.diveOffset;

			this.weaponPoint = parameters.weaponPoint;
			this.diveWeaponPoint = parameters.diveWeaponPoint;

			this.cooldown = parameters.cooldown;
			this.warmUp = parameters.warmUp;
			this.diveCooldown = parameters.diveCooldown;

			this.duration = parameters.duration;

			this.attackDim = parameters.attackDim;

			this.dashAttack = parameters.dashAttack;
			this.canCancel = parameters.canCancel;
			this.dashParams = parameters.dashParams;
			this.dashParams.Init();

			this.moveSpeedMultiplierH = parameters.moveSpeedMultiplierH;
			this.moveSpeedMultiplierV = parameters.moveSpeedMultiplierV;
			this.moveSpeedMultiplierDuration = parameters.moveSpeedMultiplierDuration;
			this.moveSpeedMultiplierLastsThroughCooldown = parameters.moveSpeedMultiplierLastsThroughCooldown;

			this.needsVisibilityTest = parameters.needsVisibilityTest;

			this.spins = parameters.spins;
			this.spinStartAngle = parameters.spinStartAngle;
			this.spinStartDist = parameters.spinStartDist;
			this.spinEndDist = parameters.spinEndDist;
			this.spinStartVel = parameters.spinStartVel;
			this.spinEndVel = parameters.spinEndVel;
			this.bounce = parameters.bounce;
			this.preventClipping = parameters.preventClipping;

			this.spinAcceleration = parameters.spinAcceleration;

			impulseMultipler = parameters.impulseMultiplier;

			CalculateAttackVectors();
		}

        /// <summary>
        /// Empties both maps; Add or AddDisabledAttack must follow before GetAttack is used for any
        /// type other than None.
        /// </summary>
        public static void Reset()
        {
            availableTypesMap.Clear();
            disabledTypesMap.Clear();
        }

        public static void Add(Attack attack)
        {
            // A second attack of the same type replaces the first.
            availableTypesMap[attack.type] = attack;
        }

        public static void AddDisabledAttack(Attack attack)
        {
            disabledTypesMap[attack.type] = attack;
        }

        public static Attack GetAttack(Type type)
        {
            if (type == Type.None)
                return none;

            Attack attack;
            // A type found in neither map makes the indexer throw KeyNotFoundException instead of
            // returning null.
            if (!availableTypesMap.TryGetValue(type, out attack))
                attack = disabledTypesMap[type];

            return attack;
        }

        public static bool IsAttackEnabled(Type type)
        {
            return availableTypesMap.ContainsKey(type);
        }

		public static Type GetAttackType(string name)
		{
			// Matching is case-sensitive; any other string, including null, falls through to None.
			switch (name)
			{
				case "sword":
					return Type.Sword;

                case "queenSword":
			        return Type.QueenSword;

				case "morningStar":
					return Type.MorningStar;

				case "shield":
					return Type.Shield;

				case "kfp3":
					return Type.KFP3;

				case "lance":
					return Type.Lance;

                case "laser":
			        return Type.Laser;

                case "berryThrow":
					return Type.BerryThrow;
			}
			return Type.None;
		}

		public void CalculateAttackVectors()
		{
			// Ten segments give eleven points per array, spaced PI/10 apart from angle 0 to PI.
			const int segments = 10;
			this.rightFacingAttackVectors = new Vector2[segments + 1];
			this.leftFacingAttackVectors = new Vector2[segments + 1];
            this.diveAttackVectors = new Vector2[segments + 1];

			double scale = System.Math.PI / segments;
            for (int i = 0; i <= segments; ++i)
			{
				double angle = scale * i;

				// The right-facing arc runs from straight up, through in front, to straight down:
				// with radius 2, i = 0 gives (0, 2), i = 5 gives (2, 0) and i = 10 gives about (0,
				// -2). The left-facing copy mirrors x.
				Vector2 right = new Vector2((float)System.Math.Sin(angle), (float)System.Math.Cos(angle)) * radius;
				this.rightFacingAttackVectors[i] = right;
				this.leftFacingAttackVectors[i] = new Vector2(-right.x, right.y);
			}

            for (int i = 0; i <= segments; ++i)
            {
                double angle = scale * i;

                // The dive arc sweeps the lower half instead: with diveRadius 1, i = 0 gives (1,
                // 0), i = 5 gives (0, -1) and i = 10 gives about (-1, 0). It is not mirrored by
                // facing.
                Vector2 dive = new Vector2((float)System.Math.Cos(angle), -(float)System.Math.Sin(angle)) * diveRadius;
                this.diveAttackVectors[i] = dive;
            }
		}

		public Vector2 Offset(Entity entity)
		{
			Vector2 myOffset;
			// A directional dash points the offset along the jump normal at the configured
			// offset's length, and skips the facing mirror below.
			if (entity.isDashing && dashParams.directional)
			{
				myOffset = entity.jumpNormal * offset.magnitude;
			}
			else
			{
				// Priority is dive, then the runner's shield, then the standard offset; the chosen
				// value is mirrored in x when facing left.
				if (entity.isDiving)
				{
					myOffset = diveOffset;
				}
				else if (entity.isRunner && type == Type.Shield)
				{
					myOffset = runnerOffset;
				}
				else
				{
					myOffset = offset;
				}
				if (!entity.facingRight) myOffset.x = -myOffset.x;
			}

			return myOffset;
		}

		public Vector2 Origin(Entity entity)
		{
			return entity.pos + Offset(entity);
		}

		public float Radius(Game game, Entity entity)
		{
			float radius;
			if (entity.isDiving) radius = diveRadius;
			else
			{
				radius = this.radius;
				// The radius only changes over time during the attack phase and when an end radius
				// is configured; otherwise it stays at the start value.
				if (AttackSystem.InAttackPhase(entity) && endRadius != 0)
				{
					float startRadius = radius;
					float percent = PercentageComplete(game, entity);
					radius = Mathf.Lerp(startRadius, percent, endRadius);
				}
			}

			return radius;
		}
		
		public float SpinDist(Game game, Entity entity)
		{
			float spinDist = spinStartDist;
			if (AttackSystem.InAttackPhase(entity))
			{
				float percent = PercentageComplete(game, entity);
				spinDist = Mathf.Lerp(spinStartDist, percent, spinEndDist);
			}
			
			return spinDist;
		}
		
		public float SpinVel(Game game, Entity entity)
		{
			// Signs follow the facing at attack start, not the current facing, so a spin keeps its
			// direction if the entity turns mid-attack.
			float spinStartVel = entity.attackStartedFacingRight ? this.spinStartVel : -this.spinStartVel;
			float spinEndVel = entity.attackStartedFacingRight ? this.spinEndVel : -this.spinEndVel;
            float spinAcceleration = entity.attackStartedFacingRight ? this.spinAcceleration : -this.spinAcceleration;

			float spinVel = spinStartVel;
			if (AttackSystem.InAttackPhase(entity))
			{
			    // A nonzero acceleration replaces the start-to-end blend: velocity becomes
			    // acceleration times elapsed time, so acceleration 4 after 0.5 seconds gives 2, or
			    // -2 when the attack started facing left.
			    if (spinAcceleration == 0)
			    {
                    float percent = PercentageComplete(game, entity);
                    spinVel = Mathf.Lerp(spinStartVel, percent, spinEndVel);
			    }
                else
			    {
                    float timeInto = TimeIntoAttack(game, entity);
                    spinVel = spinAcceleration * timeInto;
			    }
			}
			
			return spinVel;
		}
		
		public float SpinStartAngle(Entity entity)
		{
			float spinStartangle = spinStartAngle;
			// Reduces to PI minus the angle, mirroring it about the vertical axis: 0.5 radians
			// becomes about 2.64.
			if (!entity.facingRight) spinStartangle = spinStartAngle + (float)System.Math.PI - 2 * spinStartAngle;
			
			return spinStartangle;
		}

		public Vector2 WeaponPointOffset(Entity entity)
		{
			// Diving uses its own point. Either point is mirrored in x when facing left, and
			// WeaponPoint adds the entity position.
			Vector2 _weaponPoint = entity.isDiving ? diveWeaponPoint : weaponPoint;
			if (!entity.facingRight)
			{
				_weaponPoint.x = -_weaponPoint.x;
			}

			return _weaponPoint;
		}

		public Vector2 WeaponPoint(Entity entity)
		{
			return WeaponPointOffset(entity) + entity.pos;
		}

		public Vector2[] Vectors(Entity entity)
		{
			Vector2[] attackVectors;
			// The shared None attack returns null here, since its arrays are never built.
			if (entity.isDiving) attackVectors = diveAttackVectors;
			else
			{
				attackVectors = entity.facingRight ? rightFacingAttackVectors : leftFacingAttackVectors;
			}

			return attackVectors;
		}

		public Vector2 DashVector(Entity entity)
		{
			Vector2 dashVector = dashParams.vector;
			// Mirrors only x for facing, then normalises so the result is a direction.
			dashVector.x = entity.facingRight ? dashVector.x : -dashVector.x;
			dashVector.Normalize();

			return dashVector;
		}

		public float TimeIntoAttack(Game game, Entity entity)
		{
			// Elapsed time comes only from the entity's two attack clock fields.
			return entity.attackTime - entity.timeOfAttackStart;
		}

		public float SpeedMultiplierPercentage(Game game, Entity entity)
		{
			float percentage;
			// With a duration of 0.4 and 0.2 seconds elapsed this gives 0.5; a zero duration means
			// the multiplier applies in full at once, giving 1.
			if (moveSpeedMultiplierDuration != 0) percentage = TimeIntoAttack(game, entity) / moveSpeedMultiplierDuration;
			else percentage = 1;

			percentage = Mathf.Clamp01(percentage);
			return percentage;
		}

		public float PercentageComplete(Game game, Entity entity)
		{
			// Fraction of the attack animation elapsed, passed through Clamp01. For example, 0.3
			// seconds into a 0.6 second duration gives 0.5.
			return Mathf.Clamp01(TimeIntoAttack(game, entity) / duration);
		}

		public static Type AttackTypeForUpgrade(Upgrade.Type upgradeType)
		{
			Type attackType = Type.None;
			// Six upgrade types map to attacks and every other upgrade yields None, so QueenSword
			// and BerryThrow are never produced here.
			switch (upgradeType)
			{
				case Upgrade.Type.Sword:
					attackType = Type.Sword;
					break;

				case Upgrade.Type.Lance:
					attackType = Type.Lance;
					break;
					
				case Upgrade.Type.MorningStar:
					attackType = Type.MorningStar;
					break;

                case Upgrade.Type.Shield:
                    attackType = Type.Shield;
                    break;

				case Upgrade.Type.KFP3:
					attackType = Type.KFP3;
					break;

				case Upgrade.Type.Laser:
					attackType = Type.Laser;
					break;
			}

			return attackType;
		}

        /// <summary>
        /// Compares enum keys by value and hashes their integer value; both registry maps are built
        /// with it.
        /// </summary>
        public struct TypeComparer : IEqualityComparer<Type>
        {
            public bool Equals(Type x, Type y)
            {
                return x == y;
            }

            public int GetHashCode(Type obj)
            {
                return ((int) obj).GetHashCode();
            }
        }
	}
}

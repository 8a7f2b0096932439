/*
 * Runs each entity's attack from input to collision. UpdateAttackTrigger turns a recent
 * primary-action press into a pending attack. Update then runs UpdateAttackVolumeState, which may
 * call UpdateAttack, and after that UpdateHitBoxes. UpdateAttack advances a timeline through
 * warm-up, attacking and cooldown and calls AttackEnteredState on each phase change. The hurt-box
 * and hit-box updates place child volumes from per-frame geometry, or from fixed fallbacks when no
 * frame matches. Timing lives in Entity fields, with -1 meaning no attack. Initialize must run
 * first, since the geometry lookup is a static field read on every update. Occlusion checks, laser
 * attacks and attacker/target eligibility tests complete the set.
 */
using System;
using System.Collections.Generic;
using GameLogic.Animation;
using GameLogic.Math;
using GameLogic.Utility;
using GameLogic.ServerCommands;
using Newtonsoft.Json;
using GameLogic.Interfaces;

namespace GameLogic
{
    /// <summary>
    /// Static, so all entities and games in the process share the geometry lookup, and every method
    /// takes the Game and Entity it acts on.
    /// </summary>
    public static class AttackSystem
    {
        /// <summary>
        /// Outer key is the player animator type and inner key is the animation state number. Each
        /// list holds per-frame geometry, and the frame search expects it in ascending time order.
        /// Initialize fills it, and GetAttackGeometryForAnimationData adds empty entries for keys
        /// it has not seen.
        /// </summary>
        private static Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>> attackGeometryLookup;

        /// <summary>
        /// Replaces any earlier lookup with a fresh load from the platform resource, so it must run
        /// before the first Update. Before that the field is null and the geometry search throws a
        /// NullReferenceException.
        /// </summary>
        public static void Initialize(Game game)
        {
            attackGeometryLookup = AttackSystemGeometryData.LoadAttackGeometryLookup(game.platform);
        }

        /// <summary>
        /// Only marks the attack as pending through triggeredNewAttack and attackSimTick. The
        /// timeline itself is set up later by UpdateAttack. Returns true only when a new attack was
        /// marked this call.
        /// </summary>
        internal static bool UpdateAttackTrigger(Game game, Entity entity)
        {
            bool performedDown = false;

            Player player = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            bool canAutoAttack = false;
            // Looks for a PrimaryAction press within the configured attack window, so a press
            // slightly before the entity becomes able to attack can still count.
            InputCommand? downCommand = player.GetInputDown(game, InputCommand.Action.PrimaryAction, Game.gameConfiguration.gameParams.attackWindowInSeconds);

            if(downCommand != null)
            {
                InputCommand ic = downCommand.Value;
                // A press must be newer than the last one that started an attack, and must come
                // after the entity spawned. If attackSimTick is 100, a press at client tick 100 is
                // ignored, while tick 101 is accepted and becomes the new attackSimTick.
                canAutoAttack = ic.clientSimTick > entity.attackSimTick && ic.serverSimTick > entity.simTickSpawned;

                // Alert or emote presses never start an attack, even when they arrive on the
                // primary action.
                if(!ic.alertOrEmote && canAutoAttack && CanInitiateAttack(entity))
                {
                    entity.attackSimTick = ic.clientSimTick;
                    entity.triggeredNewAttack = true;
                    performedDown = true;
                }
            }

            return performedDown;
        }

        /// <summary>
        /// Decides whether a new attack may begin. Only runner, warrior, queen and laser-shot
        /// entities qualify. The entity must not be dead, being eaten or blocked by invincibility.
        /// No attack may be in progress unless the entity is diving with dive dash allowed. The
        /// glance type must be None or Bump.
        /// </summary>
        public static bool CanInitiateAttack(Entity entity)
        {
            bool canIntiate = false;
            bool careerCanAttack = entity.isRunner || entity.isWarrior || entity.isQueen || entity.isLaserShot;
            bool attackInProgress = IsAttackInProgress(entity);

            bool diving = entity.isDiving;
            bool diveDashAllowed = entity.attack.dashParams.allowDiveDash;

            // Queens and sword users are never blocked here. Any other entity is blocked only
            // while invincible.
            bool blockAttackFrame = false;
            if(entity.isQueen)
            {
                blockAttackFrame = false;
            }
            else if (entity.mainAttackType == Attack.Type.Sword)
            {
                blockAttackFrame = false;
            }
            else if(entity.isInvincible)
            {
                blockAttackFrame = true;
            }

            if (careerCanAttack)
            {
                if(!entity.died && !entity.isBeingEatenBySnail && !blockAttackFrame)
                {
                    // While diving, InAttackPhase reports true, so the dive-dash exception is the
                    // only way a diving entity passes this test.
                    if(!attackInProgress || (diving && diveDashAllowed))
                    {
                        Entity.GlanceType entityGlanceType = entity.glanceType;

                        if(entityGlanceType == Entity.GlanceType.None || entityGlanceType == Entity.GlanceType.Bump)
                        {
                            canIntiate = true;
                        }
                    }
                }
            }

            return canIntiate;
        }

        /// <summary>
        /// Checks eligibility alone. Unlike CanInitiateAttack, invincibility blocks every entity
        /// type, and attack progress and glance state are ignored.
        /// </summary>
        public static bool CanAttack(Entity entity)
        {
            bool careerCanAttack = entity.isRunner || entity.isWarrior || entity.isQueen || entity.isLaserShot;
            if(!careerCanAttack || entity.died || entity.isBeingEatenBySnail || entity.isInvincible)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A target is immune when it cannot die, is invincible, is dead, is being eaten, or is in
        /// any berry deposit interaction.
        /// </summary>
        public static bool CanBeAttacked(Entity entity)
        {
            if (!entity.canDie || entity.isInvincible || entity.died || entity.isBeingEatenBySnail || 
                entity.berryDepositInteractionType != Entity.BerryDepositInteractionType.None)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Volume state runs first because it can advance the attack timeline. Both steps then read
        /// geometry from the same animation frame. Passing false for checkForAttackTrigger places
        /// the volumes without moving the timeline.
        /// </summary>
        public static void Update(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, bool checkForAttackTrigger = true)
        {
            UpdateAttackVolumeState(game, entity, currentInputCommand, lastInputCommand, checkForAttackTrigger);
            UpdateHitBoxes(game, entity);
        }

        /// <summary>
        /// Either shows the shield, or drives the main attack's volumes, or fires a laser. If none
        /// of these enables the first attack volume, its collision is switched off at the end.
        /// </summary>
        public static void UpdateAttackVolumeState(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand, bool checkForAttackTrigger)
        {
            // Resets to the main attack type each call, so the Shield type set below lasts only
            // for this tick.
            entity.attackType = entity.mainAttackType;

            bool attackTriggered = false;
            // The timeline advances only for attacks whose trigger flag is set and when the caller
            // asks for it. Otherwise attackTriggered stays false.
            if(checkForAttackTrigger && entity.attack.trigger)
            {
                attackTriggered = UpdateAttack(game, entity, currentInputCommand, lastInputCommand);
            }

            bool attackVolumeEnabled = false;
            Attack attack = entity.attack;
            // The shield is used only when the entity has one, is not transforming, is not being
            // eaten, and is neither in its attack phase nor just triggered. Otherwise the else
            // branch runs, including for entities without a shield.
            if(entity.hasShield && !entity.IsTransforming() && !entity.isBeingEatenBySnail && (!InAttackPhase(entity) && !attackTriggered))
            {
                Entity attackVolume = game.GetAttackVolume(entity, 0);
                // The volume's own cooldown finish time, written by DisableShield, keeps the
                // shield off until server time passes it.
                if(attackVolume != null && game.gameState.serverTime > attackVolume.timeOfAttackCooldownFinish)
                {
                    Attack attackShield = Attack.GetAttack(Attack.Type.Shield);

                    entity.attackType = Attack.Type.Shield;
                    attackVolume.noSerialize = false;

                    // During a berry deposit interaction the hurt boxes are still placed, but the
                    // first volume is switched off afterwards.
                    attackVolumeEnabled = entity.berryDepositInteractionType == Entity.BerryDepositInteractionType.None;
                    // Passes true for the phase flag, so the shield volumes collide whenever the
                    // shield is shown.
                    UpdateHurtBoxes(game, entity, attackShield, true, currentInputCommand.deltaTime);
                }
            }
            else
            {
                // The phase is read after UpdateAttack may have moved the timeline, so it reflects
                // this tick's time.
                bool inAttackPhase = InAttackPhase(entity);
                switch (attack.type)
                {
                    // For these melee-style types the volume stays enabled, and UpdateHurtBoxes
                    // sets collision from the phase. Outside the attack phase the volumes are
                    // placed but do not collide.
                    case Attack.Type.Sword:
                    case Attack.Type.MorningStar:
                    case Attack.Type.GroundSuck:
                    case Attack.Type.BerryThrow:
                    case Attack.Type.Pound:
                    case Attack.Type.KFP3:
                    {
                        attackVolumeEnabled = true;
                        UpdateHurtBoxes(game, entity, attack, inAttackPhase, currentInputCommand.deltaTime);
                        break;
                    }
                    // A laser creates its projectile only on the server and only on a tick that
                    // counted as triggered. attackVolumeEnabled stays false here, so the first
                    // volume is disabled, as it is for any type not listed.
                    case Attack.Type.Laser:
                    {
                        if (attackTriggered && !game.isClient)
                        {
                            LaserAttackProjectile(game, entity);
                        }
                        break;
                    }
                }
            }

            if(!attackVolumeEnabled)
            {
                DisableAttackVolume(game, entity);
            }
        }

        /// <summary>
        /// Checks the half-open span from start to end. With warmUp 0.1 and duration 0.2, start is
        /// 0.1 and end is 0.3, so an attackTime of 0.3 is already cooldown. Diving forces true
        /// whatever the times are, even with no timeline.
        /// </summary>
        public static bool InAttackPhase(Entity entity)
        {
            bool result = entity.attackTime != -1.0f && (entity.attackTime >= entity.timeOfAttackStart && entity.attackTime < entity.timeOfAttackEnd);

            if (entity.isDiving) { result = true; }

            return result;
        }

        /// <summary>
        /// Checks the half-open span from attack end to cooldown finish. The -1 sentinel guard
        /// keeps an idle entity from matching.
        /// </summary>
        public static bool InCoolDownPhase(Entity entity)
        {
            return entity.attackTime != -1.0f && (entity.attackTime >= entity.timeOfAttackEnd && entity.attackTime < entity.timeOfAttackCooldownFinish);
        }

        /// <summary>
        /// Gives the fraction of cooldown elapsed. With a cooldown of 1.0, a finish time of 1.3 and
        /// attackTime 0.8, there is 0.5 left, so the result is 0.5.
        /// </summary>
        public static float PercentCooldownComplete(Entity entity)
        {
            float timeToFinish = entity.timeOfAttackCooldownFinish - entity.attackTime;

            return 1.0f - timeToFinish / entity.attack.cooldown;
        }

        /// <summary>
        /// Any time before the attack start counts as warm-up, including the 0.0 that UpdateAttack
        /// sets when a new attack begins.
        /// </summary>
        public static bool InWarmUpPhase(Entity entity)
        {
            return entity.attackTime != -1.0f && entity.attackTime < entity.timeOfAttackStart;
        }

        /// <summary>
        /// True in any of the three timed phases. It is also true while diving, through
        /// InAttackPhase.
        /// </summary>
        public static bool IsAttackInProgress(Entity entity)
        {
            bool inAttackPhase = InAttackPhase(entity);
            bool inCoolDown = InCoolDownPhase(entity);
            bool inWarmup = InWarmUpPhase(entity);

            return inAttackPhase || inCoolDown || inWarmup;
        }

        /// <summary>
        /// Checks warm-up first. A diving entity with no timeline therefore reports Attacking,
        /// while one diving during warm-up reports Warmup.
        /// </summary>
        public static AttackState GetAttackState(Entity entity)
        {
            if (InWarmUpPhase(entity))
            {
                return AttackState.Warmup;
            }

            if (InAttackPhase(entity))
            {
                return AttackState.Attacking;
            }

            if (InCoolDownPhase(entity))
            {
                return AttackState.Cooldown;
            }

            return AttackState.Idle;
        }

        /// <summary>
        /// Cuts the attack short by jumping attackTime to the attack end, which starts cooldown on
        /// the next phase check. Does nothing when the entity is idle or already in cooldown.
        /// </summary>
        public static void EndAttack(Game game, Entity entity)
        {
            if(IsAttackInProgress(entity) && !InCoolDownPhase(entity))
            {
                entity.attackTime = entity.timeOfAttackEnd;
                entity.isDiving = false;
            }
        }

        /// <summary>
        /// Sets every timing field back to the -1 sentinel, so all phase tests become false. Only
        /// volume 0 has its collision turned off here. Any other volumes are handled by
        /// UpdateHurtBoxes.
        /// </summary>
        public static void FinishAttack(Game game, Entity entity)
        {
            entity.attackTime = -1.0f;
            entity.timeOfAttackStart = -1.0f;
            entity.timeOfAttackEnd = -1.0f;
            entity.timeOfAttackCooldownFinish = -1.0f;
            entity.triggeredNewAttack = false;
            entity.isDiving = false;

            Entity attackVolume = game.GetAttackVolume(entity, 0);
            if(attackVolume != null)
            {
                attackVolume.collides = false;
            }
        }

        /// <summary>
        /// Called by UpdateAttack whenever the phase changes, to set up the first attack volume for
        /// its new phase. It always clears the volume's animator first.
        /// </summary>
        private static void AttackEnteredState(Game game, Entity entity, Entity attackVolume, AttackState state)
        {
            Attack attack = entity.attack;
            Vector2 localPos = entity.attack.Offset(entity);

            attackVolume.animationData[0].animatorType = AnimatorType.None;

            switch (attack.type)
            {
                // On entering the attack phase, places the ball on a circle of the spin distance
                // at the start angle. CalculateMorningStarPosition then refits it with T and dT of
                // zero, so the rotation is not advanced.
                case Attack.Type.MorningStar:
                {
                    if(state == AttackState.Attacking)
                    {
                        float startAngle = attack.SpinStartAngle(entity);
                        float dist = attack.SpinDist(game, entity);

                        attackVolume.rotationInRadians = startAngle;
                        Vector2 chainOffset = Vector2.zero;
                        chainOffset.x = (float)System.Math.Cos(attackVolume.rotationInRadians);
                        chainOffset.y = (float)System.Math.Sin(attackVolume.rotationInRadians);
                        chainOffset = chainOffset.normalized * dist;

                        Simulation.ChangeLocalPosition(game, entity, attackVolume, chainOffset);

                        // The computed localPos from the start of this method is overwritten by
                        // this out parameter before it is used.
                        CalculateMorningStarPosition(game, entity, attackVolume, entity.pos, 0.0f, 0.0f, game.simulationMemory, out localPos);
                        Simulation.ChangeLocalPosition(game, entity, attackVolume, localPos);
                    }

                    break;
                }
                // Launches the volume along its current rotation at the configured shot speed,
                // plus the owner's velocity. For example, rotation 0, speed 10 and owner dP (2, 1)
                // give dP (12, 1).
                case Attack.Type.KFP3:
                {
                    if(state == AttackState.Attacking)
                    {
                        attackVolume.dP.x = (float)System.Math.Cos(attackVolume.rotationInRadians) * Game.gameConfiguration.kfp3Shot.speed;
                        attackVolume.dP.y = (float)System.Math.Sin(attackVolume.rotationInRadians) * Game.gameConfiguration.kfp3Shot.speed;

                        attackVolume.dP += entity.dP;
                    }
                    break;
                }
                // Other types simply snap the volume to the attack's offset from the owner.
                default:
                {
                    Simulation.ChangeLocalPosition(game, entity, attackVolume, localPos, true);
                    break;
                }
            }
        }

        /// <summary>
        /// Works out where a spinning morning star should sit relative to its owner. It traces from
        /// the owner along attackOffset to find the pivot, taking warps into account.
        /// FitMorningStar then adjusts pivot and reach to the space available. Finally the child's
        /// stored rotation is advanced and the ball is put on the fitted circle.
        /// </summary>
        public static void CalculateMorningStarPosition(Game game, Entity entity, Entity childEntity, Vector2 newEntityPos, float T, float dT, Simulation.Memory memory, out Vector2 localPos)
        {
            Attack attack = entity.attack;
            Simulation.WarpTraversal warpTraversal;
            Vector2 centerPos = Simulation.TraceRay(game, newEntityPos, entity.attackOffset, out warpTraversal);
            float attackDist = attack.SpinDist(game, entity);
            // The reach to fit includes the ball's radius. With a spin distance of 2 and a radius
            // of 0.5, the fit is asked for 2.5.
            float mstarDist = attackDist + childEntity.radius;

            Vector2 closestMStarPoint;
            float mstarLength;
            Simulation.FitMorningStar(game, centerPos, mstarDist, out closestMStarPoint, out mstarLength, memory);

            // Converts the fitted pivot back into owner-local space by adding its shift from the
            // traced pivot to attackOffset.
            Vector2 newChainCenter = entity.attackOffset + (closestMStarPoint - centerPos);

            // Takes the radius back off the fitted length. If the fit returns 2.0 with radius 0.5,
            // the chain reaches 1.5.
            attackDist = mstarLength - childEntity.radius;

            // Rotation builds up on the child entity, so it carries over between calls. For
            // example, spin velocity 6, dT 0.016 and T 1 add 0.096 radians.
            float dAngle = (attack.SpinVel(game, entity) * dT) * T;
            childEntity.rotationInRadians += dAngle;

            Vector2 chainOffset = Vector2.zero;
            chainOffset.x = (float)System.Math.Cos(childEntity.rotationInRadians);
            chainOffset.y = (float)System.Math.Sin(childEntity.rotationInRadians);
            chainOffset = chainOffset.normalized * attackDist;

            localPos = chainOffset + newChainCenter;
        }

        /// <summary>
        /// Advances one entity's attack timeline by the input command's delta time. It reports
        /// whether this step counts as the moment the attack fires, and calls AttackEnteredState on
        /// each phase change. Animation is refreshed at the end, except while diving.
        /// </summary>
        public static bool UpdateAttack(Game game, Entity entity, InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            bool attackTriggered = false;

            Attack attack = entity.attack;
            Entity attackVolume = game.GetAttackVolume(entity, 0);
            // The phase before any new attack or time step, used below to detect transitions.
            AttackState initialAttackState = GetAttackState(entity);

            // A queen that is not dashing drops any pending attack, so queens only start attacks
            // from UpdateAttack while dashing.
            if(entity.isQueen && !entity.isDashing)
            {
                entity.triggeredNewAttack = false;
            }

            // Diving counts as triggered on every call, and the timeline, phase callbacks and
            // animation update are all skipped.
            if(entity.isDiving)
            {
                return true;
            }

            if(entity.triggeredNewAttack)
            {
                // Lays out the new timeline from zero. With warmUp 0.1, duration 0.2 and an entity
                // attackCooldown of 0.5, the attack runs from 0.1 to 0.3 and cooldown ends at 0.8.
                // The facing at the start is recorded, and the first volume's velocity and
                // acceleration are cleared.
                entity.attackTime = 0.0f;
                entity.timeOfAttackStart = attack.warmUp;
                entity.timeOfAttackEnd = entity.timeOfAttackStart + attack.duration;
                entity.timeOfAttackCooldownFinish = entity.timeOfAttackEnd + entity.attackCooldown;
                entity.attackStartedFacingRight = entity.facingRight;
                entity.triggeredNewAttack = false;

                if(attackVolume != null)
                {
                    attackVolume.dP = Vector2.zero;
                    attackVolume.ddP = Vector2.zero;
                }
            }
            
            // Only a live timeline advances. The -1 sentinel means there is no attack.
            if (entity.attackTime != -1f)
            {
                entity.attackTime += currentInputCommand.deltaTime;

                AttackState nextAttackState = GetAttackState(entity);

                // Sets the triggered flag on some transitions. From Idle, reaching Attacking,
                // Cooldown or even Idle again sets it. With zero warm-up and a step of 0.016, time
                // 0.016 is already Attacking. Idle to Idle happens when the whole timeline passes
                // within one step. Warmup to Cooldown also sets it, but Warmup to Attacking does
                // not.
                switch (initialAttackState)
                {
                    case AttackState.Idle:
                    {
                        switch (nextAttackState)
                        {
                            case AttackState.Warmup:
                            {
                                break;
                            }
                            case AttackState.Attacking:
                            {
                                attackTriggered = true;
                                break;
                            }
                            case AttackState.Cooldown:
                            {
                                attackTriggered = true;
                                break;
                            }
                            case AttackState.Idle:
                            {
                                attackTriggered = true;
                                break;
                            }
                        }
                        break;
                    }
                    
                    case AttackState.Warmup:
                    {
                        switch (nextAttackState)
                        {
                            case AttackState.Attacking:
                            {
                                break;
                            }
                            case AttackState.Cooldown:
                            {
                                attackTriggered = true;
                                break;
                            }
                        }
                        break;
                    }
                }

                // The first volume is set up only on ticks where the phase actually changes.
                if(attackVolume != null && nextAttackState != initialAttackState)
                {
                    AttackEnteredState(game, entity, attackVolume, nextAttackState);
                }

                switch (nextAttackState)
                {
                    case AttackState.Idle:
                    case AttackState.Warmup:
                    {
                        break;
                    }
                    case AttackState.Attacking:
                    {
                        bool cancelAttack = false;

                        // Cancellable attacks end early during the attack phase. A queen under the
                        // dash-forward-down-dive scheme cancels when neither down nor secondary
                        // action is held. Every other entity cancels as soon as secondary action
                        // is released.
                        if(attack.canCancel)
                        {
                            if(Game.gameConfiguration.dashControls == GameConfigurationSerializer.DashControlDashForwardDownDive && entity.isQueen)
                            {
                                cancelAttack = !currentInputCommand.down && !currentInputCommand.secondaryAction;
                            }
                            else
                            {
                                //Cancel on key up
                                if(!currentInputCommand.secondaryAction)
                                {
                                    cancelAttack = true;
                                }
                            }
                        }

                        if (cancelAttack)
                        {
                            // EndAttack moves time to the attack end, so the next step reports
                            // Cooldown.
                            EndAttack(game, entity);
                        }
                        break;
                    }

                    case AttackState.Cooldown:
                    {
                        break;
                    }
                }

                //Check cooldown
                if (nextAttackState == AttackState.Idle)
                {
                    // Reaching Idle after the step means cooldown has run out. All timing is reset
                    // so a new attack can start.
                    FinishAttack(game, entity);
                }
            }

            // Always refreshes animation slot 0. The per-frame geometry lookups read this slot's
            // animator type, state and time.
            game.UpdatePlayerAnimation(entity, 0);
            return attackTriggered;
        }

        /// <summary>
        /// One authored hurt box. Offsets assume the owner faces right and are mirrored in x when
        /// it faces left. A non-zero dim makes a box, otherwise radius makes a circle. glanceOnly
        /// is copied onto the child volume.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class HurtBoxEntry
        {
            [JsonProperty]
            public bool glanceOnly;
            [JsonProperty]
            public Vector2 offset;
            [JsonProperty]
            public Vector2 dim;
            [JsonProperty]
            public float radius;
        }

        /// <summary>
        /// One authored hit box, always applied as a box, mirrored like hurt boxes, and tagged with
        /// a HitBoxType.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class HitBoxEntry
        {
            [JsonProperty]
            public Vector2 offset;
            [JsonProperty]
            public Vector2 dim;
            [JsonProperty]
            public float radius;
            [JsonProperty]
            public HitBoxType type;
        }

        /// <summary>
        /// The full set of hurt boxes for one frame. Entry i drives attack volume i.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class HurtBoxState
        {
            [JsonProperty]
            public List<HurtBoxEntry> hurtBoxes = new List<HurtBoxEntry>();
        }

        /// <summary>
        /// The full set of hit boxes for one frame. Entry i drives hit box child i.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class HitBoxState
        {
            [JsonProperty]
            public List<HitBoxEntry> hitBoxes = new List<HitBoxEntry>();
        }

        /// <summary>
        /// Geometry that applies from animation time `time` until the next entry's time in the same
        /// state list.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class AttackGeometry
        {
            [JsonProperty]
            public float time;
            [JsonProperty]
            public HitBoxState hitBoxState = new HitBoxState();
            [JsonProperty]
            public HurtBoxState hurtBoxState = new HurtBoxState();
        }

        /// <summary>
        /// The JSON form of the geometry lookup, with the nested dictionaries stored as lists of
        /// animator entries and state entries.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        public class AttackSystemGeometryData
        {
            [JsonObject(MemberSerialization.OptIn)]
            public class States
            {
                [JsonProperty]
                public int state;
                [JsonProperty]
                public List<AttackGeometry> attackGeometries;
            }

            [JsonObject(MemberSerialization.OptIn)]
            public class Entry
            {
                [JsonProperty]
                public PlayerAnimatorType playerAnimatorType;
                [JsonProperty]
                public List<States> states;
            }

            [JsonProperty]
            public List<Entry> entries;

            public static void Serialize(AttackSystemGeometryData data, string filePath)
            {
                GameLogic.Utility.JsonSerializer.Serialize(data, filePath);
            }

            public static AttackSystemGeometryData DeserializeFromResource(IPlatform platform, string filePath)
            {
                return GameLogic.Utility.JsonSerializer.DeserializeFromResource<AttackSystemGeometryData>(platform, filePath);
            }

            /// <summary>
            /// Builds the nested lookup from the resource file. If an animator type or state
            /// appears more than once, the later entry replaces the earlier one. The geometry lists
            /// are kept as deserialized, so their order must already be ascending by time.
            /// </summary>
            public static Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>> LoadAttackGeometryLookup(IPlatform platform)
            {
                AttackSystemGeometryData data = DeserializeFromResource(platform, "AttackSystemGeometry.json");

                Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>> lookup = new Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>>();

                foreach(Entry entry in data.entries)
                {
                    Dictionary<int, List<AttackGeometry>> dict = new Dictionary<int, List<AttackGeometry>>();
                    foreach(States state in entry.states)
                    {
                        dict[state.state] = state.attackGeometries;
                    }

                    lookup[entry.playerAnimatorType] = dict;
                }

                return lookup;
            }

            /// <summary>
            /// The reverse of LoadAttackGeometryLookup. The state lists are placed into the data by
            /// reference, not copied, and then written to filePath.
            /// </summary>
            public static void SaveAttackGeometryLookup(Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>> lookup, string filePath)
            {
                AttackSystemGeometryData data = new AttackSystemGeometryData();

                data.entries = new List<Entry>(lookup.Keys.Count);

                //Lookup entries
                foreach(var animatorEntry in lookup)
                {
                    Entry entry = new Entry();
                    data.entries.Add(entry);

                    entry.playerAnimatorType = animatorEntry.Key;
                    entry.states = new List<States>(lookup[animatorEntry.Key].Keys.Count);

                    foreach(var stateEntry in animatorEntry.Value)
                    {
                        States stateData = new States();
                        entry.states.Add(stateData);

                        stateData.state = stateEntry.Key;
                        stateData.attackGeometries = stateEntry.Value;
                    }
                }

                Serialize(data, filePath);
            }

            /// <summary>
            /// The result of a frame search. When no frame has started yet, attackGeometry stays
            /// null, and that null is what the update methods test.
            /// </summary>
            public struct GeometryFrameSearchResult
            {
                public static GeometryFrameSearchResult empty { get { return new GeometryFrameSearchResult { entryIndex = -1 }; } }
                
                public AttackGeometry attackGeometry;
                public List<AttackGeometry> geometryForState;
                public int entryIndex;
            }

            /// <summary>
            /// Finds the geometry in force for an animation's current frame. It maps the animator
            /// to its player animator type, takes the list for the animation state, and returns the
            /// last entry whose time is at or before the current time. With times 0, 0.1 and 0.25
            /// and a current time of 0.18, it returns index 1. Before the first time, nothing
            /// matches.
            /// </summary>
            public static GeometryFrameSearchResult GetAttackGeometryForAnimationData(Dictionary<PlayerAnimatorType, Dictionary<int, List<AttackGeometry>>> attackGeometryLookup, Data animationData)
            {
                GeometryFrameSearchResult result = new GeometryFrameSearchResult();
        
                //Get the animator type
                PlayerAnimatorType playerAnimType = GameLogic.Animation.AnimatorHelper.PlayerAnimatorTypeFromAnimatorType(animationData.animatorType);

                //Query the state
                int state = animationData.animationState;

                Dictionary<int, List<AttackGeometry>> geometryForAnim;
                // Unknown animator types and states get empty containers added to the shared
                // lookup, so a miss changes the static data and later searches find an empty list.
                if(!attackGeometryLookup.TryGetValue(playerAnimType, out geometryForAnim))
                {
                    geometryForAnim = new Dictionary<int, List<AttackGeometry>>();
                    attackGeometryLookup[playerAnimType] = geometryForAnim;
                }

                List<AttackGeometry> geometryForState;
                if(!geometryForAnim.TryGetValue(state, out geometryForState))
                {
                    geometryForState = new List<AttackGeometry>();
                    geometryForAnim[state] = geometryForState;
                }

                result.geometryForState = geometryForState;

                //Search for the matching frame
                for(int i = 0; i < geometryForState.Count; i++)
                {
                    AttackGeometry geom = geometryForState[i];

                    // Stops at the first frame that starts later, which relies on the list being
                    // sorted by ascending time.
                    if(!(geom.time <= animationData.animationCurrentTime))
                    {
                        break;
                    }

                    result.attackGeometry = geom;

                    result.entryIndex = i;
                }

                return result;
            }
        }

        /// <summary>
        /// Fallback hurt box: one entry built from the attack's offset, size and radius. The pooled
        /// state is cleared first because it may still hold entries from an earlier use.
        /// </summary>
        public static HurtBoxState GetAttackVolumeStateForEntity(Game game, Entity entity, Attack attack)
        {
            HurtBoxState ret = game.simulationMemory.hurtBoxStatePool.New();
            ret.hurtBoxes.Clear();
            HurtBoxEntry entry = game.simulationMemory.hurtBoxEntryPool.New();
            entry.offset = attack.Offset(entity);
            entry.dim = attack.attackDim;
            entry.radius = attack.Radius(game, entity);
            ret.hurtBoxes.Add(entry);
            return ret;
        }

        /// <summary>
        /// Uses only animation slot 0. It returns null when the animator or state has no authored
        /// frame for the current time.
        /// </summary>
        public static AttackGeometry GetPerFrameAttackGeometry(Game game, Entity entity)
        {
            Data entityAnimData = entity.animationData[0];
            AttackSystemGeometryData.GeometryFrameSearchResult searchResult = AttackSystemGeometryData.GetAttackGeometryForAnimationData(attackGeometryLookup, entityAnimData);

            return searchResult.attackGeometry;
        }

        /// <summary>
        /// Fallback hit boxes by entity type. Runners and warriors get their fixed box. Queens get
        /// a horizontal box while dashing and their normal box otherwise. Any other type gets an
        /// empty set, so all its hit box children are disabled.
        /// </summary>
        public static HitBoxState GetHitBoxStateForEntity(Game game, Entity entity)
        {
            HitBoxState ret = game.simulationMemory.hitBoxStatePool.New();
            ret.hitBoxes.Clear();

            switch(entity.entityType)
            {
                case Entity.EntityType.Runner:
                {
                    HitBoxEntry entry = game.simulationMemory.hitBoxEntryPool.New();
                    entry.dim = RunnerBrain.hitBoxDim;
                    entry.offset = RunnerBrain.hitBoxColliderOffset;
                    ret.hitBoxes.Add(entry);
                    break;
                }
                case Entity.EntityType.Warrior:
                {
                    HitBoxEntry entry = game.simulationMemory.hitBoxEntryPool.New();
                    entry.dim = WarriorBrain.hitBoxDim;
                    entry.offset = WarriorBrain.hitBoxColliderOffset;
                    ret.hitBoxes.Add(entry);
                    break;
                }
                case Entity.EntityType.Queen:
                {
                    HitBoxEntry entry = game.simulationMemory.hitBoxEntryPool.New();

                    if (entity.isDashing)
                    {
                        Vector2 dim = QueenBrain.horizontalHitBoxDim;
                        Vector2 offset = QueenBrain.horizontalHitBoxColliderOffset;
                        entry.dim = dim;
                        entry.offset = offset;
                    }
                    else
                    {
                        entry.dim = QueenBrain.hitBoxDim;
                        entry.offset = QueenBrain.hitBoxColliderOffset;
                    }
                    ret.hitBoxes.Add(entry);
                    break;
                }
            }

            return ret;
        }

        /// <summary>
        /// Sizes, enables and places the child attack volumes from the authored frame. The fallback
        /// single box is used when there is no frame, the frame has no hurt boxes, or the attack is
        /// a shield. Volumes beyond the set are then switched off.
        /// </summary>
        public static void UpdateHurtBoxes(Game game, Entity entity, Attack attack, bool inAttackPhase, float dT)
        {
            AttackGeometry geometry = GetPerFrameAttackGeometry(game, entity);

            HurtBoxState set;
            bool flippedEntity = false;
            if(geometry == null || attack.type == Attack.Type.Shield || geometry.hurtBoxState.hurtBoxes.Count == 0)
            {
                set = GetAttackVolumeStateForEntity(game, entity, attack);
            }
            else
            {
                set = geometry.hurtBoxState;

                // Mirroring applies only to authored offsets, not to the fallback offset from
                // attack.Offset.
                if(!entity.facingRight)
                {
                    flippedEntity = true;
                }
            }

            int numHurtBoxesEnabled = set.hurtBoxes.Count;
            for(int i = 0; i < numHurtBoxesEnabled; i++)
            {
                HurtBoxEntry hurtBoxEntry = set.hurtBoxes[i];
                // Entry i drives attack volume i. An entry with no matching volume is skipped.
                Entity childEntity = game.GetAttackVolume(entity, i);

                if(childEntity != null)
                {
                    Vector2 offset = hurtBoxEntry.offset;

                    if(flippedEntity)
                    {
                        offset.x = -offset.x;
                    }

                    Vector2 dim = hurtBoxEntry.dim;
                    float radius = hurtBoxEntry.radius;

                    // Collision and tracing follow the attack phase, so volumes placed outside it
                    // do not hit anything.
                    childEntity.collides = inAttackPhase;
                    childEntity.isTraceableChild = inAttackPhase;
                    childEntity.preventClipping = attack.preventClipping;
                    childEntity.glanceOnly = hurtBoxEntry.glanceOnly;

                    // A zero dim marks a circle entry, so a box entry needs a non-zero dim.
                    if (dim != Vector2.zero)
                    {
                        childEntity.colliderVolume.type = Entity.ColliderVolumeType.Box;
                        Simulation.SetEntityDim(game, childEntity, dim);
                    }
                    else
                    {
                        childEntity.colliderVolume.type = Entity.ColliderVolumeType.Circle;
                        Simulation.SetEntityRadius(game, childEntity, radius);
                    }

                    if(attack.type == Attack.Type.Shield)
                    {
                        childEntity.rotationInRadians = 0.0f;
                    }

                    // During the attack phase each type places its volume in its own way. A
                    // morning star keeps the position from CalculateMorningStarPosition, with only
                    // volume 0 serialized. KFP3 is not traced and is moved by its shot logic over
                    // dT. Shield and the other types snap to the entry offset.
                    if (inAttackPhase)
                    {
                        Vector2 localPos = offset;

                        switch (entity.attack.type)
                        {
                            case Attack.Type.MorningStar:
                            {
                                childEntity.isTraceableChild = true;
                                childEntity.noSerialize = (i != 0);
                                break;
                            }
                            case Attack.Type.KFP3:
                            {
                                childEntity.isTraceableChild = false;
                                KFP3ShotBrain.ServerThink(game, childEntity, dT);
                                break;
                            }
                            case Attack.Type.Shield:
                            {
                                childEntity.animationData[0].animatorType = AnimatorType.Shield;
                                childEntity.isTraceableChild = true;
                                childEntity.preventClipping = false;
                                Simulation.ChangeLocalPosition(game, entity, childEntity, localPos);
                                break;
                            }
                            default:
                            {
                                childEntity.isTraceableChild = true;
                                childEntity.preventClipping = false;
                                Simulation.ChangeLocalPosition(game, entity, childEntity, localPos);
                                break;
                            }
                        }
                    }
                    else
                    {
                        // Outside the attack phase the volume loses its animator. A morning star
                        // is hidden from serialization, and a shield stays serialized.
                        childEntity.animationData[0].animatorType = AnimatorType.None;

                        switch (entity.attack.type)
                        {
                            case Attack.Type.MorningStar:
                            {
                                childEntity.noSerialize = true;
                                break;
                            }
                            case Attack.Type.Shield:
                            {
                                childEntity.noSerialize = false;
                                break;
                            }
                        }
                    }
                }
            }

            // Turns off and unserializes leftover volumes from the set's count up to index 9, so a
            // frame with fewer boxes than the last one leaves none active.
            for(int i = numHurtBoxesEnabled; i < 10; ++i)
            {
                Entity e = game.GetAttackVolume(entity, i);

                if(e != null)
                {
                    e.collides = false;
                    e.isTraceableChild = false;
                    e.noSerialize = true;
                }
            }
        }

        /// <summary>
        /// Places the hit box children from the authored frame, or from the entity-type fallback
        /// when there is none. Unlike hurt boxes, the offset is mirrored whenever the owner faces
        /// left. For example, (0.3, 0.5) becomes (-0.3, 0.5). Every placed hit box collides, and
        /// the unused children up to index 9 are disabled.
        /// </summary>
        public static void UpdateHitBoxes(Game game, Entity entity)
        {
            AttackGeometry geometry = GetPerFrameAttackGeometry(game, entity);

            HitBoxState set;
            if(geometry == null)
            {
                set = GetHitBoxStateForEntity(game, entity);
            }
            else
            {
                set = geometry.hitBoxState;
            }

            for(int i = 0, len = set.hitBoxes.Count; i < len; i++)
            {
                HitBoxEntry hitBoxEntry = set.hitBoxes[i];
                Entity childEntity = game.GetHitBox(entity, i);

                if(childEntity != null)
                {
                    Simulation.SetEntityDim(game, childEntity, hitBoxEntry.dim);
                    childEntity.colliderVolume.type = Entity.ColliderVolumeType.Box;
                    childEntity.hitBoxType = hitBoxEntry.type;

                    Vector2 localPos = hitBoxEntry.offset;
                    if (!entity.facingRight)
                    {
                        localPos.x = -localPos.x;
                    }

                    Simulation.ChangeLocalPosition(game, entity, childEntity, localPos);

                    childEntity.collides = true;
                    childEntity.isTraceableChild = true;
                }
            }

            for(int i = set.hitBoxes.Count; i < 10; ++i)
            {
                Entity e = game.GetHitBox(entity, i);

                if(e != null)
                {
                    e.collides = false;
                    e.isTraceableChild = false;
                }
            }
        }

        /// <summary>
        /// Switches the attack only when it differs. attackTime, start and end go to -1, which
        /// leaves the entity idle, while cooldown finish keeps its old value.
        /// </summary>
        public static void ChangeAttackType(Game game, Entity entity, Attack.Type attackType)
        {
            if (attackType != entity.attackType)
            {
                entity.attackTime = -1.0f;
                entity.timeOfAttackStart = -1.0f;
                entity.timeOfAttackEnd = -1.0f;
                entity.attackType = attackType;
                entity.mainAttackType = attackType;
            }
        }

        /// <summary>
        /// Turns off only volume 0. Other volumes are handled by UpdateHurtBoxes.
        /// </summary>
        public static void DisableAttackVolume(Game game, Entity entity)
        {
            Entity attackVolume = game.GetAttackVolume(entity, 0);

            if(attackVolume != null)
            {
                attackVolume.collides = false;
            }
        }

        /// <summary>
        /// Visibility here always uses the wall-side test. The weapon-point variant is not called
        /// from this method.
        /// </summary>
        public static bool CheckAttackVisibility(Game game, ref Simulation.AttackVolumeInteraction attack)
        {
            return CheckAttackVisibilityQueenSword(game, ref attack);
        }

        /// <summary>
        /// Decides whether a wall separates the attacker from the target. It gathers entities
        /// overlapping the attack volume's box. For each wall that overlaps either the volume or
        /// the target, it compares which side of the wall centre the owner and the target lie on,
        /// using points moved closest to the wall across warps. Any mismatch blocks the hit.
        /// </summary>
        private static bool CheckAttackVisibilityQueenSword(Game game, ref Simulation.AttackVolumeInteraction attack)
        {
            bool visible = true;

            Vector2 attackVolumeOwnerPos = attack.attackVolumeOwnerPos;
            Entity attackVolumeEntity = attack.attackVolume;
            Vector2 hitEntityPos = attack.hitEntityOwner.pos;

            Simulation.WarpTraversal attackVolumeEntityWarpTraversal = Simulation.GetWarpTraversalForEntity(game, attackVolumeEntity);
            Simulation.WarpTraversal hitEntityWarpTraversal = Simulation.GetWarpTraversalForEntity(game, attack.hitEntity);

            Rect attackVolumeAABB = Rect.RectDimCenter(attackVolumeEntity.colliderRect.dim, attack.attackVolumePos);
            World.TraceContext tc = game.world.TraceRect(game, attackVolumeAABB, Vector2.zero);

            // A single traversal value is passed by ref to every Intersect call in the loop.
            Simulation.WarpTraversal warpTraversal = Simulation.WarpTraversal.None;

            for(int i = 0; i < tc.entities.Count; i++)
            {
                Entity e = tc.entities[i];

                if(e.isWall)
                {
                    Simulation.WarpTraversal eWarpTraversal = Simulation.GetWarpTraversalForEntity(game, e);

                    if (Simulation.Intersect(attackVolumeEntityWarpTraversal, eWarpTraversal, attackVolumeEntity.colliderVolume, attack.attackVolumePos,
                                             e.colliderVolume, e.colliderCenter, ref warpTraversal, game.simulationMemory))
                    {
                        Vector2 wallCenter = e.colliderCenter;

                        Vector2 attackVolumePoint = Simulation.TranslatePointClosestTo(game, attackVolumeOwnerPos, wallCenter);
                        Vector2 hitEntityPoint = Simulation.TranslatePointClosestTo(game, hitEntityPos, wallCenter);

                        // Walls taller than wide are compared on x, others on y. For a tall wall
                        // centred at x 5, an owner at 3 and a target at 7 give signs -1 and 1, so
                        // the hit is blocked. A point exactly on the centre gives sign 0, which
                        // also differs from either side.
                        if (e.colliderRect.dim.y > e.colliderRect.dim.x)
                        {
                            if(System.Math.Sign(attackVolumePoint.x - wallCenter.x) != System.Math.Sign(hitEntityPoint.x - wallCenter.x))
                            {
                                visible = false;
                                break;
                            }
                        }
                        else
                        {
                            if(System.Math.Sign(attackVolumePoint.y - wallCenter.y) != System.Math.Sign(hitEntityPoint.y - wallCenter.y))
                            {
                                visible = false;
                                break;
                            }
                        }
                    }

                    if (Simulation.Intersect(hitEntityWarpTraversal, eWarpTraversal, attack.hitEntity.colliderVolume, attack.hitEntityPos,
                                             e.colliderVolume, e.colliderCenter, ref warpTraversal, game.simulationMemory))
                    {
                        Vector2 wallCenter = e.colliderCenter;

                        Vector2 attackVolumePoint = Simulation.TranslatePointClosestTo(game, attackVolumeOwnerPos, wallCenter);
                        Vector2 hitEntityPoint = Simulation.TranslatePointClosestTo(game, hitEntityPos, wallCenter);

                        if (e.colliderRect.dim.y > e.colliderRect.dim.x)
                        {
                            if(System.Math.Sign(attackVolumePoint.x - wallCenter.x) != System.Math.Sign(hitEntityPoint.x - wallCenter.x))
                            {
                                visible = false;
                                break;
                            }
                        }
                        else
                        {
                            if(System.Math.Sign(attackVolumePoint.y - wallCenter.y) != System.Math.Sign(hitEntityPoint.y - wallCenter.y))
                            {
                                visible = false;
                                break;
                            }
                        }
                    }
                }
            }

            // The trace context comes from the world and must be returned once the loop ends,
            // including after a break.
            game.world.ReleaseTraceContext(tc);

            return visible;
        }

        /// <summary>
        /// Tests whether each corner of the target's collider, placed in the weapon point's warp
        /// space, can reach the traced weapon position without crossing a wall. The first wall hit
        /// returns false, and its context is released before returning.
        /// </summary>
        private static bool CheckAttackVisibilityWithWeaponPoint(Game game, ref Simulation.AttackVolumeInteraction attack)
        {
            Vector2 hitEntityPos = attack.hitEntityPos;

            Simulation.WarpTraversal warpTraversal;
            Simulation.TraceRay(game, attack.attackVolumeOwner.pos, attack.attackVolume.localPos, out warpTraversal);

            Vector2 diff = attack.attackVolumeOwnerPos - attack.attackVolumeOwner.pos;
            // Maps the target position back through its own warp traversal and then through the
            // volume's, so it can be moved forward again through the weapon point's traversals.
            Vector2 hitEntityPosAtVolume = Simulation.ReverseTransformPointThroughWarpTraversal(
                                                Simulation.ReverseTransformPointThroughWarpTraversal( hitEntityPos, attack.hitEntityWarpTraversal),
                                                warpTraversal);

            Vector2 weaponPoint = attack.attackVolumeOwner.weaponPoint;
            Simulation.WarpTraversal weaponPointTraversal;
            Vector2 weaponPointWarped = Simulation.GetWarpedPoint(game, attack.attackVolumeOwner.pos, weaponPoint, out weaponPointTraversal);
            Simulation.WarpTraversal wt;
            Vector2 position = Simulation.TraceRay(game, weaponPointWarped, diff, out wt);

            Rect hitBox = attack.hitEntity.GetColliderRect(
                                    Simulation.TransformPointThroughWarpTraversal(Simulation.TransformPointThroughWarpTraversal(hitEntityPosAtVolume,weaponPointTraversal),
                                                  wt));

            Vector2[] corners = Simulation.GetRectPoints(hitBox, Simulation.WarpTraversal.None);

            for(int j = 0; j < corners.Length; j++)
            {
                // Each corner is swept as a zero-size box toward the weapon position.
                Rect aabb = Rect.RectDimCenter(Vector2.zero, corners[j]);

                Vector2 vel = position - corners[j];

                World.TraceContext tc = game.world.TraceRect(game, aabb, vel);
                for(int i = 0; i < tc.entities.Count; i++)
                {
                    Entity e = tc.entities[i];

                    if(e.isWall)
                    {
                        float tOut = 1.0f;
                        float dT = 1.0f;

                        Vector2 impactPos = Vector2.zero;
                        bool impactHit = false;

                        Simulation.WarpTraversal outWarpTraversal = Simulation.WarpTraversal.None;
                        if( Simulation.TraceRectAgainstEntity(game, aabb, vel, e, ref tOut,  ref dT, ref impactPos, ref impactHit, ref outWarpTraversal, game.simulationMemory))
                        {
                            game.world.ReleaseTraceContext(tc);
                            return false;
                        }
                    }
                }

                game.world.ReleaseTraceContext(tc);
            }

            return true;
        }

        /// <summary>
        /// Fires an instant beam. The beam's start is moved back half its width from attackOrigin
        /// against facing, and that point is traced out from the owner. A zero-width box the height
        /// of the attack is then swept horizontally across the full width. For example, attackDim.x
        /// 8 facing left gives width -8, a start 4 units right of attackOrigin, and a sweep of -8.
        /// </summary>
        public static void LaserAttack(Game game, Entity entity)
        {
            float width = entity.facingRight ? entity.attackDim.x : -entity.attackDim.x;
            Vector2 attackOrigin = entity.attackOrigin - new Vector2(width * 0.5f, 0);

            Vector2 vel = attackOrigin - entity.pos;
            Simulation.WarpTraversal wt;
            Vector2 position = Simulation.TraceRay(game, entity.pos, vel, out wt);

            Rect aabb = Rect.RectDimCenter(new Vector2(0, entity.attackDim.y), position);
            Vector2 attackVel = new Vector2(width, 0.0f);

            // The shared collision response list is cleared before the sweep and again afterwards,
            // so no stale responses stay in simulation memory.
            game.simulationMemory.collisionResponses.Clear();
            Simulation.TraceRectThroughEntities(game, aabb, attackVel, false, game.simulationMemory);

            if(game.simulationMemory.collisionResponses.Count > 0)
            {
                for(int i = 0; i < game.simulationMemory.collisionResponses.Count; i++)
                {
                    Entity hitEntity = game.simulationMemory.collisionResponses[i].entity;

                    //If we hit a wall stop the attack
                    if(hitEntity.isWall)
                    {
                        // Responses are handled in list order, and the first wall ends the beam.
                        // Entities listed after it are not hit.
                        break;
                    }

                    if(CanAttack(entity, hitEntity))
                    {
                        MatchGameMode.KillEntity(game, hitEntity, entity, entity.pos, true);
                    }
                }
            }

            game.simulationMemory.collisionResponses.Clear();
        }

        /// <summary>
        /// Spawns a laser shot unless a wall lies along attackOffset from the owner. A zero-size
        /// box is swept along that offset, and any wall hit cancels the shot. Otherwise the shot
        /// and its visual take the owner's team color, thin widths and a timed removal.
        /// </summary>
        public static void LaserAttackProjectile(Game game, Entity entity)
        {
            Attack attack = entity.attack;
            GameConfigurationSerializer.LaserShotParams laserConfigParams = Game.gameConfiguration.laserShot;

            Rect aabb = Rect.RectDimCenter(Vector2.zero, entity.pos);
            Vector2 vel = entity.attackOffset;
            float t = 1.0f;
            Vector2 hitPoint = Vector2.zero;

            Entity hitEntity = Simulation.TraceRectAgainstAllEntities(game, aabb, vel, Entity.EntityType.Wall, ref t, ref hitPoint, game.simulationMemory, false);

            if (hitEntity == null)
            {

                Entity laserShot = game.AddLaserShotEntity(entity);
                Entity laserShotVis = game.gameState.GetEntityReferenceOfType(laserShot, Entity.EntityType.LaserShotViz, 0);

                laserShot.teamColor = entity.teamColor;

                Simulation.SetEntityDim(game, laserShot, new Vector2(0.1f, attack.attackDim.y));
                Simulation.SetEntityDim(game, laserShotVis, new Vector2(0.1f, laserConfigParams.visualDim.y));

                game.RemoveEntityAfterSeconds(laserShot, laserConfigParams.duration);

                Vector2 shotPos = entity.attackOrigin;

                // The shot starts where a ray along attackOffset from the owner ends, taking warps
                // into account.
                shotPos = Simulation.TraceRay(game, entity.pos, entity.attackOffset);

                Simulation.ChangeEntityPosition(game, laserShot, shotPos, true);
                // The shot moves at the configured maximum horizontal air speed along the owner's
                // facing vector.
                laserShot.dP = laserConfigParams.moveSpec.maxAirVelocityH * entity.facingVector;

                LaserWeaponAnimator.TransitionToAttack(game, entity);
            }
        }

        /// <summary>
        /// Checks one attacker against one target. Self-hits are refused first, then both
        /// single-entity checks, then same-team hits unless team kills are allowed by argument or
        /// debug setting. Last, an attacker riding a snail without a shield can hit only runners.
        /// </summary>
        public static bool CanAttack(Entity attacker, Entity testEntity, bool killTeammates = false)
        {
            if (Game.gameConfiguration.debugParams.allowTeamKills)
            {
                killTeammates = true;
            }

            if(attacker.id == testEntity.id)
            {
                return false;
            }

            if(!CanAttack(attacker) || !CanBeAttacked(testEntity))
            {
                return false;
            }

            if(!killTeammates && attacker.teamColor == testEntity.teamColor)
            {
                return false;
            }

            if (attacker.isRidingSnail && !attacker.hasShield && !testEntity.isRunner)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only when the current attack type is Shield, it turns off volume 0 and sets its cooldown
        /// finish to server time plus the owner's attack cooldown. UpdateAttackVolumeState waits
        /// for that time before showing the shield again.
        /// </summary>
        public static void DisableShield(Game game, Entity owner)
        {
            if (owner.attackType == Attack.Type.Shield)
            {
                Entity attackVolume = game.GetAttackVolume(owner, 0);

                if (attackVolume != null)
                {
                    attackVolume.timeOfAttackCooldownFinish = game.gameState.serverTime + owner.attackCooldown;
                    attackVolume.collides = false;
                }
            }
        }

        /// <summary>
        /// Phases in timeline order, as returned by GetAttackState. Idle covers both no attack and
        /// a finished cooldown.
        /// </summary>
        public enum AttackState
        {
            Idle,
            Warmup,
            Attacking,
            Cooldown
        }

        /// <summary>
        /// Kind of hit box, copied onto each hit box child from the authored or fallback entry.
        /// </summary>
        public enum HitBoxType
        {
            Normal,
            Head,
        }
    }
}

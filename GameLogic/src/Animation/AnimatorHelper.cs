/*
 * Sorts concrete animator types into broader player animator categories through a lookup table
 * built once, and holds the shared steps the animators in this namespace use. An animator
 * typically adds the frame's dT to a Data slot, lets its own rules call TransitionToNewState, and
 * then calls UpdateCurrentTime last so the time stays within the configured duration. Movement is
 * classed as running or idle from the entity's ground contact and horizontal speed. The run
 * multiplier scales dT for run animations so they play slower at lower horizontal speed.
 */
using GameLogic.ServerCommands;
using GameLogic.Utility;
using System;

namespace GameLogic.Animation
{
    public static class AnimatorHelper
    {
        /// <summary>
        /// Indexed by the integer value of AnimatorType, and each slot holds that type's category.
        /// Slots not written in the static constructor keep the default value of
        /// PlayerAnimatorType.
        /// </summary>
        private static PlayerAnimatorType[] playerAnimatorTypeByAnimatorType;

        /// <summary>
        /// Runs once, before the class is first used. Every AnimatorType value written here must be
        /// below the array length of 100, or the indexer throws during type initialization and
        /// every later call into AnimatorHelper fails as well.
        /// </summary>
        static AnimatorHelper()
        {
            playerAnimatorTypeByAnimatorType = new PlayerAnimatorType[100]; // update size with each new type.
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerSkull] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerStripes] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerCheckers] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerBandolier] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerSkull] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerStripes] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerCheckers] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerBandolier] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerSkull] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerStripes] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerBandolier] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerSkullBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerStripesBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerCheckersBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueRunnerBandolierBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerSkullBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerStripesBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerCheckersBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldRunnerBandolierBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerSkullBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerStripesBerry] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackRunnerBandolierBerry] = PlayerAnimatorType.Runner;

            // Many animator types share one category, so the mapping can only be reversed to a
            // single representative per category.
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueBandolierSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueBandolierSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueCheckersSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueCheckersSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueSkullSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueSkullSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueStripesSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueStripesSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldBandolierSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldBandolierSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldCheckersSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldCheckersSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldSkullSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldSkullSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldStripesSwordSlash] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldStripesSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackStripesSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackBandolierSwordStab] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackSkullSwordStab] = PlayerAnimatorType.WarriorSword;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueBandolierMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueCheckersMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueSkullMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueStripesMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldBandolierMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldCheckersMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldSkullMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldStripesMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackBandolierMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackSkullMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackStripesMorningStar] = PlayerAnimatorType.WarriorMorningStar;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueLance] = PlayerAnimatorType.WarriorLance;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldLance] = PlayerAnimatorType.WarriorLance;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueBandolierLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueCheckersLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueSkullLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueStripesLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldBandolierLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldCheckersLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldSkullLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldStripesLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackBandolierLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackSkullLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackStripesLaser] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackSkullLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackStripesBandolierLaserWeapon] = PlayerAnimatorType.WarriorLaser;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueQueen] = PlayerAnimatorType.Queen;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldQueen] = PlayerAnimatorType.Queen;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackQueen] = PlayerAnimatorType.Queen;
        }

        /// <summary>
        /// Returns None for any value outside 0..99, such as a negative cast or 150, rather than
        /// throwing. In-range values that were never assigned return the array's default.
        /// </summary>
        public static PlayerAnimatorType PlayerAnimatorTypeFromAnimatorType(AnimatorType type)
        {
            var result = PlayerAnimatorType.None;
            var intType = (int)type;

            if (intType >= 0 && intType < playerAnimatorTypeByAnimatorType.Length)
            {
                result = playerAnimatorTypeByAnimatorType[(int)type];
            }

            return result;
        }

        /// <summary>
        /// A linear scan in ascending index order, so when several animator types share a category
        /// the one with the lowest integer value wins. For Queen it returns whichever of BlueQueen,
        /// GoldQueen and BlackQueen has the smallest value. It returns None when no slot matches.
        /// </summary>
        public static AnimatorType GetFirstAnimatorTypeFromPlayerAnimatorType(PlayerAnimatorType type)
        {
            var result = AnimatorType.None;
            for (int i = 0; i < playerAnimatorTypeByAnimatorType.Length; i++)
            {
                if (playerAnimatorTypeByAnimatorType[i] == type)
                {
                    result = (AnimatorType)i;
                    break;
                }
            }
            return result;
        }
        /// <summary>
        /// Keeps a slot's time inside its state's configured duration after the caller has added
        /// dT. The config is looked up by the current state, so the map must contain that state or
        /// the Dictionary indexer throws KeyNotFoundException.
        /// </summary>
        public static void UpdateCurrentTime(Data data, ConfigMap configMap)
        {
            var animationConfig = configMap[data.animationState];
            // A zero or negative duration pins the time at 0, so such a state never advances.
            if (animationConfig.duration <= 0)
            {
                data.animationCurrentTime = 0f;
            }
            else if (data.animationCurrentTime > animationConfig.duration)
            {
                if (animationConfig.loop)
                {
                    // Looping wraps by subtracting one duration, so a duration of 1.0 and a time
                    // of 1.25 give 0.25. Only one duration is removed per call, so a dT larger
                    // than the duration can leave the time above it until later calls. A time
                    // exactly equal to the duration is left alone.
                    data.animationCurrentTime -= animationConfig.duration;
                }
                else
                {
                    // Non-looping states hold on their last frame, so a time of 1.25 with a
                    // duration of 1.0 becomes 1.0 and stays there.
                    data.animationCurrentTime = animationConfig.duration;
                }
            }
        }

        /// <summary>
        /// Sets the new state and restarts its clock. Callers pass a non-zero startTime to join an
        /// animation partway, as the attack and dash checks do with the entity's elapsed attack or
        /// dash time. It does not check whether the state differs, so passing the current state
        /// restarts that animation.
        /// </summary>
        public static void TransitionToNewState(Data data, int state, float startTime = 0.0f)
        {
            data.animationState = state;
            data.animationCurrentTime = startTime;
        }

        /// <summary>
        /// Running means on the ground with a horizontal speed above 0.1 in either direction. A
        /// speed of exactly 0.1 or less counts as standing.
        /// </summary>
        public static bool IsRunning(Entity entity)
        {
            return entity.isGrounded && System.Math.Abs(entity.dP.x) > 0.1;
        }

        /// <summary>
        /// The result depends on the entity alone: grounded and not running. An airborne entity is
        /// never idle.
        /// </summary>
        public static bool IsIdle(Entity entity, InputCommand? currentInputCommand)
        {
            bool result = false;
            if (entity.isGrounded && !IsRunning(entity))
            {
                result = true;
            }
            return result;
        }

        /// <summary>
        /// Both outputs stay null unless both the player record and the actor record are found. The
        /// current command belongs to the actor's present sim tick and the previous one to the tick
        /// before, so callers can detect presses and releases by comparing the two.
        /// </summary>
        public static void GetCurrentAndPreviousInputCommands(Game game, Entity entity, out InputCommand? currentInputCommand, out InputCommand? lastInputCommand)
        {
            currentInputCommand = null;
            lastInputCommand = null;

            var playerState = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            var actorState = game.gameState.GetActor(entity.actorNr);
            if (playerState != null && actorState != null)
            {
                currentInputCommand = playerState.GetInputCommandForSimTick(actorState.simTick);
                lastInputCommand = playerState.GetInputCommandForSimTick(actorState.simTick - 1);
            }
        }

        /// <summary>
        /// Runner animations should play slower the slower the character is moving towards their 
        /// max velocity
        /// </summary>
        public static float GetRunMultiplier(Entity entity, MoveSpec moveSpec, GameConfigurationSerializer.AnimationParams animationParams)
        {
            // The y component of maxGroundedVelocityH is taken as the top horizontal ground speed.
            float playerMaxVelocityH = moveSpec.maxGroundedVelocityH.y;
            float minMovementMultiplier = animationParams.minimumRunMultiplier;
            // A linear blend from minimumRunMultiplier at standstill to 1 at top speed. With a top
            // speed of 4, a horizontal speed of 2 and a minimum of 0.5, the result is 0.5 × 0.5 +
            // 0.5 = 0.75. Speeds above the top give more than 1, and the direction of motion is
            // ignored.
            return (float)(System.Math.Abs(entity.dP.x / playerMaxVelocityH) * (1 - minMovementMultiplier)) + minMovementMultiplier;
        }
    }
}

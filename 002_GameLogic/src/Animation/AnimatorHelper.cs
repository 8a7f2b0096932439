using GameLogic.ServerCommands;
using GameLogic.Utility;
using System;

namespace GameLogic.Animation
{
    public static class AnimatorHelper
    {
        /// <summary>
        /// Lookup table indexed by the integer value of AnimatorType; unset slots stay at the
        /// default PlayerAnimatorType value.
        /// </summary>
        private static PlayerAnimatorType[] playerAnimatorTypeByAnimatorType;

        static AnimatorHelper()
        {
            // Every AnimatorType value mapped below must be less than 100, or the assignment
            // throws IndexOutOfRangeException when the static constructor runs.
            playerAnimatorTypeByAnimatorType = new PlayerAnimatorType[100]; // update size with each new type.
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerBlue] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerRed] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGold] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGray] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerDarkBlue] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerRainbow] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerAmethyst] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerSun] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerMoon] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerBlueRibbonFrog] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerRedRibbonFrog] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGoldRibbonFrog] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGrayRibbonFrog] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueBunnyEars] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedBunnyEars] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldBunnyEars] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerBlueBurger] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerRedBurger] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGoldBurger] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerGrayBurger] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerBlackSkull] = PlayerAnimatorType.Runner;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RunnerBlackStripesBandolier] = PlayerAnimatorType.Runner;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordBlue] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordRed] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordGold] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordGray] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordDarkBlue] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordAmethyst] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordSun] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordMoon] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorSwordRainbow] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueWarriorWingsAlt] = PlayerAnimatorType.WarriorSword;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedWarriorWingsAlt] = PlayerAnimatorType.WarriorSword;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GrayWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.DarkBlueWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.AmethystWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.SunWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.MoonWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RainbowWarriorMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueWarriorWingsAltMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedWarriorWingsAltMorningStar] = PlayerAnimatorType.WarriorMorningStar;
            
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorLanceBlue] = PlayerAnimatorType.WarriorLance;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.WarriorLanceRed] = PlayerAnimatorType.WarriorLance;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GoldLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.GrayLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.DarkBlueLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.AmethystLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.SunLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.MoonLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RainbowLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackSkullLaserWeapon] = PlayerAnimatorType.WarriorLaser;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackStripesBandolierLaserWeapon] = PlayerAnimatorType.WarriorLaser;

            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlueQueen] = PlayerAnimatorType.Queen;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.RedQueen] = PlayerAnimatorType.Queen;
            playerAnimatorTypeByAnimatorType[(int)AnimatorType.BlackQueen] = PlayerAnimatorType.Queen;
        }

        /// <summary>
        /// Values outside the table's range yield PlayerAnimatorType.None instead of throwing.
        /// Values in range that were never assigned return the array's default element.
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
        /// Reverse lookup by linear scan, returning the lowest AnimatorType index mapped to the
        /// family, or None if no slot matches.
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
        /// Call this after advancing animationCurrentTime. A zero or negative duration pins time at
        /// 0. A looping animation wraps by one duration, so a time of 1.3 with duration 1.0 becomes
        /// 0.3. A non-looping one clamps at its duration.
        /// </summary>
        public static void UpdateCurrentTime(Data data, ConfigMap configMap)
        {
            // The indexer throws KeyNotFoundException if the current state has no entry in the
            // config map.
            var animationConfig = configMap[data.animationState];
            if (animationConfig.duration <= 0)
            {
                data.animationCurrentTime = 0f;
            }
            else if (data.animationCurrentTime > animationConfig.duration)
            {
                if (animationConfig.loop)
                {
                    // Only one duration is subtracted, so a dT larger than the duration still
                    // leaves the time past the end until the next frame.
                    data.animationCurrentTime -= animationConfig.duration;
                }
                else
                {
                    data.animationCurrentTime = animationConfig.duration;
                }
            }
        }

        /// <summary>
        /// Setting the state always resets the time as well, so callers that want to resume
        /// mid-animation must pass startTime.
        /// </summary>
        public static void TransitionToNewState(Data data, int state, float startTime = 0.0f)
        {
            data.animationState = state;
            data.animationCurrentTime = startTime;
        }

        public static bool IsRunning(Entity entity)
        {
            // The 0.1 threshold keeps tiny horizontal drift on the ground from counting as
            // running.
            return entity.isGrounded && Math.Abs(entity.dP.x) > 0.1;
        }

        /// <summary>
        /// currentInputCommand is not read here; idle means grounded and not running.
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
        /// Both outputs are null unless the player and the actor are both found. The previous
        /// command is the one for simTick minus 1.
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
            float playerMaxVelocityH = moveSpec.maxGroundedVelocityH.y;
            float minMovementMultiplier = animationParams.minimumRunMultiplier;
            // This maps speed linearly from the minimum multiplier up to 1 at max velocity. With
            // min 0.4 and half speed, 0.5 * 0.6 + 0.4 = 0.7. Above max velocity the result exceeds
            // 1, and a zero max velocity divides by zero.
            return (float)(Math.Abs(entity.dP.x / playerMaxVelocityH) * (1 - minMovementMultiplier)) + minMovementMultiplier;
        }
    }
}

/*
 * Runs two animation layers for flying characters each tick. UpdateBody adds dT to the body slot,
 * scaled by the run multiplier while running. Then, depending on the current state, it tries a
 * fixed sequence of Check methods joined by ||, and evaluation stops at the first one that returns
 * true, so each chain's order is its priority. UpdateWings derives the wing slot from the body
 * state and the entity's flap flag. Both finish with UpdateCurrentTime, so the config maps need an
 * entry for every state reached.
 */
using System;
using GameLogic.ServerCommands;
using GameLogic.Utility;

namespace GameLogic.Animation
{
    public static class FlyerAnimator
    {
        /* INITIAL STATE */
        
        // initial -> idle

        /* IDLE */

        // idle -> attack attacking
        // idle -> dash dashing
        // idle -> run grounded and moving horizontally
        // idle -> jump start moving vertically
        // idle -> fall start falling

        /* RUN */

        // run -> attack attacking
        // run -> idle grounded and not moving horizontally
        // run -> dash dashing
        // run -> fall falling
        // run -> fly left or right && not grounded

        /* JUMP */

        // jump -> attack attacking
        // jump -> idle landed
        // jump -> dash dashing
        // jump -> dive diving
        // jump -> fall
        // jump -> fly left or right && not grounded

        /* FLY */

        // fly IDLE -> fly DIRCECTIONAL left or right
        // fly DIRCECTIONAL -> fly IDLE
        // fly !grounded -> attack attacking
        // fly idle/directional -> dash dashing
        // fly idle/directional -> dive diving
        // fly idle/directional -> run
        // fly idle/directional -> idle
        // fly idle/directional -> fall

        /* DIVE */
        // dive -> !diving fall/idle/run

        /* DASH */
        // dash -> !dashing fall/idle/run

        /* FALL */

        // fall -> attack attacking
        // filt -> idle landed && not moving horizontally
        // fall -> run landed && moving horizontally
        // fall -> dash dashing
        // fall -> dive diving
        // fall -> fly

        public static void UpdateBody(Game game,
                                      Entity entity,
                                      InputCommand currentInputCommand,
                                      InputCommand lastInputCommand,
                                      Data data,
                                      float dT,
                                      ConfigMap config,
                                      MoveSpec moveSpec,
                                      GameConfigurationSerializer.AnimationParams animationParams)
        {
            // The multiplier scales time only while the body is already in run. A multiplier of
            // 0.75 turns a dT of 0.02 into 0.015, so the run cycle slows at low speed.
            if (data.animationState == Game.animationStates.run)
            {
                dT *= AnimatorHelper.GetRunMultiplier(entity, moveSpec, animationParams);
            }

            data.animationCurrentTime += dT;

            // The body stays in attack until the attack phase ends, and no check runs during it.
            // Afterwards the chain has no attack, dash or dive checks.
            if (data.animationState == Game.animationStates.attack)
            {
                if (!AttackSystem.InAttackPhase(entity))
                {
                    bool transitioned = CheckIdle(entity, data, currentInputCommand) ||
                                        CheckRun(entity, data) ||
                                        CheckJump(entity, data) ||
                                        CheckFall(entity, data, config) ||
                                        CheckFlying(game, entity, data, currentInputCommand, lastInputCommand);
                }
            }
            else if (data.animationState == Game.animationStates.initial)
            {
                // The first update leaves initial unconditionally, with the time reset to 0.
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.idle);
            }
            else if (data.animationState == Game.animationStates.idle)
            {
                // From idle the order is attack, dash, run, jump, fall. Flying is not among these
                // checks.
                bool transitioned = CheckAttack(entity, data) ||
                                    CheckDash(entity, data) ||
                                    CheckRun(entity, data) ||
                                    CheckJump(entity, data) ||
                                    CheckFall(entity, data, config);
            }
            else if (data.animationState == Game.animationStates.run)
            {
                bool transitioned = CheckAttack(entity, data) ||
                                    CheckIdle(entity, data, currentInputCommand) ||
                                    CheckDash(entity, data) ||
                                    CheckJump(entity, data) ||
                                    CheckFall(entity, data, config) ||
                                    CheckFlying(game, entity, data, currentInputCommand, lastInputCommand);
            }
            else if (data.animationState == Game.animationStates.jump)
            {
                // While airborne and not yet meeting the fall conditions, the ground-based checks
                // fail and CheckFlying moves jump to flyIdle on this update.
                bool transitioned = CheckAttack(entity, data) ||
                                    CheckIdle(entity, data, currentInputCommand) ||
                                    CheckDash(entity, data) ||
                                    CheckDive(entity, data) ||
                                    CheckRun(entity, data) ||
                                    CheckFall(entity, data, config) ||
                                    CheckFlying(game, entity, data, currentInputCommand, lastInputCommand);
            }
            else if (data.animationState == Game.animationStates.flyIdle ||
                     data.animationState == Game.animationStates.flyDirectional)
            {
                // The fly states use the same order as jump. CheckFlying may toggle between
                // flyIdle and flyDirectional without leaving the flying pair.
                bool transitioned = CheckAttack(entity, data) ||
                                    CheckIdle(entity, data, currentInputCommand) ||
                                    CheckDash(entity, data) ||
                                    CheckDive(entity, data) ||
                                    CheckRun(entity, data) ||
                                    CheckFall(entity, data, config) ||
                                    CheckFlying(game, entity, data, currentInputCommand, lastInputCommand);
            }
            else if (data.animationState == Game.animationStates.dive)
            {
                // The body holds dive while the entity is diving. When the dive ends, the first
                // matching check picks the next state.
                if (!entity.isDiving)
                {
                    bool transitioned = CheckIdle(entity, data, currentInputCommand) ||
                                        CheckRun(entity, data) ||
                                        CheckDash(entity, data) ||
                                        CheckFall(entity, data, config) ||
                                        CheckFlying(game, entity, data, currentInputCommand, lastInputCommand) ||
                                        CheckJump(entity, data);
                }
            }
            else if (data.animationState == Game.animationStates.dash)
            {
                // The body holds dash while dashing. If the dash ends in the air, CheckFlying sees
                // the dash state and chooses flyDirectional or flyIdle from the current left and
                // right inputs.
                if (!entity.isDashing)
                {
                    bool transitioned = CheckIdle(entity, data, currentInputCommand) ||
                                        CheckDive(entity, data) ||
                                        CheckFall(entity, data, config) ||
                                        CheckFlying(game, entity, data, currentInputCommand, lastInputCommand) ||
                                        CheckRun(entity, data);
                }
            }
            else if (data.animationState == Game.animationStates.fall ||
                     data.animationState == Game.animationStates.fallLong)
            {
                // CheckFall returns true on every tick that meets its conditions even when the
                // state stays the same, which stops CheckFlying from running. The chain reaches
                // CheckFlying only when those conditions lapse, for example when the vertical
                // speed turns positive or timeSinceLastFlap is below 0.27.
                bool transitioned = CheckAttack(entity, data) ||
                                    CheckIdle(entity, data, currentInputCommand) ||
                                    CheckDash(entity, data) ||
                                    CheckDive(entity, data) ||
                                    CheckRun(entity, data) ||
                                    CheckFall(entity, data, config) ||
                                    CheckFlying(game, entity, data, currentInputCommand, lastInputCommand);
            }

            AnimatorHelper.UpdateCurrentTime(data, config);
        }

        public static void UpdateWings(Game game, Entity entity, Data bodyData, Data wingData, float dT, ConfigMap configMap)
        {
            wingData.animationCurrentTime += dT;

            // In jump, or while a warrior whose main attack is Lance falls, the wings flap when
            // the entity flaps and are otherwise set to idle unless a flap is still playing.
            if (bodyData.animationState == Game.animationStates.jump ||
                (entity.isWarrior && entity.mainAttackType == Attack.Type.Lance && (bodyData.animationState == Game.animationStates.fall  || bodyData.animationState == Game.animationStates.fallLong)))
            {
                if (!CheckWingFlap(entity, wingData) &&
                    (wingData.animationState != Game.animationStates.flap ||
                     wingData.animationCurrentTime >= configMap[wingData.animationState].duration))
                {
                    AnimatorHelper.TransitionToNewState(wingData, Game.animationStates.idle);
                }
            }
            else if (bodyData.animationState == Game.animationStates.flyIdle ||
                     bodyData.animationState == Game.animationStates.flyDirectional)
            {
                // In flight, the none state and a finished flap both fall back to idle, while an
                // idle wing keeps running on its own clock.
                if (!CheckWingFlap(entity, wingData))
                {
                    if (wingData.animationState == Game.animationStates.none)
                    {
                        AnimatorHelper.TransitionToNewState(wingData, Game.animationStates.idle);
                    }
                    else if (wingData.animationState == Game.animationStates.flap &&
                             wingData.animationCurrentTime >= configMap[wingData.animationState].duration)
                    {
                        AnimatorHelper.TransitionToNewState(wingData, Game.animationStates.idle);
                    }
                }
            }
            else
            {
                // Any other body state forces the wings to none, with time 0, on every tick.
                AnimatorHelper.TransitionToNewState(wingData, Game.animationStates.none);
            }

            AnimatorHelper.UpdateCurrentTime(wingData, configMap);
        }

        /// <summary>
        /// Applies to queens only. It enters dive at time 0 and returns false when the body is
        /// already in dive, so the later checks still run.
        /// </summary>
        private static bool CheckDive(Entity entity, Data data)
        {
            bool transitioned = false;

            if (entity.isQueen && entity.isDiving && data.animationState != Game.animationStates.dive)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.dive);
                transitioned = true;
            }

            return transitioned;
        }

        /// <summary>
        /// Applies to queens only. The dash starts at entity.dashTime so the animation lines up
        /// with the time already spent dashing.
        /// </summary>
        private static bool CheckDash(Entity entity, Data data)
        {
            bool transitioned = false;

            if (entity.isQueen && entity.isDashing && data.animationState != Game.animationStates.dash)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.dash, entity.dashTime);
                transitioned = true;
            }

            return transitioned;
        }

        /// <summary>
        /// A flap starts at time 0 only on entry. While isFlapping stays set and the wings are
        /// already in flap, the flap is not restarted.
        /// </summary>
        private static bool CheckWingFlap(Entity entity, Data wingData)
        {
            bool transitioned = false;

            if (entity.isFlapping && wingData.animationState != Game.animationStates.flap)
            {
                AnimatorHelper.TransitionToNewState(wingData, Game.animationStates.flap);
                transitioned = true;
            }

            return transitioned;
        }

        /// <summary>
        /// Succeeds on the ground at low horizontal speed. It does not look at the current state,
        /// so each success restarts idle at time 0.
        /// </summary>
        private static bool CheckIdle(Entity entity, Data data, InputCommand currentInputCommand)
        {
            bool transitioned = false;
            if (AnimatorHelper.IsIdle(entity, currentInputCommand))
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.idle);
                transitioned = true;
            }
            return transitioned;
        }

        /// <summary>
        /// Only sword and lance attacks switch the body to attack, starting at entity.attackTime.
        /// Other attack types during an attack phase fall through to the next check.
        /// </summary>
        private static bool CheckAttack(Entity entity, Data data)
        {
            bool result = false;
            if (AttackSystem.InAttackPhase(entity))
            {
                var attack = entity.attackType;
                if (attack == Attack.Type.Sword ||
                    attack == Attack.Type.Lance)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.attack, entity.attackTime);
                    result = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Each success restarts run at time 0. The chains call it only from states other than run,
        /// so an ongoing run cycle is not reset.
        /// </summary>
        private static bool CheckRun(Entity entity, Data data)
        {
            bool result = false;
            if (AnimatorHelper.IsRunning(entity))
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.run);
                result = true;
            }
            return result;
        }

        /// <summary>
        /// A jump needs the entity off the ground with didJump set. didJump set while still
        /// grounded does not count.
        /// </summary>
        private static bool CheckJump(Entity entity, Data data)
        {
            bool result = false;

            if (!entity.isGrounded && entity.didJump)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.jump);
                result = true;
            }

            return result;
        }

        private static bool CheckFall(Entity entity, Data data, ConfigMap config)
        {
            bool result = false;

            // A fall needs no ground contact, no upward speed, and at least 0.27 since the last
            // flap. The method returns true whenever these hold, even if the state is kept.
            float minFallTime = 0.27f;
            if (!entity.isGrounded && entity.timeSinceLastFlap >= minFallTime && entity.dP.y <= 0.0f)
            {
                result = true;

                // The fall animation plays to its duration and then hands over to fallLong. With a
                // fall duration of 0.4, the switch happens on the first update where the time
                // reaches 0.4. An entity already in fallLong is left as it is.
                if (data.animationState == Game.animationStates.fall)
                {
                    if (data.animationCurrentTime >= config[data.animationState].duration)
                    {
                        AnimatorHelper.TransitionToNewState(data, Game.animationStates.fallLong);
                    }
                }
                else if (data.animationState != Game.animationStates.fallLong)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.fall);
                }
            }

            return result;
        }

        /// <summary>
        /// Returns true for every airborne entity, whether or not the state changes, and that ends
        /// any chain it sits in.
        /// </summary>
        private static bool CheckFlying(Game game, Entity entity, Data data, InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            bool result = false;

            if (!entity.isGrounded)
            {
                // Leaving a finished dash picks flyDirectional if left or right is held and
                // flyIdle otherwise.
                if (!entity.isDashing && data.animationState == Game.animationStates.dash)
                {
                    if (currentInputCommand.right || currentInputCommand.left)
                    {
                        AnimatorHelper.TransitionToNewState(data, Game.animationStates.flyDirectional);
                    }
                    else
                    {
                        AnimatorHelper.TransitionToNewState(data, Game.animationStates.flyIdle);
                    }
                }
                else if (data.animationState == Game.animationStates.flyIdle)
                {
                    if (currentInputCommand.left || currentInputCommand.right)
                    {
                        AnimatorHelper.TransitionToNewState(data, Game.animationStates.flyDirectional);
                    }
                }
                else if (data.animationState == Game.animationStates.flyDirectional)
                {
                    // Returns to flyIdle only on a tick where button 16 or button 8 is released
                    // between the previous and current commands.
                    if (InputCommand.ButtonReleased(16, currentInputCommand, lastInputCommand) ||
                        InputCommand.ButtonReleased(8, currentInputCommand, lastInputCommand))
                    {
                        AnimatorHelper.TransitionToNewState(data, Game.animationStates.flyIdle);
                    }
                }
                else
                {
                    // Any other airborne state that reaches here, such as jump, enters flyIdle.
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.flyIdle);
                }

                result = true;
            }

            return result;
        }
    }
}

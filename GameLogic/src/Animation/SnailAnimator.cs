/*
 * Animates the snail in two modes, chosen by teamColor. With no team it alternates between idle
 * and an occasional look. Each look is scheduled on the shared game state's
 * serverTimeForSnailLook, using a random interval drawn from the configured minimum and maximum.
 * With a team it runs an idle, move and eat machine driven by horizontal speed and isSnailEating,
 * and it keeps the look timer cleared. configMap supplies the look duration and the state timing,
 * and it must be set before Update runs.
 */
using System;

namespace GameLogic.Animation
{
    public static class SnailAnimator
    {
        public static ConfigMap configMap = null;

        public static void Update(Game game, Entity entity, float dT)
        {
            var data = entity.animationData[0];
            data.animationCurrentTime += dT;
            var states = Game.animationStates;

            if (entity.teamColor == Team.None)
            {
                if (data.animationState == states.idle)
                {
                    // Only pay attention to snail look timers if we have our animation on idle
                    if (game.gameState.serverTimeForSnailLook > 0 && game.gameState.serverTime > game.gameState.serverTimeForSnailLook)
                    {
                        AnimatorHelper.TransitionToNewState(data, states.look);
                        game.gameState.serverTimeForSnailLook = 0;
                    }
                    else if (game.gameState.serverTimeForSnailLook <= 0)
                    {
                        // When no look is pending, this draws a new interval and sets the next
                        // look time from the current server time.
                        int interval = game.random.Next(Game.gameConfiguration.animationParams.snailLookMinInterval, Game.gameConfiguration.animationParams.snailLookMaxInterval);
                        game.gameState.serverTimeForSnailLook = game.gameState.serverTime + interval;
                    }
                }
                else if ((data.animationState == states.look && data.animationCurrentTime > configMap[data.animationState].duration) || (data.animationState != states.look))
                {
                    AnimatorHelper.TransitionToNewState(data, states.idle);

                    int interval = game.random.Next(Game.gameConfiguration.animationParams.snailLookMinInterval, Game.gameConfiguration.animationParams.snailLookMaxInterval);
                    game.gameState.serverTimeForSnailLook = game.gameState.serverTime + interval;
                }

                AnimatorHelper.UpdateCurrentTime(data, configMap);
                return;
            }

            // The timer is cleared while the snail belongs to a team, so a fresh look is scheduled
            // once it returns to no team.
            game.gameState.serverTimeForSnailLook = 0;

            // Idle -> Move -> Eat
            if (data.animationState == states.idle)
            {
                if (CheckEat(entity, data, game) == false)
                {
                    CheckMove(entity, data, game);
                }
            }
            else if (data.animationState == states.move)
            {
                if (CheckEat(entity, data, game) == false)
                {
                    CheckIdle(entity, data, game);
                }
            }
            else if (data.animationState == states.look)
            {
                if (CheckEat(entity, data, game) == false)
                {
                    if (CheckMove(entity, data, game) == false)
                    {
                        CheckIdle(entity, data, game);
                    }
                }
            }
            else if (data.animationState == states.eat || data.animationState == states.eatSpeed)
            {
                // Eating holds until isSnailEating clears, so a speed boost gained or lost
                // mid-meal does not switch between eat and eatSpeed.
                if (entity.isSnailEating == false)
                {
                    if (CheckMove(entity, data, game) == false)
                    {
                        CheckIdle(entity, data, game);
                    }
                }
            }

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }

        static bool CheckEat(Entity entity, Data data, Game game)
        {
            bool didChange = false;
            if (entity.isSnailEating == true)
            {
                if (entity.hasSpeedBoost == true)
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.eatSpeed);
                    didChange = true;
                }
                else
                {
                    AnimatorHelper.TransitionToNewState(data, Game.animationStates.eat);
                    didChange = true;
                }
            }

            return didChange;
        }

        static bool CheckMove(Entity entity, Data data, Game game)
        {
            bool didChange = false;
            if (IsMoving(entity))
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.move);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckIdle(Entity entity, Data data, Game game)
        {
            bool didChange = false;
            if (IsMoving(entity) == false)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.idle);
                didChange = true;
            }

            return didChange;
        }

        static bool IsMoving(Entity entity)
        {
            // Only horizontal speed counts, and any nonzero dP.x, however small, counts as
            // movement.
            return System.Math.Abs(entity.dP.x) > 0;
        }
    }
}

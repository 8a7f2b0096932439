/*
 * Chooses the body animation state and skin for a ground runner each tick, and drives a second
 * layer in slot 1 that shows a berry-offering effect. Update handles normal movement and returns
 * early while a berry deposit interaction is active. UpdateBerryDepositAnimations does the reverse
 * and returns early when there is none, so if both are called only one acts on slot 0 per tick.
 * Within Update, each state tries the Check helpers in a fixed order; each helper switches state
 * and returns true when its condition holds, and that stops the later checks. Animation time in
 * the run state is scaled by GetRunMultiplier.
 */
using GameLogic.ServerCommands;

namespace GameLogic.Animation
{
    public static class RunnerAnimator
    {
        /// <summary>
        /// Holds timing data for the body states. It is read for the exitBerry duration and passed
        /// to UpdateCurrentTime, so it must be set before either update method runs.
        /// </summary>
        public static ConfigMap configMap = null;
        /// <summary>
        /// Holds timing data for the berry-offering layer in slot 1.
        /// </summary>
        public static ConfigMap berryOfferingConfigMap = null;

        public static void Update(Game game, Entity entity, float dT, InputCommand currentInputCommand, InputCommand lastInputCommand, MoveSpec moveSpec, Utility.GameConfigurationSerializer.AnimationParams animationParams)
        {
            // Berry deposit interactions are animated by UpdateBerryDepositAnimations
            if (entity.berryDepositInteractionType != Entity.BerryDepositInteractionType.None) return;

            var data = entity.animationData[0];

            // Only the run state plays faster or slower with movement; for example, a multiplier
            // of 2 turns a 0.016 tick into 0.032 of animation time. The scaled dT is also what the
            // berry offering layer receives at the end.
            if (data.animationState == Game.animationStates.run)
            {
                float runMultiplier = AnimatorHelper.GetRunMultiplier(entity, moveSpec, animationParams);
                dT = dT * runMultiplier;
            }

            data.animationCurrentTime += dT;
            // The skin is chosen again every tick, since picking up or losing a berry switches
            // between the berry and non-berry variants.
            UpdateAnimatorType(game, entity, data);

            var states = Game.animationStates;
            var animationState = data.animationState;
            // Riding a snail and being eaten take priority over every movement state. The checks
            // on the current state keep these transitions from firing again on each tick while the
            // runner is already in that state.
            if (entity.isRidingSnail == true && animationState != states.rideSnail)
            {
                AnimatorHelper.TransitionToNewState(data, states.rideSnail);
            }
            else if (entity.isBeingEatenBySnail == true && (animationState != states.eat && animationState != states.eatSpeed))
            {
                // The referenced snail's speed boost decides between eatSpeed and eat.
                Entity snail = game.gameState.GetEntityReferenceOfType(entity, Entity.EntityType.Snail);
                if (snail.hasSpeedBoost == true)
                {
                    AnimatorHelper.TransitionToNewState(data, states.eatSpeed);
                }
                else
                {
                    AnimatorHelper.TransitionToNewState(data, states.eat);
                }
            }
            // Running: Idle, Run, Jump, Fall, Land
            // Running: ExitBerry, ExitJump
            // Running: Offer Berry, Deposit
            else
            {
                // Activating or being occupied forces offerBerry from any state, as long as
                // neither snail case above applies.
                if (entity.isActivating == true || entity.isOccupied == true)
                {
                    // Snap immediately
                    if (animationState != states.offerBerry)
                    {
                        AnimatorHelper.TransitionToNewState(data, states.offerBerry);
                    }
                }
                else if (animationState == states.initial)
                {
                    AnimatorHelper.TransitionToNewState(data, states.idle);
                }
                // if in ExitBerry, move on to ExitJump once the exit animation has finished
                else if (animationState == states.exitBerry)
                {
                    if (data.animationCurrentTime >= configMap[data.animationState].duration)
                    {
                        AnimatorHelper.TransitionToNewState(data, states.exitJump);
                    }
                }
                else if (animationState == states.exitJump)
                {
                    // A runner leaving with a berry drops straight to fall. Otherwise idle wins
                    // over run, and if neither holds the state stays exitJump.
                    if (entity.isHoldingBerry) AnimatorHelper.TransitionToNewState(data, states.fall);
                    else
                        if (CheckIdle(entity, data, currentInputCommand) == false)
                        CheckRun(entity, data, game);
                }
                else if (animationState == states.idle)
                {
                    // Each chain below lists the allowed exits from its state in priority order.
                    // For example, from idle a running runner goes to run even if it is also
                    // airborne, and fall is tried only when neither run nor jump applied.
                    if (CheckRun(entity, data, game) == false)
                        if (CheckJump(entity, data, game) == false)
                            CheckFall(entity, data);
                }
                else if (animationState == states.run)
                {
                    if (CheckIdle(entity, data, currentInputCommand) == false)
                        if (CheckJump(entity, data, game) == false)
                            CheckFall(entity, data);
                }
                else if (animationState == states.jump)
                {
                    // From jump there is no path to fall, so a jump lasts until idle or run
                    // applies.
                    if (CheckIdle(entity, data, currentInputCommand) == false)
                        CheckRun(entity, data, game);
                }
                else if (animationState == states.fall)
                {
                    if (CheckIdle(entity, data, currentInputCommand) == false)
                        if (CheckJump(entity, data, game) == false)
                            CheckRun(entity, data, game);
                }
                else if (animationState == states.offerBerry)
                {
                    if (CheckIdle(entity, data, currentInputCommand) == false)
                        if (CheckRun(entity, data, game) == false)
                            if (CheckJump(entity, data, game) == false)
                                CheckFall(entity, data);
                }
                else if (animationState == states.rideSnail)
                {
                    // CheckIdle refuses idle while isRidingSnail is set, so while still riding the
                    // only exit from rideSnail is jump.
                    if (CheckIdle(entity, data, currentInputCommand) == false)
                        CheckJump(entity, data, game);
                }
                else if (animationState == states.eat || animationState == states.eatSpeed)
                {
                    // The eating states hold until the snail releases the runner, then leave
                    // through the usual priority order.
                    if (entity.isBeingEatenBySnail == false)
                        if (CheckIdle(entity, data, currentInputCommand) == false)
                            if (CheckRun(entity, data, game) == false)
                                if (CheckJump(entity, data, game) == false)
                                    CheckFall(entity, data);
                }
            }

            // Advances the body's time against configMap after any transition made above.
            AnimatorHelper.UpdateCurrentTime(data, configMap);

            UpdateBerryOfferingAnimation(game, entity, data, dT);
        }

        /// <summary>
        /// The offering effect follows isActivating alone, so an occupied runner that is not
        /// activating shows offerBerry on the body but none on this layer.
        /// </summary>
        static void UpdateBerryOfferingAnimation(Game game, Entity entity, Data bodyData, float dT)
        {
            var renderChildData = entity.animationData[1];

            // Update the animation type, since it can change in real-time
            if (Game.gameConfiguration.animationParams.alternateBerryOffering == true)
            {
                renderChildData.animatorType = AnimatorType.BerryOfferingAlternate;
            }
            else
            {
                renderChildData.animatorType = AnimatorType.BerryOffering;
            }

            renderChildData.animationCurrentTime += dT;

            var states = Game.animationStates;

            if (entity.isActivating)
            {
                if (renderChildData.animationState != states.offerBerry)
                {
                    AnimatorHelper.TransitionToNewState(renderChildData, states.offerBerry);
                }
            }
            else
            {
                // This transitions to none on every tick the runner is not activating, without the
                // state guard used in the activating branch.
                AnimatorHelper.TransitionToNewState(renderChildData, states.none);
            }

            AnimatorHelper.UpdateCurrentTime(renderChildData, berryOfferingConfigMap);
        }

        /// <summary>
        /// Animates the body while a berry deposit interaction is active. It enters deposit or
        /// exitBerry when the interaction type calls for it, and otherwise keeps the current state.
        /// The run-speed scaling and the skin update work the same way as in Update.
        /// </summary>
        public static void UpdateBerryDepositAnimations(Game game, Entity entity, float dT, MoveSpec moveSpec, Utility.GameConfigurationSerializer.AnimationParams animationParams)
        {
            if (entity.berryDepositInteractionType == Entity.BerryDepositInteractionType.None) return;

            var data = entity.animationData[0];

            if (data.animationState == Game.animationStates.run)
            {
                float runMultiplier = AnimatorHelper.GetRunMultiplier(entity, moveSpec, animationParams);
                dT = dT * runMultiplier;
            }

            data.animationCurrentTime += dT;
            UpdateAnimatorType(game, entity, data);

            var animationState = data.animationState;
            var states = Game.animationStates;

            if (entity.berryDepositInteractionType == Entity.BerryDepositInteractionType.Deposit && animationState != states.deposit)
            {
                AnimatorHelper.TransitionToNewState(data, states.deposit);
            }
            else if (entity.berryDepositInteractionType == Entity.BerryDepositInteractionType.Exit && animationState != states.exitBerry)
            {
                // if we're doing the Exit behavior, we know we're returning.

                // If the last berry we exited is also the final berry we need to end the game,
                // then we want our exit animation to snap to the frame where the body sets our position to the Berth position
                float normalizedTime = 0;

                Team team = game.gameState.teams[entity.teamColor.Index()];
                // When berryCount equals the number of entries in berryDepositIDs, the exit starts
                // part-way through. For example, with a normalized time of 0.5 and an exitBerry
                // duration of 1.2, the animation begins at 0.6.
                if (team.berryCount == team.berryDepositIDs.Count)
                {
                    normalizedTime = Game.gameConfiguration.animationParams.runner.berryExitWinFrameNormalizedTime * configMap[states.exitBerry].duration;
                }

                AnimatorHelper.TransitionToNewState(data, states.exitBerry, normalizedTime);
            }
            else if (animationState == states.deposit)
            {
                if (entity.berryDepositInteractionType == Entity.BerryDepositInteractionType.None)
                {
                    if (CheckFall(entity, data) == false)
                    {
                        if (CheckIdle(entity, data, null) == false)
                        {
                            CheckRun(entity, data, game);
                        }
                    }
                }
            }

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }

        /// <summary>
        /// Returns true only when it moves to idle, and never while riding a snail. The deposit
        /// path passes a null input command.
        /// </summary>
        static bool CheckIdle(Entity entity, Data data, InputCommand? currentInputCommand)
        {
            bool didChange = false;
            if (AnimatorHelper.IsIdle(entity, currentInputCommand) && entity.isRidingSnail == false)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.idle);
                didChange = true;
            }

            return didChange;
        }
        static bool CheckRun(Entity entity, Data data, Game game)
        {
            bool didChange = false;
            if (AnimatorHelper.IsRunning(entity) == true)
            {
                // Starting to run from idle spawns a small dust entity; starting to run from any
                // other state does not.
                if (data.animationState == Game.animationStates.idle)
                {
                    game.AddDustEntity(entity, Game.animationStates.small);
                }
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.run);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckJump(Entity entity, Data data, Game game)
        {
            bool didChange = false;
            // Both conditions are required, being airborne and having the jump flag, so walking
            // off a ledge goes to fall instead of jump.
            if (entity.isGrounded == false && entity.didJump == true)
            {
                game.AddDustEntity(entity, Game.animationStates.small);
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.jump);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckFall(Entity entity, Data data)
        {
            bool didChange = false;
            if (entity.isGrounded == false)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.fall);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckLand(Entity entity, Data data)
        {
            bool didChange = false;
            if (entity.isGrounded == true)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.land);
                didChange = true;
            }

            return didChange;
        }

        /// <summary>
        /// Picks the runner animator type from the team, whether a berry is held, and the player's
        /// skin. Nothing changes when no player matches, or when the skin has no case here; for
        /// example, the black team lists no Checkers case, so a black Checkers runner keeps its
        /// previous type.
        /// </summary>
        public static void UpdateAnimatorType(Game game, Entity entity, Data data)
        {
            var player = game.gameState.GetPlayer(entity.actorNr, entity.inputID);

            if (player != null)
            {
                var team = game.GetEntityTeam(entity);

                if (entity.isHoldingBerry == true)
                {
                    // The black-team test reads the Team object, while the blue-or-gold choice
                    // uses the entity's own teamColor.
                    if (team.blackTeam == true)
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.BlackRunnerStripesBerry; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.BlackRunnerSkullBerry; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.BlackRunnerBandolierBerry; break;
                        }

                    }
                    else if (entity.teamColor == Team.Blue)
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.BlueRunnerStripesBerry; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.BlueRunnerSkullBerry; break;
                            case (Entity.EntitySkin.Checkers): data.animatorType = AnimatorType.BlueRunnerCheckersBerry; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.BlueRunnerBandolierBerry; break;
                        }
                    }
                    else
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.GoldRunnerStripesBerry; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.GoldRunnerSkullBerry; break;
                            case (Entity.EntitySkin.Checkers): data.animatorType = AnimatorType.GoldRunnerCheckersBerry; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.GoldRunnerBandolierBerry; break;
                        }
                    }
                }
                else
                {
                    if (team.blackTeam == true)
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.BlackRunnerStripes; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.BlackRunnerSkull; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.BlackRunnerBandolier; break;

                        }

                    }
                    else if (entity.teamColor == Team.Blue)
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.BlueRunnerStripes; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.BlueRunnerSkull; break;
                            case (Entity.EntitySkin.Checkers): data.animatorType = AnimatorType.BlueRunnerCheckers; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.BlueRunnerBandolier; break;
                        }
                    }
                    else
                    {
                        switch (player.entitySkin)
                        {
                            case (Entity.EntitySkin.Stripes): data.animatorType = AnimatorType.GoldRunnerStripes; break;
                            case (Entity.EntitySkin.Skull): data.animatorType = AnimatorType.GoldRunnerSkull; break;
                            case (Entity.EntitySkin.Checkers): data.animatorType = AnimatorType.GoldRunnerCheckers; break;
                            case (Entity.EntitySkin.Bandolier): data.animatorType = AnimatorType.GoldRunnerBandolier; break;
                        }
                    }
                }
            }
        }
    }
}

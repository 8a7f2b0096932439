/*
 * Animates a shield that follows its parent entity, found through game.GetParent. Each tick the
 * shield is hidden in the none state while the owner is depositing, being eaten or transforming.
 * Otherwise it mirrors whether the owner looks idle or moving. From idle or run it switches to
 * broken whenever its own collides flag is false, and it leaves broken once collides is true
 * again.
 */
namespace GameLogic.Animation
{
    public static class ShieldAnimator
    {
        public static ConfigMap configMap = null;

        public static void Update(Game game, Entity entity, float dT)
        {
            var data = entity.animationData[0];
            data.animationCurrentTime += dT;

            var states = Game.animationStates;

            Entity owner = game.GetParent(entity);

            if (ShouldHideShield(owner))
            {
                AnimatorHelper.TransitionToNewState(data, states.none);
            }
            else if (data.animationState == states.none)
            {
                if (ShouldHideShield(owner) == false)
                {
                    // Run and idle test opposite results of IsIdle, so leaving none always lands
                    // in one of them.
                    if (CheckRun(entity, owner, data) == false)
                    {
                        if (CheckIdle(entity, owner, data) == false)
                        {
                            CheckBreaking(entity, data);
                        }
                    }
                }
            }
            else if (data.animationState == states.idle)
            {
                if (CheckBreaking(entity, data) == false)
                {
                    CheckRun(entity, owner, data);
                }
            }
            else if (data.animationState == states.run)
            {
                if (CheckBreaking(entity, data) == false)
                {
                    CheckIdle(entity, owner, data);
                }
            }
            else if (data.animationState == states.broken)
            {
                // A broken shield stays broken until collides is true again, and then it picks run
                // or idle from the owner.
                if (entity.collides == true)
                {
                    if (CheckRun(entity, owner, data) == false)
                    {
                        CheckIdle(entity, owner, data);
                    }
                }
            }

            AnimatorHelper.UpdateCurrentTime(data, configMap);
        }

        static bool ShouldHideShield(Entity owner)
        {
            // Any one of these three owner conditions hides the shield, whatever state it was in.
            return owner.berryDepositInteractionType != Entity.BerryDepositInteractionType.None || owner.isBeingEatenBySnail || owner.IsTransforming();
        }

        static bool CheckBreaking(Entity entity, Data data)
        {
            bool didChange = false;
            if (entity.collides == false)
            {
                AnimatorHelper.TransitionToNewState(data, Game.animationStates.broken);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckRun(Entity entity, Entity owner, Data data)
        {
            bool didChange = false;
            var states = Game.animationStates;

            if (IsIdle(owner) == false)
            {
                AnimatorHelper.TransitionToNewState(data, states.run);
                didChange = true;
            }

            return didChange;
        }

        static bool CheckIdle(Entity entity, Entity owner, Data data)
        {
            bool didChange = false;
            var states = Game.animationStates;

            if (IsIdle(owner) == true)
            {
                AnimatorHelper.TransitionToNewState(data, states.idle);
                didChange = true;
            }

            return didChange;
        }

        static bool IsIdle(Entity owner)
        {
            var ownerData = owner.animationData[0];
            // A flying owner counts as idle only while hovering with dP.y at or below zero; for
            // example, flyIdle with dP.y = 0.5 counts as moving.
            return ownerData.animationState == Game.animationStates.idle || (ownerData.animationState == Game.animationStates.flyIdle && owner.dP.y <= 0.0f);
        }
    }
}

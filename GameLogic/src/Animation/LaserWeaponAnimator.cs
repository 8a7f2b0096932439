/*
 * Keeps the laser weapon layer in the entity's weapon slot in step with its body slot. Outside an
 * attack it copies the body's state and time each tick. After TransitionToAttack it plays the
 * attack on its own clock until the attack duration is reached, then snaps back to the body. The
 * animator type is chosen again on every update from the team and skin.
 */
namespace GameLogic.Animation
{
    public static class LaserWeaponAnimator
    {
        public static ConfigMap configMap;
        
        public static void Update(Game game, Entity entity, float dT)
        {
            var bodyData = entity.animationData[Data.MainIndex];
            var weaponData = entity.animationData[Data.WeaponIndex];

            UpdateAnimatorType(game, entity, weaponData);

            // Only the attack state advances on its own clock, and configMap needs an attack
            // entry. With an attack duration of 0.3, a time of 0.28 plus a dT of 0.03 gives 0.31,
            // so the weapon matches the body in this same update.
            if (weaponData.animationState == Game.animationStates.attack)
            {
                weaponData.animationCurrentTime += dT;
                if (weaponData.animationCurrentTime >= configMap[Game.animationStates.attack].duration)
                {
                    MatchBodyState(weaponData, bodyData);
                }
                else
                {
                    AnimatorHelper.UpdateCurrentTime(weaponData, configMap);
                }
            }
            else
            {
                MatchBodyState(weaponData, bodyData);
            }
        }

        private static void MatchBodyState(Data weaponData, Data bodyData)
        {
            weaponData.animationState = bodyData.animationState;
            weaponData.animationCurrentTime = bodyData.animationCurrentTime;
        }

        /// <summary>
        /// On the black team, the Skull skin gets the skull weapon and every other skin gets the
        /// stripes-bandolier weapon. Other teams get Gold when the team colour is Team.Red and Blue
        /// otherwise.
        /// </summary>
        private static void UpdateAnimatorType(Game game, Entity entity, Data weaponData)
        {
            var playerState = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            Team playerTeam = game.GetEntityTeam(entity);

            if (playerTeam.blackTeam)
            {
                if (playerState.entitySkin == Entity.EntitySkin.Skull)
                {
                    weaponData.animatorType = AnimatorType.BlackSkullLaserWeapon;
                }
                else
                {
                    weaponData.animatorType = AnimatorType.BlackStripesBandolierLaserWeapon;
                }
            }
            else
            {
                if (playerTeam.color == Team.Red)
                {
                    weaponData.animatorType = AnimatorType.GoldLaserWeapon;
                }
                else
                {
                    weaponData.animatorType = AnimatorType.BlueLaserWeapon;
                }
            }
        }

        /// <summary>
        /// Starts the weapon attack at time 0. The next Update adds dT, and copying from the body
        /// stops until the attack's duration passes.
        /// </summary>
        public static void TransitionToAttack(Game game, Entity entity)
        {
            var weaponData = entity.animationData[Data.WeaponIndex];

            AnimatorHelper.TransitionToNewState(weaponData, Game.animationStates.attack);
        }
    }
}

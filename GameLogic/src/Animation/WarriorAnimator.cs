/*
 * Picks and advances the three animation layers of a warrior entity each tick: body, wings and
 * weapon. The body's animator type depends on team color, main attack type and the player's skin,
 * and black teams remap some of those types. Wings take their type from team alone. The weapon
 * layer either copies the body's state and time, is handed to the laser animator, or is switched
 * off. The body must be updated before the wings and the weapon, because both read the body data
 * written in the same tick.
 */
using GameLogic.ServerCommands;

namespace GameLogic.Animation
{
    /// <summary>
    /// Holds no per-entity state of its own; everything it changes lives in the entity's
    /// animationData entries, so one static class serves every warrior.
    /// </summary>
    public static class WarriorAnimator
    {
        /// <summary>
        /// Config maps passed to the shared flyer animator for the body and wings layers; they must
        /// be assigned before the first Update, since they are read on every call.
        /// </summary>
        public static ConfigMap bodyConfigMap;
        public static ConfigMap wingsConfigMap;

        /// <summary>
        /// Expects entity.animationData to hold at least three entries, in the order body, wings,
        /// weapon.
        /// </summary>
        public static void Update(Game game, Entity entity, float dT,
            InputCommand currentInputCommand, InputCommand lastInputCommand)
        {
            Data bodyData = entity.animationData[0];
            // The animator type is chosen before the body is advanced, so FlyerAnimator sees this
            // tick's type.
            UpdateAnimatorType(game, entity, bodyData);
            // Body movement animation reuses the generic flyer logic, fed with the warrior's move
            // spec and its warrior animation parameters.
            FlyerAnimator.UpdateBody(game, entity, currentInputCommand, lastInputCommand, bodyData, dT, bodyConfigMap, WarriorBrain.moveSpec,
                Game.gameConfiguration.animationParams.warrior);

            Data wingsData = entity.animationData[1];
            UpdateWingsAnimatorType(game, entity, wingsData);
            // Wings are advanced from the body data, so this has to run after the body update
            // above.
            FlyerAnimator.UpdateWings(game, entity, bodyData, wingsData, dT, wingsConfigMap);

            // The weapon layer is driven last because the morning star case copies the body's
            // state and time, which are final only at this point.
            Data weaponData = entity.animationData[2];
            switch (entity.mainAttackType)
            {
                case Attack.Type.MorningStar:
                    weaponData.animatorType = AnimatorType.MorningStarWeapon;
                    // During an attack phase the weapon plays its attack state on its own;
                    // otherwise it mirrors whatever state the body is in.
                    if (AttackSystem.InAttackPhase(entity))
                        weaponData.animationState = Game.animationStates.attack;
                    else
                        weaponData.animationState = bodyData.animationState;
                    // Time is always taken from the body, in both cases, so the weapon frame stays
                    // in step with the body frame.
                    weaponData.animationCurrentTime = bodyData.animationCurrentTime;
                    break;
                // The laser weapon is handled entirely by LaserWeaponAnimator; weaponData is not
                // touched here.
                case Attack.Type.Laser:
                    LaserWeaponAnimator.Update(game, entity, dT);
                    break;
                // Any other attack type, KFP3 included, hides the weapon layer, even though KFP3
                // gets a morning star body type in UpdateAnimatorType.
                default:
                    weaponData.animatorType = AnimatorType.None;
                    break;
            }
        }

        /// <summary>
        /// Returns early, leaving data.animatorType unchanged, when no player matches the entity's
        /// actor number and input ID. A skin or attack type not covered below also leaves the
        /// previous type in place.
        /// </summary>
        private static void UpdateAnimatorType(Game game, Entity entity, Data data)
        {
            Player player = game.gameState.GetPlayer(entity.actorNr, entity.inputID);
            if (player == null) return;
            // The team is looked up only for the black team check at the end; the blue or gold
            // choice comes from entity.teamColor.
            Team team = game.GetEntityTeam(entity);

            // Only Team.Blue takes the blue types; every other team color falls to the gold
            // branch.
            if (entity.teamColor == Team.Blue)
            {
                switch (entity.mainAttackType)
                {
                    // Swords have a slash and a stab variant per skin; the warrior parameter
                    // slashAttackAnimation picks between them for every skin.
                    case Attack.Type.Sword:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.BlueStripesSwordSlash;
                                else
                                    data.animatorType = AnimatorType.BlueStripesSwordStab;
                                break;
                            case Entity.EntitySkin.Skull:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.BlueSkullSwordSlash;
                                else
                                    data.animatorType = AnimatorType.BlueSkullSwordStab;
                                break;
                            case Entity.EntitySkin.Checkers:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.BlueCheckersSwordSlash;
                                else
                                    data.animatorType = AnimatorType.BlueCheckersSwordStab;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.BlueBandolierSwordSlash;
                                else
                                    data.animatorType = AnimatorType.BlueBandolierSwordStab;
                                break;
                        }
                        break;
                    // MorningStar and KFP3 share the same body types.
                    case Attack.Type.MorningStar:
                    case Attack.Type.KFP3:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                data.animatorType = AnimatorType.BlueStripesMorningStar;
                                break;
                            case Entity.EntitySkin.Skull:
                                data.animatorType = AnimatorType.BlueSkullMorningStar;
                                break;
                            case Entity.EntitySkin.Checkers:
                                data.animatorType = AnimatorType.BlueCheckersMorningStar;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                data.animatorType = AnimatorType.BlueBandolierMorningStar;
                                break;
                        }
                        break;
                    case Attack.Type.Laser:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                data.animatorType = AnimatorType.BlueStripesLaser;
                                break;
                            case Entity.EntitySkin.Skull:
                                data.animatorType = AnimatorType.BlueSkullLaser;
                                break;
                            case Entity.EntitySkin.Checkers:
                                data.animatorType = AnimatorType.BlueCheckersLaser;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                data.animatorType = AnimatorType.BlueBandolierLaser;
                                break;
                        }
                        break;
                    // Lance has a single type per color and ignores the skin.
                    case Attack.Type.Lance:
                        data.animatorType = AnimatorType.BlueLance;
                        break;
                }
            }
            else
            {
                // Mirrors the blue branch with gold types. For example, a red entity with a laser
                // and the Skull skin gets GoldSkullLaser.
                switch (entity.mainAttackType)
                {
                    case Attack.Type.Sword:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.GoldStripesSwordSlash;
                                else
                                    data.animatorType = AnimatorType.GoldStripesSwordStab;
                                break;
                            case Entity.EntitySkin.Skull:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.GoldSkullSwordSlash;
                                else
                                    data.animatorType = AnimatorType.GoldSkullSwordStab;
                                break;
                            case Entity.EntitySkin.Checkers:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.GoldCheckersSwordSlash;
                                else
                                    data.animatorType = AnimatorType.GoldCheckersSwordStab;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                if (Game.gameConfiguration.animationParams.warrior.slashAttackAnimation)
                                    data.animatorType = AnimatorType.GoldBandolierSwordSlash;
                                else
                                    data.animatorType = AnimatorType.GoldBandolierSwordStab;
                                break;
                        }
                        break;
                    case Attack.Type.MorningStar:
                    case Attack.Type.KFP3:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                data.animatorType = AnimatorType.GoldStripesMorningStar;
                                break;
                            case Entity.EntitySkin.Skull:
                                data.animatorType = AnimatorType.GoldSkullMorningStar;
                                break;
                            case Entity.EntitySkin.Checkers:
                                data.animatorType = AnimatorType.GoldCheckersMorningStar;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                data.animatorType = AnimatorType.GoldBandolierMorningStar;
                                break;
                        }
                        break;
                    case Attack.Type.Laser:
                        switch (player.entitySkin)
                        {
                            case Entity.EntitySkin.Stripes:
                                data.animatorType = AnimatorType.GoldStripesLaser;
                                break;
                            case Entity.EntitySkin.Skull:
                                data.animatorType = AnimatorType.GoldSkullLaser;
                                break;
                            case Entity.EntitySkin.Checkers:
                                data.animatorType = AnimatorType.GoldCheckersLaser;
                                break;
                            case Entity.EntitySkin.Bandolier:
                                data.animatorType = AnimatorType.GoldBandolierLaser;
                                break;
                        }
                        break;
                    case Attack.Type.Lance:
                        data.animatorType = AnimatorType.GoldLance;
                        break;
                }
            }

            // Runs after the color choice and overrides it for black teams. Only the Skull,
            // Stripes and Bandolier sword stab, morning star and laser types have black versions,
            // so slash swords, Checkers types and lances keep their blue or gold type.
            if (team.blackTeam)
            {
                // Example: a blue Skull morning star warrior on a black team goes from
                // BlueSkullMorningStar to BlackSkullMorningStar.
                switch (data.animatorType)
                {
                    case AnimatorType.BlueSkullSwordStab:
                    case AnimatorType.GoldSkullSwordStab:
                        data.animatorType = AnimatorType.BlackSkullSwordStab;
                        break;
                    case AnimatorType.BlueStripesSwordStab:
                    case AnimatorType.GoldStripesSwordStab:
                        data.animatorType = AnimatorType.BlackStripesSwordStab;
                        break;
                    case AnimatorType.BlueBandolierSwordStab:
                    case AnimatorType.GoldBandolierSwordStab:
                        data.animatorType = AnimatorType.BlackBandolierSwordStab;
                        break;
                    case AnimatorType.BlueBandolierMorningStar:
                    case AnimatorType.GoldBandolierMorningStar:
                        data.animatorType = AnimatorType.BlackBandolierMorningStar;
                        break;
                    case AnimatorType.BlueSkullMorningStar:
                    case AnimatorType.GoldSkullMorningStar:
                        data.animatorType = AnimatorType.BlackSkullMorningStar;
                        break;
                    case AnimatorType.BlueStripesMorningStar:
                    case AnimatorType.GoldStripesMorningStar:
                        data.animatorType = AnimatorType.BlackStripesMorningStar;
                        break;
                    case AnimatorType.BlueBandolierLaser:
                    case AnimatorType.GoldBandolierLaser:
                        data.animatorType = AnimatorType.BlackBandolierLaser;
                        break;
                    case AnimatorType.BlueSkullLaser:
                    case AnimatorType.GoldSkullLaser:
                        data.animatorType = AnimatorType.BlackSkullLaser;
                        break;
                    case AnimatorType.BlueStripesLaser:
                    case AnimatorType.GoldStripesLaser:
                        data.animatorType = AnimatorType.BlackStripesLaser;
                        break;
                }
            }
        }

        /// <summary>
        /// Wings ignore skin and attack type.
        /// </summary>
        private static void UpdateWingsAnimatorType(Game game, Entity entity, Data data)
        {
            Team team = game.GetEntityTeam(entity);
            // The black team check wins over color; otherwise Red gives gold wings and every other
            // color gives blue wings, the reverse of the body's test on Blue.
            if (team.blackTeam)
                data.animatorType = AnimatorType.BlackWarriorWings;
            else
                data.animatorType = entity.teamColor == Team.Red ? AnimatorType.GoldWarriorWings : AnimatorType.BlueWarriorWings;
        }
    }
}

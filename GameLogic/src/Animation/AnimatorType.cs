/*
 * Enumerates animation identifiers: runners by team (Blue, Gold, Black) and pattern, the same
 * runners carrying a berry, warriors by weapon, bare weapons, queens, wings, the snail, berry
 * stacks, effects and transform-gate states. PlayerAnimatorType lists one entry per player form.
 * No values are assigned, so each member is numbered by its position from 0.
 */
namespace GameLogic.Animation
{
    public enum AnimatorType
    {
        /// <summary>
        /// None is 0, the default value of an unset field of this type.
        /// </summary>
        None,
        BlueRunnerSkull,
        BlueRunnerStripes,
        BlueRunnerCheckers,
        BlueRunnerBandolier,
        GoldRunnerSkull,
        GoldRunnerStripes,
        GoldRunnerCheckers,
        GoldRunnerBandolier,
        /// <summary>
        /// Black runners have no Checkers variant, unlike Blue and Gold.
        /// </summary>
        BlackRunnerSkull,
        BlackRunnerStripes,
        BlackRunnerBandolier,
        /// <summary>
        /// The berry variants repeat the runner list in the same team and pattern order.
        /// </summary>
        BlueRunnerSkullBerry,
        BlueRunnerStripesBerry,
        BlueRunnerCheckersBerry,
        BlueRunnerBandolierBerry,
        GoldRunnerSkullBerry,
        GoldRunnerStripesBerry,
        GoldRunnerCheckersBerry,
        GoldRunnerBandolierBerry,
        BlackRunnerSkullBerry,
        BlackRunnerStripesBerry,
        BlackRunnerBandolierBerry,
        BlueBandolierSwordSlash,
        BlueBandolierSwordStab,
        BlueCheckersSwordSlash,
        BlueCheckersSwordStab,
        BlueSkullSwordSlash,
        BlueSkullSwordStab,
        BlueStripesSwordSlash,
        BlueStripesSwordStab,
        /// <summary>
        /// BlueLance sits among the sword entries, while GoldLance comes after the Black stabs.
        /// Inserting a member anywhere shifts the number of every member after it.
        /// </summary>
        BlueLance,
        GoldBandolierSwordSlash,
        GoldBandolierSwordStab,
        GoldCheckersSwordSlash,
        GoldCheckersSwordStab,
        GoldSkullSwordSlash,
        GoldSkullSwordStab,
        GoldStripesSwordSlash,
        GoldStripesSwordStab,
        BlackStripesSwordStab,
        BlackBandolierSwordStab,
        BlackSkullSwordStab,
        GoldLance,
        BlueBandolierMorningStar,
        BlueCheckersMorningStar,
        BlueSkullMorningStar,
        BlueStripesMorningStar,
        GoldBandolierMorningStar,
        GoldCheckersMorningStar,
        GoldSkullMorningStar,
        GoldStripesMorningStar,
        BlackBandolierMorningStar,
        BlackSkullMorningStar,
        BlackStripesMorningStar,
        BlueBandolierLaser,
        BlueCheckersLaser,
        BlueSkullLaser,
        BlueStripesLaser,
        GoldBandolierLaser,
        GoldCheckersLaser,
        GoldSkullLaser,
        GoldStripesLaser,
        BlackBandolierLaser,
        BlackSkullLaser,
        BlackStripesLaser,
        MorningStarWeapon,
        BlueLaserWeapon,
        GoldLaserWeapon,
        BlackSkullLaserWeapon,
        BlackStripesBandolierLaserWeapon,
        Shield,
        BlueQueen,
        GoldQueen,
        BlackQueen,
        GoldWarriorWings,
        GoldQueenWings,
        BlueWarriorWings,
        BlueQueenWings,
        BlackWarriorWings,
        BlackQueenWings,
        Snail,
        BerryStack,
        UpsideDownBerryStack,
        Dust,
        BlueLaserShot,
        GoldLaserShot,
        BlueMuzzleFlash,
        GoldMuzzleFlash,
        QueenSpawn,
        TransformGate,
        TransformGateSwordUpgrade,
        TransformGateMorningStarUpgrade,
        TransformGateLaserUpgrade,
        TransformGateSpeedUpgrade,
        TransformGateShieldUpgrade,
        TransformGateLanceUpgrade,
        TransformGateNoUpgrade,
        BerryOffering,
        BerryOfferingAlternate,
        /// <summary>
        /// End is last, so its value equals the number of members before it.
        /// </summary>
        End
    }

    /// <summary>
    /// None through Queen are numbered 0 to 6 by position.
    /// </summary>
    public enum PlayerAnimatorType
    {
        None,
        Runner,
        WarriorSword,
        WarriorMorningStar,
        WarriorLance,
        WarriorLaser,
        Queen,
    }
}

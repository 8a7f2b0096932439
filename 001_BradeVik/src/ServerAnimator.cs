using GameLogic.Animation;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using GameLogic;

/// <summary>
/// Applies animation state supplied by the server to a local animator, choosing and loading the
/// right controller for each animator type.
/// </summary>
public static class ServerAnimator 
{
 
    public static void Awake(Animator animator)
    {
        // Speed 0 stops the animator advancing by itself; the displayed frame comes only from the
        // normalised time passed to Play.
        animator.speed = 0;
    }

    public static void Update(Animator animator, GameLogic.Animation.Data data, ConfigMap configMap, GameLogic.Animation.AnimatorType lastAnimatorType, SpriteRenderer spriteRenderer, bool facingRight, bool updateAnimator = true)
    {
        // Type 0 means no animation, and a time scale of zero pauses updates, leaving the last
        // frame showing.
        if (data.animatorType != 0 && Time.timeScale > 0f)
        {
            if (updateAnimator) 
            {
                UpdateAnimatorController(animator, data, lastAnimatorType);
            }

            // Facing is applied even when the controller is not updated.
            UpdateFacingDirection(facingRight, spriteRenderer);

            // A state missing from the config map is logged rather than played.
            if (configMap.TryGetValue(data.animationState, out var config))
            {
                // Playing on an inactive object is skipped.
                if (config != null && animator.gameObject.activeSelf)
                {
                    var normalizedTime = 0f;
                    // A zero duration stays at time 0 and avoids dividing by zero.
                    if (config.duration != 0)
                    {
                        // Capped just under 1 so a looping clip does not wrap to its first frame
                        // at the end; 30 of 60 time units gives 0.5.
                        normalizedTime = GameLogic.Math.Mathf.Clamp(0f, (float)data.animationCurrentTime / config.duration, .9999999f);
                    }
                    animator.Play(data.animationState, 0, normalizedTime);
                }
            }
            else
            {
                // The entity lookup only enriches the log message.
                var entity = spriteRenderer.GetComponent<EntityState>();
                string entityString = "";
                if (entity != null)
                {
                    entityString += " EntityType from server(interpolated): " + entity.entityStateForVisuals.entityType;
                }
                Debug.Log(spriteRenderer.gameObject + ": Animation state " + data.animationState + " not valid for animatorType " + data.animatorType + entityString);
            }
        }
    }

    public static void UpdateAnimatorController(Animator animator, GameLogic.Animation.Data data, GameLogic.Animation.AnimatorType lastAnimatorType)
    {
        // Swapping the controller resets the animator, so it is done only when the type actually
        // changes.
        if(lastAnimatorType != data.animatorType) 
        {
            animator.runtimeAnimatorController = AnimatorControllerForAnimatorType(data.animatorType);

            // Reads state info after the swap to play it again on the new controller, keeping the
            // time.
            var oldState = animator.GetCurrentAnimatorStateInfo(0);
            animator.Play(oldState.fullPathHash, 0, oldState.normalizedTime);
        }
    }

    /// <summary>
    /// Maps an animator type to an asset name and, for some types, a full asset path; types with
    /// only a name are loaded by name alone.
    /// </summary>
    static void AnimatorControllerPathForAnimatorType(AnimatorType type, out string path, out string name)
    {
        // Both outputs start null, so a case that sets only the name leaves the path null.
        path = null;
        name = null;

        switch (type)
        {
            case GameLogic.Animation.AnimatorType.BaseBlueRunnerStripes:
                path = "Assets/Animations/Runner/Blue/Stripes/BlueRunnerStripesOverrideController.overrideController";
                name = "BlueRunnerStripesOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueRunnerCheckers:
                path = "Assets/Animations/Runner/Blue/Checkers/BlueRunnerCheckersOverrideController.overrideController";
                name = "BlueRunnerCheckersOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueRunnerSkull:
                path = "Assets/Animations/Runner/Blue/Skull/BlueRunnerSkullOverrideController.overrideController";
                name = "BlueRunnerSkullOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueRunnerBandolier:
                path = "Assets/Animations/Runner/Blue/Bandolier/BlueRunnerBandolierOverrideController.overrideController";
                name = "BlueRunnerBandolierOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackRunnerStripes:
                name = "BlackRunnerStripesOverrideController";
                path = "Assets/Animations/Runner/Black/Stripes/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackRunnerSkull:
                name = "BlackRunnerSkullOverrideController";
                path = "Assets/Animations/Runner/Black/Skull/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackRunnerBandolier:
                name = "BlackRunnerBandolierOverrideController";
                path = "Assets/Animations/Runner/Black/Bandolier/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldRunnerStripes:
                path = "Assets/Animations/Runner/Gold/Stripes/GoldRunnerStripesOverrideController.overrideController";
                name = "GoldRunnerStripesOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldRunnerCheckers:
                path = "Assets/Animations/Runner/Gold/Checkers/GoldRunnerCheckersOverrideController.overrideController";
                name = "GoldRunnerCheckersOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldRunnerSkull:
                path = "Assets/Animations/Runner/Gold/Skull/GoldRunnerSkullOverrideController.overrideController";
                name = "GoldRunnerSkullOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldRunnerBandolier:
                path = "Assets/Animations/Runner/Gold/Bandolier/GoldRunnerBandolierOverrideController.overrideController";
                name = "GoldRunnerBandolierOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlueRunnerStripes:
                path = "Assets/Animations/Runner/Blue/Stripes/BlueRunnerStripesBerryOverrideController.overrideController";
                name = "BlueRunnerStripesBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlueRunnerCheckers:
                path = "Assets/Animations/Runner/Blue/Checkers/BlueRunnerCheckersBerryOverrideController.overrideController";
                name = "BlueRunnerCheckersBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlueRunnerSkull:
                path = "Assets/Animations/Runner/Blue/Skull/BlueRunnerSkullBerryOverrideController.overrideController";
                name = "BlueRunnerSkullBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlueRunnerBandolier:
                path = "Assets/Animations/Runner/Blue/Bandolier/BlueRunnerBandolierBerryOverrideController.overrideController";
                name = "BlueRunnerBandolierBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlackRunnerStripes:
                name = "BlackRunnerStripesBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Stripes/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlackRunnerSkull:
                name = "BlackRunnerSkullBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Skull/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryBlackRunnerBandolier:
                name = "BlackRunnerBandolierBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Bandolier/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryGoldRunnerStripes:
                path = "Assets/Animations/Runner/Gold/Stripes/GoldRunnerStripesBerryOverrideController.overrideController";
                name = "GoldRunnerStripesBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryGoldRunnerCheckers:
                path = "Assets/Animations/Runner/Gold/Checkers/GoldRunnerCheckersBerryOverrideController.overrideController";
                name = "GoldRunnerCheckersBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryGoldRunnerSkull:
                path = "Assets/Animations/Runner/Gold/Skull/GoldRunnerSkullBerryOverrideController.overrideController";
                name = "GoldRunnerSkullBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BerryGoldRunnerBandolier:
                path = "Assets/Animations/Runner/Gold/Bandolier/GoldRunnerBandolierBerryOverrideController.overrideController";
                name = "GoldRunnerBandolierBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueBandolierSwordDive:
                name = "BlueBandolierSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueBandolierSwordSlash:
                name = "BlueBandolierSwordAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueCheckersSwordDive:
                name = "BlueCheckersSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueCheckersSwordSlash:
                name = "BlueCheckersSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueSkullSwordDive:
                name = "BlueSkullSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueSkullSwordSlash:
                name = "BlueSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueStripesSwordDive:
                name = "BlueStripesSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueStripesSwordSlash:
                name = "BlueStripesSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueBandolierMeteorMorningStarSlash:
                name = "BlueBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueCheckersMorningStarSlash:
                name = "BlueCheckersMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueSkullMorningStarSlash:
                name = "BlueSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueStripesMorningStarSlash:
                name = "BlueStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldBandolierMorningStarSlash:
                name = "GoldBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldCheckersMorningStarSlash:
                name = "GoldCheckersMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldSkullMorningStarSlash:
                name = "GoldSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldStripesMorningStarSlash:
                name = "GoldStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackBandolierMorningStarSlash:
                path = "Assets/Animations/Warrior/Black/Bandolier/MorningStar/BlackBandolierMorningStarOverrideController.overrideController";
                name = "BlackBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackSkullMorningStarSlash:
                path = "Assets/Animations/Warrior/Black/Skull/MorningStar/BlackSkullMorningStarOverrideController.overrideController";
                name = "BlackSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackStripesMorningStarSlash:
                path = "Assets/Animations/Warrior/Black/Stripes/MorningStar/BlackStripesMorningStarOverrideController.overrideController";
                name = "BlackStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueBandolierLaserShoot:
                name = "BlueBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueCheckersLaserShoot:
                name = "BlueCheckersLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueSkullLaserShoot:
                name = "BlueSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueStripesLaserShoot:
                name = "BlueStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldBandolierLaserShoot:
                name = "GoldBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldCheckersLaserShoot:
                name = "GoldCheckersLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldSkullLaserShoot:
                name = "GoldSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldStripesLaserShoot:
                name = "GoldStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackBandolierLaserShoot:
                path = "Assets/Animations/Warrior/Black/Bandolier/Laser/BlackBandolierLaserOverrideController.overrideController";
                name = "BlackBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackSkullLaserShoot:
                path = "Assets/Animations/Warrior/Black/Skull/Laser/BlackSkullLaserOverrideController.overrideController";
                name = "BlackSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackStripesLaserShoot:
                path = "Assets/Animations/Warrior/Black/Stripes/Laser/BlackStripesLaserOverrideController.overrideController";
                name = "BlackStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueBandolierSwordLanceDive:
                name = "BlueLanceOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldBandolierSwordDive:
                name = "GoldBandolierSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldBandolierSwordSlash:
                name = "GoldBandolierSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldCheckersSwordDive:
                name = "GoldCheckersSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldCheckersSwordSlash:
                name = "GoldCheckersSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldSkullSwordDive:
                name = "GoldSkullSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldSkullSwordSlash:
                name = "GoldSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldStripesSwordDive:
                name = "GoldStripesSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldStripesSwordSlash:
                name = "GoldStripesSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackBandolierSwordDive:
                path = "Assets/Animations/Warrior/Black/Bandolier/Sword/BlackBandolierSwordOverrideController.overrideController";
                name = "BlackBandolierSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackSkullSwordDive:
                path = "Assets/Animations/Warrior/Black/Skull/Sword/BlackSkullSwordOverrideController.overrideController";
                name = "BlackSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackStripesSwordDive:
                path = "Assets/Animations/Warrior/Black/Stripes/Sword/BlackStripesSwordOverrideController.overrideController";
                name = "BlackStripesSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseRedBandolierSwordLanceDive:
                name = "RedLanceOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BaseWarriorWingsBlue:
                name = "BlueWarriorWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseWarriorWingsRed:
                name = "RedWarriorWingsAnimationControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.BaseWarriorWingsBlack:
                path = "Assets/Animations/Warrior/Black/Wings/BlackWarriorWingsAnimationControllerOverride.overrideController";
                name = "BlackWarriorWingsAnimationControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlueQueen:
                name = "BlueQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseGoldQueen:
                name = "GoldQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseBlackQueen:
                path = "Assets/Animations/Queen/Black/BlackQueenAnimationController.overrideController";
                name = "BlackQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseQueenWingsBlue:
                name = "BlueQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseQueenWingsGold:
                name = "GoldQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BaseQueenWingsBlack:
                path = "Assets/Animations/Queen/Black/BlackQueenWingsAnimationController.overrideController";
                name = "BlackQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.Dust:
                name = "DustAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.LaserShotGold:
                name = "GoldLaserShotAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.LaserShotBlue:
                name = "BlueLaserShotOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.Snail:
                name = "SnailAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BerryStack:
                name = "BerryStackAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.UpsideDownBerryStack:
                name = "UpsideDownBerryStackAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.LaserMuzzleFlashBlue:
                name = "BlueLaserMuzzleFlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.LaserMuzzleFlashGold:
                name = "GoldLaserMuzzleFlashAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.QueenSpawn:
                name = "QueenSpawnAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.WeaponOverrideMorningStar:
                name = "MorningStarWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.WeaponOverrideLaserBlue:
                name = "BlueLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.WeaponOverrideLaserGold:
                name = "GoldLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.WeaponOverrideLaserBlackSkull:
                path = "Assets/Animations/Attacks/Laser/Black/Skull/BlackSkullLaserWeaponOverrideController.overrideController";
                name = "BlackSkullLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.WeaponOverrideLaserBlackStripesBandolier:
                path = "Assets/Animations/Attacks/Laser/Black/StripesBandolier/BlackStripesBandolierLaserWeaponOverrideController.overrideController";
                name = "BlackStripesBandolierLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.TransformGate:
                name = "TransformGateAnimator";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateSwordUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/Sword/TransformGateSwordUpgradeAnimator.controller";
                name = "TransformGateSwordUpgradeAnimator";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateMorningStarUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/MorningStar/TransformGateMorningStarUpgradeControllerOverride.overrideController";
                name = "TransformGateMorningStarUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateLaserUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/Laser/TransformGateLaserUpgradeControllerOverride.overrideController";
                name = "TransformGateLaserUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateSpeedUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/Speed/TransformGateSpeedUpgradeControllerOverride.overrideController";
                name = "TransformGateSpeedUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateLanceUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/Lance/TransformGateLanceUpgradeControllerOverride.overrideController";
                name = "TransformGateLanceUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateShieldUpgrade:
                path = "Assets/Animations/TransformGate/Upgrade/Shield/TransformGateShieldUpgradeControllerOverride.overrideController";
                name = "TransformGateShieldUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateNone:
                path = "Assets/Animations/TransformGate/Upgrade/None/TransformGateNoneUpgradeControllerOverride.overrideController";
                name = "TransformGateNoneUpgradeControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.BerryOffering:
                path = "Assets/Animations/BerryOffering/BerryOfferingAnimationController.controller";
                name = "BerryOfferingAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BerryOfferingAlternate:
                path = "Assets/Animations/BerryOffering/BerryOfferingAlternateOverrideController.overrideController";
                name = "BerryOfferingAlternateOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.Shield:
                path = "Assets/Animations/Shield/ShieldAnimationController.controller";
                name = "ShieldAnimationController";
                break;
            default:
                // Unknown types get an empty name, which callers treat as having no controller.
                name = "";
                break;
        }
    }

    /// <summary>
    /// Loads every named controller ahead of use, one per frame step, so later swaps do not wait on
    /// loading.
    /// </summary>
    public static IEnumerator PrefetchAnimatorControllers()
    {
        // Only type values 1 to 99 are covered; 0 is skipped as no animation, and types from 100
        // upward are never prefetched.
        for(int type = 1; type < 100; type++)
        {
            AnimatorControllerPathForAnimatorType((AnimatorType)type, out _, out var name);
            if (name != null && name != "")
            {
                yield return GameManager.GMInstance.assetSystem.PrefetchAssetAsync<RuntimeAnimatorController>(name);
            }
        }
        yield break;
    }

    public static RuntimeAnimatorController AnimatorControllerForAnimatorType(GameLogic.Animation.AnimatorType type)
    {
        AnimatorControllerPathForAnimatorType(type, out var path, out var name);
        // A path, when given, is passed together with the name to the asset system.
        if (path != null && path != "")
        {
            return GameManager.GMInstance.assetSystem.LoadAsset<RuntimeAnimatorController>(name, path);
        }
        else if (name != null && name != "")
        {
            //Don't include path and extension
            return GameManager.GMInstance.assetSystem.LoadAsset<RuntimeAnimatorController>(name);
        }
        else
        {
            // Null is returned for unknown types, so the animator is left with no controller.
            return null;
        }
    }

    static void UpdateFacingDirection(bool facingRight, SpriteRenderer spriteRenderer)
    {
        if(spriteRenderer != null) 
        {
            // Sprites are drawn facing right, so flipping on facing left mirrors them.
            spriteRenderer.flipX = !facingRight;
        }
    }
}

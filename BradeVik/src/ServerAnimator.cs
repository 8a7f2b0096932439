/*
 * Plays animations dictated by entity data instead of letting Unity advance them. Animators are
 * frozen at speed zero, and each update jumps straight to the requested state at a time computed
 * from that data and a per-state duration. When the data's animator type differs from the caller's
 * last one, the matching controller is looked up by asset name, plus an asset path for some types,
 * and swapped in before playing. The sprite is flipped from the facing flag. A coroutine can
 * request every named controller from the asset system before its first swap.
 */
using GameLogic.Animation;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using GameLogic;

/// <summary>
/// Keeps no state of its own: the animator holds the current controller and pose, and the caller
/// must pass the previous animator type on every call.
/// </summary>
public static class ServerAnimator 
{
 
    public static void Awake(Animator animator)
    {
        // Speed zero stops the animator advancing by itself; frames change only when Update calls
        // Play with an explicit normalized time.
        animator.speed = 0;
    }

    /// <summary>
    /// Order per call: swap the controller if the type changed, flip the sprite, then jump to the
    /// state's frame. The swap comes first so Play targets a state in the new controller.
    /// </summary>
    public static void Update(Animator animator, GameLogic.Animation.Data data, ConfigMap configMap, GameLogic.Animation.AnimatorType lastAnimatorType, SpriteRenderer spriteRenderer, bool facingRight, bool updateAnimator = true)
    {
        // Type zero means no animation. While timeScale is zero everything is skipped, so the
        // pose, flip and controller stay frozen during a pause.
        if (data.animatorType != 0 && Time.timeScale > 0f)
        {
            // With updateAnimator false the controller is left unchanged even when the type
            // differs.
            if (updateAnimator) 
            {
                UpdateAnimatorController(animator, data, lastAnimatorType);
            }

            UpdateFacingDirection(facingRight, spriteRenderer);

            // configMap is looked up by the state; a missing entry means the state is not valid
            // for this animator and is only logged.
            if (configMap.TryGetValue(data.animationState, out var config))
            {
                // A null config or an inactive object skips playing; the flip above has still been
                // applied.
                if (config != null && animator.gameObject.activeSelf)
                {
                    var normalizedTime = 0f;
                    // A zero duration would divide by zero, so such states stay on their first
                    // frame.
                    if (config.duration != 0)
                    {
                        // The cast forces floating-point division whatever the field types.
                        // Example: current time 45 with duration 60 gives 0.75; 60 or more is held
                        // just under 1, keeping the last frame rather than reaching 1.0, which for
                        // a looping state is its start again.
                        normalizedTime = GameLogic.Math.Mathf.Clamp(0f, (float)data.animationCurrentTime / config.duration, .9999999f);
                    }
                    // Plays on layer 0 at the computed time; with speed zero the animator holds
                    // that frame until the next call.
                    animator.Play(data.animationState, 0, normalizedTime);
                }
            }
            else
            {
                // For the log only: looks for an EntityState on the sprite's object to add its
                // entity type to the message.
                var entity = spriteRenderer.GetComponent<EntityState>();
                string entityString = "";
                if (entity != null)
                {
                    entityString += " EntityType from server(interpolated): " + entity.entityStateForVisuals.entityType;
                }
                // Runs on every update while the state has no config, so the message repeats each
                // frame rather than once.
                Debug.Log(spriteRenderer.gameObject + ": Animation state " + data.animationState + " not valid for animatorType " + data.animatorType + entityString);
            }
        }
    }

    public static void UpdateAnimatorController(Animator animator, GameLogic.Animation.Data data, GameLogic.Animation.AnimatorType lastAnimatorType)
    {
        // Only a change of type swaps the controller; on a first call the caller's zero type
        // differs from any real type, so the controller is loaded then.
        if(lastAnimatorType != data.animatorType) 
        {
            // A null result, for a type with no mapped name, leaves the animator with no
            // controller.
            animator.runtimeAnimatorController = AnimatorControllerForAnimatorType(data.animatorType);

            // Reads the layer 0 state after the swap and plays it again at its normalized time;
            // Update then plays the data's state on top of it.
            var oldState = animator.GetCurrentAnimatorStateInfo(0);
            animator.Play(oldState.fullPathHash, 0, oldState.normalizedTime);
        }
    }

    /// <summary>
    /// Maps each animator type to the controller asset's name and, for some types, its full asset
    /// path including extension. Path stays null for types loaded by name alone, and name is empty
    /// for types without a case. Asset names do not always follow the enum name, e.g. GoldLance
    /// maps to RedLanceOverrideController, so look them up here rather than building them.
    /// </summary>
    static void AnimatorControllerPathForAnimatorType(AnimatorType type, out string path, out string name)
    {
        // Both start null so every case that sets only name leaves path null.
        path = null;
        name = null;

        switch (type)
        {
            case GameLogic.Animation.AnimatorType.BlueRunnerStripes:
                path = "Assets/Animations/Runner/Blue/Stripes/BlueRunnerStripesOverrideController.overrideController";
                name = "BlueRunnerStripesOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerCheckers:
                path = "Assets/Animations/Runner/Blue/Checkers/BlueRunnerCheckersOverrideController.overrideController";
                name = "BlueRunnerCheckersOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerSkull:
                path = "Assets/Animations/Runner/Blue/Skull/BlueRunnerSkullOverrideController.overrideController";
                name = "BlueRunnerSkullOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerBandolier:
                path = "Assets/Animations/Runner/Blue/Bandolier/BlueRunnerBandolierOverrideController.overrideController";
                name = "BlueRunnerBandolierOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerStripes:
                name = "BlackRunnerStripesOverrideController";
                // Path built from name; e.g. this yields
                // Assets/Animations/Runner/Black/Stripes/BlackRunnerStripesOverrideController.overrideController.
                path = "Assets/Animations/Runner/Black/Stripes/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerSkull:
                name = "BlackRunnerSkullOverrideController";
                path = "Assets/Animations/Runner/Black/Skull/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerBandolier:
                name = "BlackRunnerBandolierOverrideController";
                path = "Assets/Animations/Runner/Black/Bandolier/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerStripes:
                path = "Assets/Animations/Runner/Gold/Stripes/GoldRunnerStripesOverrideController.overrideController";
                name = "GoldRunnerStripesOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerCheckers:
                path = "Assets/Animations/Runner/Gold/Checkers/GoldRunnerCheckersOverrideController.overrideController";
                name = "GoldRunnerCheckersOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerSkull:
                path = "Assets/Animations/Runner/Gold/Skull/GoldRunnerSkullOverrideController.overrideController";
                name = "GoldRunnerSkullOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerBandolier:
                path = "Assets/Animations/Runner/Gold/Bandolier/GoldRunnerBandolierOverrideController.overrideController";
                name = "GoldRunnerBandolierOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerStripesBerry:
                path = "Assets/Animations/Runner/Blue/Stripes/BlueRunnerStripesBerryOverrideController.overrideController";
                name = "BlueRunnerStripesBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerCheckersBerry:
                path = "Assets/Animations/Runner/Blue/Checkers/BlueRunnerCheckersBerryOverrideController.overrideController";
                name = "BlueRunnerCheckersBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerSkullBerry:
                path = "Assets/Animations/Runner/Blue/Skull/BlueRunnerSkullBerryOverrideController.overrideController";
                name = "BlueRunnerSkullBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueRunnerBandolierBerry:
                path = "Assets/Animations/Runner/Blue/Bandolier/BlueRunnerBandolierBerryOverrideController.overrideController";
                name = "BlueRunnerBandolierBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerStripesBerry:
                name = "BlackRunnerStripesBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Stripes/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerSkullBerry:
                name = "BlackRunnerSkullBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Skull/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackRunnerBandolierBerry:
                name = "BlackRunnerBandolierBerryOverrideController";
                path = "Assets/Animations/Runner/Black/Bandolier/" + name + ".overrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerStripesBerry:
                path = "Assets/Animations/Runner/Gold/Stripes/GoldRunnerStripesBerryOverrideController.overrideController";
                name = "GoldRunnerStripesBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerCheckersBerry:
                path = "Assets/Animations/Runner/Gold/Checkers/GoldRunnerCheckersBerryOverrideController.overrideController";
                name = "GoldRunnerCheckersBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerSkullBerry:
                path = "Assets/Animations/Runner/Gold/Skull/GoldRunnerSkullBerryOverrideController.overrideController";
                name = "GoldRunnerSkullBerryOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldRunnerBandolierBerry:
                path = "Assets/Animations/Runner/Gold/Bandolier/GoldRunnerBandolierBerryOverrideController.overrideController";
                name = "GoldRunnerBandolierBerryOverrideController";
                break;
            // Cases that set only name, like this one, are loaded by name through the asset system
            // without a path.
            case GameLogic.Animation.AnimatorType.BlueBandolierSwordStab:
                name = "BlueBandolierSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueBandolierSwordSlash:
                name = "BlueBandolierSwordAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BlueCheckersSwordStab:
                name = "BlueCheckersSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueCheckersSwordSlash:
                name = "BlueCheckersSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueSkullSwordStab:
                name = "BlueSkullSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueSkullSwordSlash:
                name = "BlueSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueStripesSwordStab:
                name = "BlueStripesSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueStripesSwordSlash:
                name = "BlueStripesSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueBandolierMorningStar:
                name = "BlueBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueCheckersMorningStar:
                name = "BlueCheckersMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueSkullMorningStar:
                name = "BlueSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueStripesMorningStar:
                name = "BlueStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldBandolierMorningStar:
                name = "GoldBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldCheckersMorningStar:
                name = "GoldCheckersMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldSkullMorningStar:
                name = "GoldSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldStripesMorningStar:
                name = "GoldStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackBandolierMorningStar:
                path = "Assets/Animations/Warrior/Black/Bandolier/MorningStar/BlackBandolierMorningStarOverrideController.overrideController";
                name = "BlackBandolierMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackSkullMorningStar:
                path = "Assets/Animations/Warrior/Black/Skull/MorningStar/BlackSkullMorningStarOverrideController.overrideController";
                name = "BlackSkullMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackStripesMorningStar:
                path = "Assets/Animations/Warrior/Black/Stripes/MorningStar/BlackStripesMorningStarOverrideController.overrideController";
                name = "BlackStripesMorningStarOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueBandolierLaser:
                name = "BlueBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueCheckersLaser:
                name = "BlueCheckersLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueSkullLaser:
                name = "BlueSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueStripesLaser:
                name = "BlueStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldBandolierLaser:
                name = "GoldBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldCheckersLaser:
                name = "GoldCheckersLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldSkullLaser:
                name = "GoldSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldStripesLaser:
                name = "GoldStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackBandolierLaser:
                path = "Assets/Animations/Warrior/Black/Bandolier/Laser/BlackBandolierLaserOverrideController.overrideController";
                name = "BlackBandolierLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackSkullLaser:
                path = "Assets/Animations/Warrior/Black/Skull/Laser/BlackSkullLaserOverrideController.overrideController";
                name = "BlackSkullLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackStripesLaser:
                path = "Assets/Animations/Warrior/Black/Stripes/Laser/BlackStripesLaserOverrideController.overrideController";
                name = "BlackStripesLaserOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueLance:
                name = "BlueLanceOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldBandolierSwordStab:
                name = "GoldBandolierSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldBandolierSwordSlash:
                name = "GoldBandolierSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldCheckersSwordStab:
                name = "GoldCheckersSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldCheckersSwordSlash:
                name = "GoldCheckersSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldSkullSwordStab:
                name = "GoldSkullSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldSkullSwordSlash:
                name = "GoldSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldStripesSwordStab:
                name = "GoldStripesSwordDiveSlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldStripesSwordSlash:
                name = "GoldStripesSwordOverrideController";
                break;
            // Each of these stab types maps to the single sword controller for its pattern, with
            // no separate dive-slash asset.
            case GameLogic.Animation.AnimatorType.BlackBandolierSwordStab:
                path = "Assets/Animations/Warrior/Black/Bandolier/Sword/BlackBandolierSwordOverrideController.overrideController";
                name = "BlackBandolierSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackSkullSwordStab:
                path = "Assets/Animations/Warrior/Black/Skull/Sword/BlackSkullSwordOverrideController.overrideController";
                name = "BlackSkullSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackStripesSwordStab:
                path = "Assets/Animations/Warrior/Black/Stripes/Sword/BlackStripesSwordOverrideController.overrideController";
                name = "BlackStripesSwordOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldLance:
                name = "RedLanceOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueWarriorWings:
                name = "BlueWarriorWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.GoldWarriorWings:
                name = "RedWarriorWingsAnimationControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.BlackWarriorWings:
                path = "Assets/Animations/Warrior/Black/Wings/BlackWarriorWingsAnimationControllerOverride.overrideController";
                name = "BlackWarriorWingsAnimationControllerOverride";
                break;
            case GameLogic.Animation.AnimatorType.BlueQueen:
                name = "BlueQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.GoldQueen:
                name = "GoldQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BlackQueen:
                path = "Assets/Animations/Queen/Black/BlackQueenAnimationController.overrideController";
                name = "BlackQueenAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BlueQueenWings:
                name = "BlueQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.GoldQueenWings:
                name = "GoldQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BlackQueenWings:
                path = "Assets/Animations/Queen/Black/BlackQueenWingsAnimationController.overrideController";
                name = "BlackQueenWingsAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.Dust:
                name = "DustAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.GoldLaserShot:
                name = "GoldLaserShotAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.BlueLaserShot:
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
            case GameLogic.Animation.AnimatorType.BlueMuzzleFlash:
                name = "BlueLaserMuzzleFlashOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldMuzzleFlash:
                name = "GoldLaserMuzzleFlashAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.QueenSpawn:
                name = "QueenSpawnAnimationController";
                break;
            case GameLogic.Animation.AnimatorType.MorningStarWeapon:
                name = "MorningStarWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlueLaserWeapon:
                name = "BlueLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.GoldLaserWeapon:
                name = "GoldLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackSkullLaserWeapon:
                path = "Assets/Animations/Attacks/Laser/Black/Skull/BlackSkullLaserWeaponOverrideController.overrideController";
                name = "BlackSkullLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.BlackStripesBandolierLaserWeapon:
                path = "Assets/Animations/Attacks/Laser/Black/StripesBandolier/BlackStripesBandolierLaserWeaponOverrideController.overrideController";
                name = "BlackStripesBandolierLaserWeaponOverrideController";
                break;
            case GameLogic.Animation.AnimatorType.TransformGate:
                name = "TransformGateAnimator";
                break;
            case GameLogic.Animation.AnimatorType.TransformGateSwordUpgrade:
                // Plain .controller assets load the same way as .overrideController ones; the
                // extension is part of the path.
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
            case GameLogic.Animation.AnimatorType.TransformGateNoUpgrade:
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
                // An empty name is treated like null by both callers: prefetch skips it and the
                // loader returns null.
                name = "";
                break;
        }
    }

    public static IEnumerator PrefetchAnimatorControllers()
    {
        // Tries type values 1 through 99 only; 0 is skipped as no animation, and any type numbered
        // 100 or above is never prefetched.
        for(int type = 1; type < 100; type++)
        {
            // Only the name is used; the path is discarded, so types that load with a path are
            // prefetched by name alone.
            AnimatorControllerPathForAnimatorType((AnimatorType)type, out _, out var name);
            if (name != null && name != "")
            {
                // One request per yield, so prefetching spreads over frames rather than running
                // all at once.
                yield return GameManager.GMInstance.assetSystem.PrefetchAssetAsync<RuntimeAnimatorController>(name);
            }
        }
        yield break;
    }

    public static RuntimeAnimatorController AnimatorControllerForAnimatorType(GameLogic.Animation.AnimatorType type)
    {
        AnimatorControllerPathForAnimatorType(type, out var path, out var name);
        // A path wins when present: e.g. BlackQueen loads with its name and .overrideController
        // path, while BlueQueen has only a name and loads by name.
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
            // Reached for types whose case sets no name; UpdateAnimatorController assigns this
            // null as is.
            return null;
        }
    }

    static void UpdateFacingDirection(bool facingRight, SpriteRenderer spriteRenderer)
    {
        // A null renderer is ignored, so objects without a sprite still animate.
        if(spriteRenderer != null) 
        {
            // flipX is true exactly when the entity is not facing right.
            spriteRenderer.flipX = !facingRight;
        }
    }
}

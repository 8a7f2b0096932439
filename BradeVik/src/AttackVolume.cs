/*
 * Draws an attack entity attached to a parent entity, picking one of three looks each frame. A
 * spinning morning star shows a ball sprite recolored from a team palette as the attack
 * progresses. A shield animator plays the shield animation and, once per break, spawns a
 * broken-shield object and a sound. Any other volume is drawn as a tinted circle or box only when
 * the debug hurt-box flag is on. Sort order is read once from the parent's sprite so the volume
 * draws just above it.
 */
using System;
using BradeVik.KillerQueenX.Extensions;
using GameLogic;
using UnityEngine;

public class AttackVolume : AnimationBase
{
    private Color redColor = new Color(0.93333334f, 0.9490196f, 0.24705882f, 0.5f);
    private Color blueColor = new Color(0.0f, 0.0f, 1.0f, 0.5f);
    public SpriteRenderer secondarySpriteRenderer;

    /// <summary>
    /// These sprites are looked up by name in Awake through the asset system, so the bundles
    /// holding them must already be loaded.
    /// </summary>
    private Sprite unitCircleSprite;
    private Sprite morningStarBall;
    private Sprite boxSprite;
    /// <summary>
    /// -1 means not yet read; Update fills it once from the parent's SpriteRenderer and reuses it
    /// afterwards.
    /// </summary>
    private int ownerSortOrder;
    /// <summary>
    /// Built lazily on the first visible spinning frame from the team at that moment; it is not
    /// rebuilt later.
    /// </summary>
    private ColorPalette morningStarColorPalette=null;
    private ColorPalette shieldColorPalette = null;
    /// <summary>
    /// Latch that allows one broken-shield spawn per break; it is cleared whenever the shield
    /// leaves the broken state.
    /// </summary>
    private bool spawnedBrokenShield = false;
    private AudioEvent shieldBreakEvent;
    
    private void Awake()
    {
        base.Awake();
        var assetSystem = GameManager.GMInstance.assetSystem;
        morningStarBall = assetSystem.LoadAsset<Sprite>("morningstar-1");
        unitCircleSprite = assetSystem.LoadAsset<Sprite>("UnitCircle");
        boxSprite = assetSystem.LoadAsset<Sprite>("DebugTexture");
        ownerSortOrder = -1;
        spawnedBrokenShield = false;
        shieldBreakEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.shieldBreak);
    }

    private void Update()
    {
        Game game = this.entityState.game;
        Entity entity = this.entityState.entityStateForVisuals;
        // Scale and the secondary renderer are reset every frame; only the branches that need them
        // set them again.
        this.transform.localScale = Vector3.one;
        this.secondarySpriteRenderer.enabled = false;
        Entity parent = game.GetParent(entity);
        GameLogic.Animation.AnimatorType animatorType = entity.animationData[0].animatorType;
        // Without a parent only the animator is switched off; scale and the secondary renderer
        // keep the resets made above.
        if (parent != null)
        {
            Team entityTeam = this.entityState.game.GetEntityTeam(parent);
            // Circle volumes scale uniformly by radius and boxes by width and height; the spinning
            // and shield branches set scale back to one.
            if (entity.colliderVolume.type == Entity.ColliderVolumeType.Circle)
                this.transform.localScale = new Vector3(entity.radius, entity.radius, this.transform.localScale.z);
            else if (entity.colliderVolume.type == Entity.ColliderVolumeType.Box)
                this.transform.localScale = new Vector3(entity.dim.x, entity.dim.y, this.transform.localScale.z);
            if (this.ownerSortOrder == -1)
                this.ownerSortOrder = MatchManager.Instance
                    .gameObjects[parent.id].gameObject.GetComponent<SpriteRenderer>().sortingOrder;
            if (parent.attackType == Attack.Type.MorningStar)
            {
                this.spriteRenderer.enabled = entity.collides;
                this.spriteRenderer.sortingOrder = this.ownerSortOrder + 1;
                if (parent.attack.spins)
                {
                    // Spinning disables the animator so that the static ball sprite set here is
                    // not replaced.
                    this.animator.enabled = false;
                    this.spriteRenderer.sprite = this.morningStarBall;
                    this.spriteRenderer.color = Color.white;
                    this.transform.localScale = Vector3.one;
                    if (this.spriteRenderer.enabled)
                    {
                        if (morningStarColorPalette == null)
                        {
                            LoadColorPalette(entityTeam);
                        }
                        // Fraction of the attack elapsed, which picks one of three bands: up to
                        // 0.5, up to 0.75, and beyond. For example, attackTime 0.6 of duration 1.0
                        // gives 0.6, the middle band. A zero duration yields infinity or NaN, and
                        // both fall into the last band.
                        float num = parent.attackTime / parent.attackDuration;
                        // The black team calls CycleColors over palette index ranges 5–15, 16–26
                        // and 27–37 at rate 0.5; other teams set a fixed palette 1, 2 or 3.
                        if (entityTeam.blackTeam)
                        {
                            float changeRate = .5f;
                            if (num <= .5)
                            {
                                morningStarColorPalette.CycleColors(spriteRenderer, 5, 15, changeRate);
                            }
                            else if (num <= .75)
                            {
                                morningStarColorPalette.CycleColors(spriteRenderer, 16, 26, changeRate);
                            }
                            else
                            {
                                morningStarColorPalette.CycleColors(spriteRenderer, 27, 37, changeRate);
                            }
                        }
                        else
                        {
                            if (num <= 0.5)
                                this.morningStarColorPalette.SetColorPalette(this.spriteRenderer, 1);
                            else if (num <= 0.75)
                                this.morningStarColorPalette.SetColorPalette(this.spriteRenderer, 2);
                            else
                                this.morningStarColorPalette.SetColorPalette(this.spriteRenderer, 3);
                            
                        }
                    }
                }
                else
                {
                    this.spriteRenderer.color = Color.white;
                    this.animator.enabled = true;
                }
            }
            else if (animatorType == GameLogic.Animation.AnimatorType.Shield)
            {
                // The debug flag replaces the shield animation with a plain red box.
                if (Game.gameConfiguration.debugParams.alwaysShowHurtBoxes)
                {
                    this.spriteRenderer.enabled = true;
                    this.spriteRenderer.sprite = this.boxSprite;
                    this.spriteRenderer.color = Color.red;
                    this.animator.enabled = false;
                    this.secondarySpriteRenderer.enabled = false;
                }
                else
                {
                    GameLogic.Animation.Data data = entity.animationData[0];
                    // Config, controller and sort order are assigned every frame; the shield draws
                    // two above its owner, one higher than morning stars and hit volumes.
                    this.config = GameLogic.Animation.ShieldAnimator.configMap;
                    this.spriteRenderer.enabled = true;
                    this.secondarySpriteRenderer.enabled = true;
                    this.transform.localScale = Vector3.one;

                    this.animator.runtimeAnimatorController =
                        ServerAnimator.AnimatorControllerForAnimatorType(
                            entity.animationData[0].animatorType);
                    this.animator.enabled = true;
                    this.spriteRenderer.color = Color.white;
                    this.spriteRenderer.sortingOrder = this.ownerSortOrder + 2;
                    // The secondary renderer copies the primary's color and sort order so both
                    // layers draw together.
                    this.secondarySpriteRenderer.color = this.spriteRenderer.color;
                    this.secondarySpriteRenderer.sortingOrder = this.spriteRenderer.sortingOrder;
                    transform.rotation = Quaternion.identity;

                    
                    
                    if (data.animationState == Game.animationStates.broken)
                    {
                        // Spawns only while the broken animation time is below 0.1 and the latch
                        // is clear, so a long broken state spawns once.
                        if (!spawnedBrokenShield && data.animationCurrentTime < 0.1f)
                        {
                            var brokenShield = GameObject.Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>(
                                "BrokenShield", "Assets/Prefabs/BrokenShield.prefab"));
                            brokenShield.GetComponent<BrokenShield>().teamColor = parent.teamColor;
                            brokenShield.transform.position = entity.pos.ToUnityV2();
                            brokenShield.GetComponent<SpriteRenderer>().flipX = this.spriteRenderer.flipX;
                            spawnedBrokenShield = true;
                            // The second argument is x divided by 22; a shield at x = 11 passes
                            // 0.5.
                            SoundManager.PlaySFX(shieldBreakEvent,
                                entity.pos.ToUnityV2().x / 22.0f);

                        }
                    }
                    else
                    {
                        spawnedBrokenShield = false;
                    }

                    ServerAnimator.Update(this.animator, data, this.config, this.lastAnimatorType,
                        this.spriteRenderer, parent.facingRight, true);
                    // Copied after ServerAnimator.Update so the secondary layer follows whatever
                    // flip that call leaves on the primary renderer.
                    secondarySpriteRenderer.flipX = spriteRenderer.flipX;


                }
            }
            else
            {
                // Plain hit volumes are visible only when the debug flag is on and the entity
                // currently collides.
                this.spriteRenderer.enabled =
                    Game.gameConfiguration.debugParams.alwaysShowHurtBoxes && entity.collides;
                this.spriteRenderer.sortingOrder = this.ownerSortOrder + 1;
                this.animator.enabled = false;
                if (entity.colliderVolume.type == Entity.ColliderVolumeType.Circle)
                    this.spriteRenderer.sprite = this.unitCircleSprite;
                else if (entity.colliderVolume.type == Entity.ColliderVolumeType.Box)
                    this.spriteRenderer.sprite = this.boxSprite;
                else
                    this.spriteRenderer.sprite = null;
                // Glance-only volumes show green whatever the team; otherwise Red-team parents use
                // redColor and every other team uses blueColor.
                if (entity.glanceOnly)
                    this.spriteRenderer.color = Color.green;
                else if (parent.teamColor == Team.Color.Red)
                    this.spriteRenderer.color = redColor;
                else
                    this.spriteRenderer.color = blueColor;
            }
        }
        else
            this.animator.enabled = false;
    }

    void LoadShieldColorPalette()
    {
        var shieldColorPaletteTexture = GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("shield shaders", "Assets/Sprites/Shield/shield shaders.bmp");
        shieldColorPalette = new ColorPalette(shieldColorPaletteTexture);
    }
    
    /// <summary>
    /// Black team takes priority over color; a Team.Red team gets the gold texture and any other
    /// team the blue one.
    /// </summary>
    void LoadColorPalette(GameLogic.Team team)
    {
        Texture2D colorPaletteTexture;
        if (team.blackTeam)
        {
            colorPaletteTexture =
                GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("black morningstar shader",
                    "Assets/Sprites/Attacks/MorningStar/black morningstar shader.bmp");
        }
        else if (team.color == Team.Red)
        {
            colorPaletteTexture =
                GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("gold morningstar shader",
                    "Assets/Sprites/Attacks/MorningStar/gold morningstar shader.bmp");
        }
        else
        {
              colorPaletteTexture =
                  GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("blue morningstar shader",
                      "Assets/Sprites/Attacks/MorningStar/blue morningstar shader.bmp");
        }
        
        morningStarColorPalette = new ColorPalette(colorPaletteTexture);
    }
}

/*
 * Drives how a networked player entity looks each frame: Update copies the entity's collider into
 * the BoxCollider2D and calls UpdateVisuals, which refreshes the name tag, then the dash or speed
 * trail, then the palette flash and outline, then the spawn animation, always in that order. Team
 * palettes and trail color shifts are static, so every instance shares them, and the first
 * instance to wake loads them. All palette changes go to one list of renderers, the body plus
 * wings and weapon when present. Outlines are cleared at the start of each pass unless a timed
 * highlight is running, so dash and cooldown outlines show only while their condition holds.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;
using GameLogic;
using System.Collections.Generic;
using System.Collections;
using Animation = GameLogic.Animation;

public class PlayerVisuals : MonoBehaviour
{
    public enum PlayerType
    {
        Runner,
        Warrior
    };

    /// <summary>
    /// Shared by all instances and filled once by LoadColorPalettes; the palettes recolor sprites,
    /// and the shifts are handed to the trail effect.
    /// </summary>
    public static ColorPalette goldColorPalette;
    public static ColorPalette blueColorPalette;
    public static ColorPalette blackColorPalette;
    public static ColorShift goldSpeedColorShift;
    public static ColorShift blueSpeedColorShift;
    public static ColorShift goldAttackColorShift;
    public static ColorShift blueAttackColorShift;
    public static ColorShift blackColorShift;

    Color goldNameTag = new Color32(225, 186, 64, 255);
    Color blueColor = new Color32(0, 255, 255, 255);
    Color yellowColor = new Color32(255, 255, 0, 255);
    Color goldCooldownHighlightColor = new Color32(255, 104, 0, 255);
    Color blueCooldownHighlightColor = new Color32(0, 20, 255, 255);
    Color dashHighlightColor = new Color32(248, 247, 132, 255);

    public SpriteRenderer botHelmetSpriteRenderer;
    public Animator botHelmetAnimator;
    [HideInInspector]
    public int defaultSortOrder;

    public Transform emoteTransform;
    [HideInInspector]
    public Emote emote;



    /// <summary>
    /// Body renderer; it is also the first entry of spriteRenderers and the sprite the trail
    /// copies.
    /// </summary>
    SpriteRenderer spriteRenderer;
    /// <summary>
    /// Every renderer that palette calls recolor: the body, then the "Wings" and "Weapon" children
    /// when those exist and have a SpriteRenderer.
    /// </summary>
    List<SpriteRenderer> spriteRenderers;

    EntityState entityState;
    TrailEffect trailEffect;
    GameObject spawnAnimGO;
    BoxCollider2D boxCollider;

    /// <summary>
    /// Counts frames in which an entity was present; nothing here reads it.
    /// </summary>
    uint frameCount;
    MaterialPropertyBlock mpb;
    PlayerColors currentPlayerColors;

    NameTag nameTag;
    string playerExternalId;
    GameLogic.Profile profile;

    /// <summary>
    /// True while the timed green highlight coroutine runs; it stops UpdateVisuals from clearing
    /// that outline.
    /// </summary>
    bool displayingOutline;
    public Entity.EntityType entityType;

    /// <summary>
    /// Seconds until the next laser puff spawns during cooldown; zero or less means spawn on the
    /// next cooldown frame.
    /// </summary>
    float laserPuffTimer;
    GameObject laserPuffPrefab;

    int weaponSortOrder;
    /// <summary>
    /// Death state seen on the previous frame: -1 before any frame, then 0 alive or 1 dead, so the
    /// vibration fires only on an alive-to-dead change.
    /// </summary>
    int wasDead = -1;


    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        entityState = GetComponent<EntityState>();
        boxCollider = GetComponent<BoxCollider2D>();

        mpb = new MaterialPropertyBlock();

        spriteRenderers = new List<SpriteRenderer>();
        spriteRenderers.Add(spriteRenderer);

        laserPuffPrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("LaserPuff", "Assets/Prefabs/LaserPuff.prefab");

        // The emote is spawned under emoteTransform, so it follows whatever anchor the inspector
        // gives it.
        GameObject emoteGo = Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Emote", "Assets/Prefabs/Emote.prefab"), emoteTransform);
        emote = emoteGo.GetComponent<Emote>();

        Transform wingObj = this.transform.Find("Wings");
        if (wingObj != null)
        {
            SpriteRenderer wingSprite = wingObj.GetComponent<SpriteRenderer>();
            if(wingSprite != null)
            {
                spriteRenderers.Add(wingSprite);
            }
        }

        Transform weaponObj = this.transform.Find("Weapon");
        if (weaponObj != null)
        {
            SpriteRenderer weaponSprite = weaponObj.GetComponent<SpriteRenderer>();
            if(weaponSprite != null)
            {
                spriteRenderers.Add(weaponSprite);
            }
        }

        // The trail starts as type None and inactive; UpdateTrail turns it on and picks its color
        // shift.
        trailEffect = this.gameObject.AddComponent<TrailEffect>();
        trailEffect.spriteRendererToTrail = GetComponent<SpriteRenderer>();
        trailEffect.type = TrailEffect.Type.None;

        GameObject nameTagGO = Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Nametag", "Assets/Prefabs/Nametag.prefab"));
        // Passing false keeps the prefab's local layout under the player instead of its world
        // position.
        nameTagGO.transform.SetParent(transform, false);
        nameTag = nameTagGO.GetComponent<NameTag>();
        // Starts blank; UpdateNametag fills in the nickname once the player is known.
        nameTag.SetText(null);

        LoadColorPalettes();
    }


    // arbitrary max,
    // increase if this exceeds
    public static int HighestPlayerSortingOrder()
    {
        // AssignSortOrder multiplies this by 100 for the local player, giving 210000, which sits
        // above every remote player while their actorIndex stays below 2100.
        return 2100;
    }

    void Start()
    {
        // Sort order is set before the first visuals pass.
        AssignSortOrder();
        UpdateVisuals();
    }

    /// <summary>
    /// Layers players so they don't flicker over each other: the local player gets 210000, a remote
    /// player gets actorIndex * 100, and inputID * 10 is added to either. For example, actorIndex 3
    /// with inputID 1 gives 310. The emote goes one below the body. If no entity exists yet,
    /// nothing changes.
    /// </summary>
    private void AssignSortOrder()
    {
        Entity e = entityState.entityStateForVisuals;
        if (e != null)
        {
            int sortOrder = 0;
            if (entityState.isLocalControlled)
            {
                sortOrder = PlayerVisuals.HighestPlayerSortingOrder() * 100;
            }
            else
            {
                Actor a = entityState.game.gameState.GetActor(e.actorNr);
                if (a != null)
                {
                    sortOrder = (a.actorIndex * 100);
                }
            }


            this.defaultSortOrder = sortOrder + (e.inputID * 10);

            spriteRenderer.sortingOrder = defaultSortOrder;
            emote.spriteRenderer.sortingOrder = defaultSortOrder - 1;
        }
    }

    private void DEBUGDrawLine(Vector3 start, Vector3 end, Color color)
    {
        Vector3 xShift = new Vector2(0.01f, 0);
        for (int i = 0; i < 8; i++)
        {
            Vector3 p = start + (xShift * i);
            Vector3 pEnd = end + (xShift * i);
            Debug.DrawLine(p, pEnd, color);
        }
    }

    /// <summary>
    /// Spawns the respawn animation as a child of this player, cloning the body sprite, plus the
    /// bot helmet when one is needed. UpdateSpawnAnim keeps the reference so only one exists at a
    /// time.
    /// </summary>
    private void StartSpawnAnimation()
    {
        spawnAnimGO = Instantiate(GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("SpawnAnim", "Assets/Prefabs/SpawnAnim.prefab"));
        SpawnAnim spawnAnim = spawnAnimGO.GetComponent<SpawnAnim>();
        spawnAnim.transform.parent = this.transform;
        spawnAnim.transform.localScale = Vector3.one;
        spawnAnim.entityState = entityState;
        spawnAnim.spriteRendererToClone = spriteRenderer;
        if (NeedsBotHelmet())
        {
            spawnAnim.botHelmetSpriteRendererToClone = this.botHelmetSpriteRenderer;
        }
    }

    /// <summary>
    /// True while the entity's respawnTime is later than the current server time; false when there
    /// is no entity.
    /// </summary>
    bool isRespawning
    {

        get
        {
            Entity e = entityState.entityStateForVisuals;
            if (e != null)
            {
                float serverTime = entityState.matchClient.gameLogic.gameState.serverTime;
                return (e.respawnTime > serverTime);
            }
            return false;
        }

    }

    void LoadColorPalettes()
    {
        // Runs the loading only when all three palettes are still unset, so later instances reuse
        // the ones loaded first.
        if (goldColorPalette == null && blueColorPalette == null && blackColorPalette == null)
        {
            goldColorPalette = new ColorPalette(GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("gold-team-shader-palette", "Assets/Sprites/gold-team-shader-palette.bmp"));
            goldSpeedColorShift = CreateColorShift(TrailEffect.Type.Speed, goldColorPalette);
            goldAttackColorShift = CreateColorShift(TrailEffect.Type.Attack, goldColorPalette);

            blueColorPalette = new ColorPalette(GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("blue-team-shader-palette", "Assets/Sprites/blue-team-shader-palette.bmp"));
            blueSpeedColorShift = CreateColorShift(TrailEffect.Type.Speed, blueColorPalette);
            blueAttackColorShift = CreateColorShift(TrailEffect.Type.Attack, blueColorPalette);

            blackColorPalette = new ColorPalette(GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("black-team-shader-palette"));
            // The black team has one shift for both trail types, built from its own attack-trail
            // colors.
            blackColorShift = new ColorShift();
            blackColorShift.colorIndex = blackColorPalette.ColorsForType(PlayerColors.BlackTeam.Source);
            blackColorShift.firstBand = blackColorPalette.ColorsForType(PlayerColors.BlackTeam.AttackTrail1);
            blackColorShift.secondBand = blackColorPalette.ColorsForType(PlayerColors.BlackTeam.AttackTrail2);
            blackColorShift.thirdBand = blackColorPalette.ColorsForType(PlayerColors.BlackTeam.AttackTrail3);
            blackColorShift.fourthBand = blackColorPalette.ColorsForType(PlayerColors.BlackTeam.AttackTrail4);
        }
    }

    /// <summary>
    /// Builds a shift that maps the Default source colors to four trail color bands, speed or
    /// attack bands by type. Any other type returns a shift with no bands set.
    /// </summary>
    private ColorShift CreateColorShift(TrailEffect.Type type, ColorPalette palette)
{
        ColorShift colorShift = new ColorShift();
        if (type == TrailEffect.Type.Speed)
        {
            colorShift.colorIndex = palette.ColorsForType(PlayerColors.Default.Source);
            colorShift.firstBand = palette.ColorsForType(PlayerColors.Default.SpeedTrail1);
            colorShift.secondBand = palette.ColorsForType(PlayerColors.Default.SpeedTrail2);
            colorShift.thirdBand = palette.ColorsForType(PlayerColors.Default.SpeedTrail3);
            colorShift.fourthBand = palette.ColorsForType(PlayerColors.Default.SpeedTrail4);
        }
        else if (type == TrailEffect.Type.Attack)
        {
            colorShift.colorIndex = palette.ColorsForType(PlayerColors.Default.Source);
            colorShift.firstBand = palette.ColorsForType(PlayerColors.Default.AttackTrail1);
            colorShift.secondBand = palette.ColorsForType(PlayerColors.Default.AttackTrail2);
            colorShift.thirdBand = palette.ColorsForType(PlayerColors.Default.AttackTrail3);
            colorShift.fourthBand = palette.ColorsForType(PlayerColors.Default.AttackTrail4);
        }
        return colorShift;
    }

    void Update()
    {
        Entity entity = entityState.entityStateForVisuals;
        if (entity != null)
        {
            // The collider follows the simulation's collider each frame, so physics queries on
            // this object match the game logic.
            boxCollider.offset = entity.colliderOffset.ToUnityV2();
            boxCollider.size = entity.colliderRect.dim.ToUnityV2();

            UpdateVisuals();

            // debug player vibration
            if (
                Game.gameConfiguration.debugParams.controllerVibration &&
                entity.died && wasDead == 0 &&
                entityState.isLocalControlled
            )
            {
                // Runs only on the frame the entity goes from alive to dead, because wasDead must
                // be 0 and it is updated right after.
                MatchManager.Instance.VibrateForPlayer(entityState.GetCurrentEntity().inputID);
            }
            wasDead = entity.died ? 1 : 0;

            frameCount++;
        }
    }

    /// <summary>
    /// Ignored while a highlight is already showing, so repeated calls don't stack coroutines.
    /// </summary>
    public void HighlightPlayer()
    {
        if (!displayingOutline)
        {
            displayingOutline = !displayingOutline;
            StartCoroutine("HighlightPlayerCoroutine");
        }
    }



    /// <summary>
    /// Shows a green outline for three seconds, then clears it and resets the flag so
    /// HighlightPlayer can start it again.
    /// </summary>
    public IEnumerator HighlightPlayerCoroutine()
    {
        DrawOutline(Color.green);
        yield return new WaitForSeconds(3f);
        DisableOutline();

        displayingOutline = !displayingOutline;
    }

    /// <summary>
    /// Decides whether this player's tag shows, then positions and colors it and sets a league or
    /// bot icon. Outside tutorial and local matches, streamer mode shows only tags of players on
    /// the local client's team, and the other settings show tags only under ShowAll; inside them
    /// only ShowAll counts. AI players in tutorials never get a tag. Once hidden here,
    /// UpdateVisuals stops calling this because it only calls while the tag object is active.
    /// </summary>
    void UpdateNametag(Entity entity, Player player)
    {
        bool nameTagEnabled = true;
        if (entityState.matchClient.gameLogic.gameState.matchType != MatchType.Tutorial && entityState.matchClient.gameLogic.gameState.matchType != MatchType.Local)
        {
            if (entityState.matchClient.clientState.nameTagsPreference == Options.PlayerNameStates.StreamerMode)
            {
                // do not show nametags for players on other teams
                nameTagEnabled = (player.team == entityState.matchClient.gameLogic.gameState.GetPlayer(GameManager.GMInstance.currentClient.actorNr, 0).team);
            }
            else
            {
                nameTagEnabled = (entityState.matchClient.clientState.nameTagsPreference == Options.PlayerNameStates.ShowAll);
            }
        }
        else
        {
            nameTagEnabled = (entityState.matchClient.clientState.nameTagsPreference == Options.PlayerNameStates.ShowAll);
        }

        bool alwaysDisplayNametags = false;
        GameState gameState =  entityState.matchClient.gameLogic.gameState;

        if (gameState.inTutorial && entity.isAIControlled && !alwaysDisplayNametags)
        {
            nameTagEnabled = false;
        }

        if (nameTagEnabled)
        {

            nameTag.SetText(player.displayNickname);

            // invert player scale
            nameTag.transform.localScale = new Vector3(
                1 / transform.localScale.x,
                1 / transform.localScale.y,
                1 / transform.localScale.z
            );

            float offset = 0f;
            switch (entity.entityType)
            {
                case Entity.EntityType.Warrior:             offset = 0.2f; break;
                case Entity.EntityType.Snail:               offset = -0.3f; break;
            }

            // Puts the tag above the collider's top edge by its own height plus a per-type offset,
            // divided by the y scale because the position is in local, scaled space.
            nameTag.transform.localPosition = new Vector3(
                0,
                ((entity.colliderRect.max.y - entity.colliderRect.center.y) + ((RectTransform)nameTag.gameObject.transform).rect.size.y + offset) / transform.localScale.y,
                0
            );

            // The local client's own players get a white top; Red team players get gold, and any
            // other player keeps the tag's current color.
            if (entity.actorNr == GameManager.GMInstance.currentClient.actorNr)
            {
                nameTag.SetTopColor(Color.white);
            }
            else if (entity.teamColor == Team.Color.Red)
            {
                nameTag.SetTopColor(goldNameTag);
            }


            // league icon
            if (nameTag.leagueIconSpriteRenderer.sprite == null)
            {

                if (entity.isAIControlled)
                {
                    nameTag.SetBotIcon();
                    return;
                }

                // The external id is read once and kept, so later lookups use the first value
                // seen.
                if (playerExternalId == null)
                {
                    playerExternalId = player.externalPlayerId;
                }

                profile = GameManager.GMInstance.profileCache.GetProfileFromCache(playerExternalId);

                // League icons are left out of tutorials and lobby matches.
                if (profile != null && !gameState.inTutorial && !gameState.IsLobbyMatch())
                {
                    nameTag.SetIconForLeague(profile.currentLeague);
                    return;
                }
            }
        }
        else
        {
            nameTag.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Writes the outline settings through a property block, so this renderer is changed without
    /// touching the shared material.
    /// </summary>
    void DrawOutline(Color color)
    {
        spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetFloat("_Outline", 1f);
        mpb.SetColor("_OutlineColor", color);
        mpb.SetFloat("_OutlineSize", 1);
        spriteRenderer.SetPropertyBlock(mpb);
    }

    void DisableOutline()
    {
        spriteRenderer.GetPropertyBlock(mpb);
        mpb.SetFloat("_Outline", 0f);
        spriteRenderer.SetPropertyBlock(mpb);
    }


    ColorPalette GetColorPaletteForTeam(Team team)
    {
        // Black team is checked first, so a black team gets the black palette whatever its color.
        if (team.blackTeam)
        {
            return blackColorPalette;
        }
        else if (team.color == Team.Color.Blue)
        {
            return blueColorPalette;
        }
        else if (team.color == Team.Color.Red)
        {
            return goldColorPalette;
        }
        return null;
    }
    /// <summary>
    /// Shows the afterimage trail only while the entity is dashing, diving or speed boosted, and
    /// not occupied, idle or in the listed berry, snail or eat states. Dashing wins over speed and
    /// also draws the dash outline each frame. A shift is applied only when the trail type changes,
    /// and type resets to None whenever the trail is hidden, so the next trail reapplies its
    /// colors.
    /// </summary>
    void UpdateTrail(Entity entity, Team Team)
    {
        int animationState = entity.animationData[0].animationState;

        bool isDashing = entity.isDiving || entity.isDashing;
        bool hasSpeedTrail = entity.hasSpeedBoost;

        bool showParticles = (
                (!entity.isOccupied
                    && animationState != Game.animationStates.offerBerry
                    && animationState != Game.animationStates.rideSnail
                    && animationState != Game.animationStates.eat
                    && animationState != Game.animationStates.deposit
                    && animationState != Game.animationStates.exitBerry
                    && animationState != Game.animationStates.idle)
            )
            && (isDashing || hasSpeedTrail);


        if (showParticles && entity.isPlayerEntity)
        {
            Team team = entityState.game.GetEntityTeam(entity);

            if (isDashing)
            {
                if (trailEffect.type != TrailEffect.Type.Attack)
                {
                    ApplyTeamColorShift(TrailEffect.Type.Attack, team, goldAttackColorShift, blueAttackColorShift, blackColorShift);
                }

                DrawOutline(dashHighlightColor);
            }
            else if (hasSpeedTrail && trailEffect.type != TrailEffect.Type.Speed)
            {
                ApplyTeamColorShift(TrailEffect.Type.Speed, team, goldSpeedColorShift, blueSpeedColorShift, blackColorShift);
            }

            // Lifetime and spawn interval are read from configuration every frame the trail shows,
            // so changes to those values take effect at once.
            trailEffect.faderMaxLifetime = Game.gameConfiguration.gameParams.playerTrailMaxLifetime;
            trailEffect.spawnInterval = Game.gameConfiguration.gameParams.playerTrailSpawnInterval;

        }

        trailEffect.active = showParticles;
        if (!showParticles)
        {
            trailEffect.type = TrailEffect.Type.None;
        }
    }

    /// <summary>
    /// Black team uses blackShift, Red uses goldShift, and every other color falls back to
    /// blueShift.
    /// </summary>
    private void ApplyTeamColorShift(TrailEffect.Type type, Team team, ColorShift goldShift, ColorShift blueShift, ColorShift blackShift)
    {
        if (team.blackTeam)
        {
            trailEffect.colorShift = blackShift;
        }
        else
        {
            if (team.color == Team.Color.Red)
            {
                trailEffect.colorShift = goldShift;
            }
            else
            {
                trailEffect.colorShift = blueShift;
            }
        }
        trailEffect.type = type;
    }

    /// <summary>
    /// Only runners get the spawn animation: one is created when respawning starts if none exists,
    /// and it is destroyed once respawning ends.
    /// </summary>
    void UpdateSpawnAnim(Entity entity, bool isRespawning)
    {
        if (isRespawning)
        {
            if (entity.isRunner)
            {
                if (spawnAnimGO == null)
                {
                    this.StartSpawnAnimation();
                }
            }
        }
        else
        {
            if (entity.isRunner && spawnAnimGO)
            {
                Destroy(spawnAnimGO);
                spawnAnimGO = null;
            }
        }
    }

    /// <summary>
    /// Picks the sprite colors for this frame, in priority order: invincible blink, attack pulse,
    /// cooldown effects with an outline and laser puffs, then normal colors. The sprite is hidden
    /// while respawning and shown otherwise, and that visibility is applied last.
    /// </summary>
    void UpdateFlashEffects(Entity entity, Team team, bool isRespawning)
    {
        bool spriteEnabled = spriteRenderer.enabled;

        if (GameManager.GMInstance.cvars.debugDisablePlayerBlinking)
        {
            spriteEnabled = !isRespawning;
        }
        else
        {
            if (isRespawning)
            {
                spriteEnabled = false;
            }
            else
            {
                spriteEnabled = true;
            }
        }

        ColorPalette palette = GetColorPaletteForTeam(team);

        if (entity.isInvincible)
        {
            // Blinks about six times a second: in each 0.16666 s cycle the first 0.06666 s use
            // Normal and the rest use Glance.
            if (Mathf.Repeat(Time.time, 0.16666f) <= 0.06666f)
            {
                palette.SetColorPalette(spriteRenderers, this.currentPlayerColors.Normal);
            }
            else
            {
                palette.SetColorPalette(spriteRenderers, this.currentPlayerColors.Glance);
            }
        }
        else if (AttackSystem.InAttackPhase(entity))
        {
            // PingPong runs 0 to 0.075 and back every 0.15 s; dividing by 0.075 turns that into a
            // 0 to 1 blend between Attack1 and Attack2.
            float attackHighlightCycleTime = 0.15f * 0.5f;
            float pingPongValue = Mathf.PingPong(Time.time, attackHighlightCycleTime) / attackHighlightCycleTime;

            if (team.blackTeam)
            {
                UpdateBlackTeamColors(entity);
            }
            else
            {
                palette.LerpBetweenTypes(spriteRenderers, this.currentPlayerColors.Attack1, pingPongValue, this.currentPlayerColors.Attack2);
            }
        }
        else if (AttackSystem.InCoolDownPhase(entity))
        {
            Color cooldownHighlightColor = team.color == Team.Red ? goldCooldownHighlightColor : blueCooldownHighlightColor;
            DrawOutline(cooldownHighlightColor);

            float percentCooldownComplete = AttackSystem.PercentCooldownComplete(entity);
            if (entity.glanceType == Entity.GlanceType.None)
            {
                if (Game.gameConfiguration.gameParams.pulseCooldownEffect)
                {
                    // The cooldown length in seconds; a cooldown no longer than 0.017 s gets the
                    // flat Invincible palette instead of a pulse.
                    float cooldownSeconds = entity.timeOfAttackCooldownFinish - entity.attackTime;

                    float cooldownEffectMinimumThreshold = 0.017f;
                    if (cooldownSeconds > cooldownEffectMinimumThreshold)
                    {
                        float pingPongValue = Mathf.PingPong(entity.attackTime, 0.1f) / 0.1f;
                        palette.LerpBetweenTypes(spriteRenderers, this.currentPlayerColors.Cooldown, pingPongValue, this.currentPlayerColors.Source);
                    }
                    else
                    {
                        palette.SetColorPalette(spriteRenderers, this.currentPlayerColors.Invincible);
                    }
                }
                else
                {
                    // Fades from Cooldown to Source as the cooldown completes, 0 at the start and
                    // 1 at the end.
                    palette.LerpBetweenTypes(spriteRenderers, this.currentPlayerColors.Cooldown, percentCooldownComplete, this.currentPlayerColors.Source);
                }
            }
            else
            {
                float glanceBlinkThreshold = 0.25f;
                if (percentCooldownComplete < glanceBlinkThreshold)
                {
                    // During the first quarter of the cooldown the colors pulse between Source and
                    // Glance: at 5% and at 15% complete, PingPong gives 0.05, which is a 0.5
                    // blend.
                    float pingPongValue = Mathf.PingPong(percentCooldownComplete, 0.1f) / 0.1f;
                    palette.LerpBetweenTypes(spriteRenderers, this.currentPlayerColors.Source, pingPongValue, this.currentPlayerColors.Glance);
                }
                else
                {
                    // Rescales the remaining 75% of the cooldown to 0 to 1. For example, 62.5%
                    // complete gives (0.625 - 0.25) / 0.75 = 0.5.
                    float lerpVal = (percentCooldownComplete - glanceBlinkThreshold) / (1f - glanceBlinkThreshold);
                    palette.LerpBetweenTypes(spriteRenderers, this.currentPlayerColors.Cooldown, lerpVal, this.currentPlayerColors.Source);
                }
            }
            if (entity.mainAttackType == Attack.Type.Laser)
            {
                // A puff spawns whenever the timer runs out, and the timer then restarts at the
                // idle or moving rate for the current animation.
                if (laserPuffTimer <= 0)
                {
                    int state = entityState.entityStateForVisuals.animationData[0].animationState;
                    if (state == Game.animationStates.idle || state == Game.animationStates.flyIdle)
                    {
                        laserPuffTimer = Game.gameConfiguration.animationParams.laserPuffIdleRate;
                    }
                    else
                    {
                        laserPuffTimer = Game.gameConfiguration.animationParams.laserPuffMovingRate;
                    }
                    GameObject laserPuffGO = Instantiate(laserPuffPrefab);
                    float horizontalOffset = 1.224f;
                    // The puff's x offset is mirrored when the sprite faces the other way, so it
                    // stays at the weapon side.
                    if (spriteRenderer.flipX) {
                        horizontalOffset = -horizontalOffset;
                    }
                    laserPuffGO.transform.position = new Vector2(this.transform.position.x + horizontalOffset, this.transform.position.y + 0.53f);
                    LaserPuff laserPuff = laserPuffGO.GetComponent<LaserPuff>();
                    laserPuff.teamColor = entity.teamColor;
                    laserPuff.percentIntoCooldown = percentCooldownComplete;
                    // Puff is drawn one order above the weapon sprite.
                    laserPuff.sortOrder = transform.Find("Weapon").GetComponent<SpriteRenderer>().sortingOrder + 1;
                }
                laserPuffTimer -= Time.deltaTime;
            }

        }
        else
        {
            if (team.blackTeam)
            {
                UpdateBlackTeamColors(entity);
            }
            else
            {
                palette.SetColorPalette(spriteRenderers, this.currentPlayerColors.Normal);
            }
            // Resetting here makes the first cooldown frame after normal play spawn a puff at
            // once.
            laserPuffTimer = 0.0f;
        }

        spriteRenderer.enabled = spriteEnabled;
    }

    /// <summary>
    /// Keeps the bot helmet drawn one order above the body, visible only when the body is, and
    /// animated from the given animation data with the entity's facing.
    /// </summary>
    public void UpdateBotHelmet(Animation.Data animationData, Animation.ConfigMap configMap)
    {
        this.botHelmetSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
        this.botHelmetSpriteRenderer.enabled = spriteRenderer.enabled;
        this.botHelmetSpriteRenderer.gameObject.SetActive(true);

        ServerAnimator.Update(this.botHelmetAnimator, animationData, configMap, Animation.AnimatorType.None, this.botHelmetSpriteRenderer, this.entityState.entityStateForVisuals.facingRight, false);
    }

    /// <summary>
    /// True only when there is a current entity, it is AI controlled, and the match is in the
    /// tutorial.
    /// </summary>
    public bool NeedsBotHelmet()
    {
        bool isNeeded = false;

        Entity localPlayerEntity = this.entityState.GetCurrentEntity();

        if(localPlayerEntity != null)
        {
            isNeeded = localPlayerEntity.isAIControlled && this.entityState.matchClient.gameLogic.gameState.inTutorial;
        }

        return isNeeded;
    }

    private void UpdateBlackTeamColors(Entity entity)
    {
        // Cycles the black palette between its CycleStart and CycleEnd colors, with 3f as the
        // cycle argument.
        blackColorPalette.CycleColors(spriteRenderers, PlayerColors.BlackTeam.CycleStart, PlayerColors.BlackTeam.CycleEnd, 3f);
    }

    /// <summary>
    /// Per-frame driver, also called once from Start. It does nothing until both the entity and its
    /// Player exist.
    /// </summary>
    void UpdateVisuals()
    {
        Entity entity = entityState.entityStateForVisuals;

        if (entity != null)
        {
            Player player = entityState.game.gameState.GetPlayer(entity.actorNr, entity.inputID);

            if (player != null)
            {
                Team team = entityState.game.GetEntityTeam(entity);
                // Black teams use the BlackTeam color indices and all others use Default, and
                // every palette call later in this pass reads this field.
                currentPlayerColors = team.blackTeam ? PlayerColors.BlackTeam : PlayerColors.Default;
                bool isRespawning = this.isRespawning;

                // disable highlight if its not displaying
                if (!displayingOutline)
                {
                    DisableOutline();
                }

                if (nameTag.gameObject.activeSelf)
                {
                    UpdateNametag(entity, player);
                }

                UpdateTrail(entity, team);
                UpdateFlashEffects(entity, team, isRespawning);
                UpdateSpawnAnim(entity, isRespawning);
            }

        }

    }

}

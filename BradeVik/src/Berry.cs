/*
 * Drives the visuals and sounds of one berry object from its game-logic entity. A static
 * constructor builds one shared ColorShift palette of six-entry color lists. Start adds a
 * TrailEffect set up with that palette and fixed timings. Awake caches the EntityState and loads
 * the bump audio event. Each frame, Update shows the trail only while the entity is a thrown
 * berry, and plays a sound when its glance type turns to Bump or Berry by comparing it with the
 * flags saved on the previous frame.
 */
using BradeVik.KillerQueenX.Extensions;
using static MatchManager;
using UnityEngine;


public class Berry : MonoBehaviour
{
    /// <summary>
    /// Built once for the class and handed to every berry's trail in Start, so editing a list here
    /// changes every berry's trail.
    /// </summary>
    public static ColorShift colorShift;
    
    TrailEffect trailEffect;
    private EntityState entityState;
    /// <summary>
    /// Read through entityState on every access, so it can be null while no logic entity is
    /// attached; Update checks this before reading any field.
    /// </summary>
    private GameLogic.Entity entity => entityState.entityStateForVisuals;
    /// <summary>
    /// Glance state seen at the end of the previous frame, used to spot the frame on which a bump
    /// begins.
    /// </summary>
    bool didBump;
    bool didGlance;
    private AudioEvent bumpEvent;
    
    static Berry()
    {    
        colorShift = default(ColorShift);
        
        // Every list below has six entries, and each channel is written as value/255 to turn 0-255
        // color components into Unity's 0-1 range.
        colorShift.colorIndex = new System.Collections.Generic.List<Vector4>()
        {
	        new Vector4(6f / 255f, 10f / 255f, 25f / 255f, 1f),
	        new Vector4(44f / 255f, 79f / 255f, 136f / 255f, 1f),
	        new Vector4(55f / 255f, 94f / 255f, 212f / 255f, 1f),
	        new Vector4(143f / 255f, 44f / 255f, 244f / 255f, 1f),
	        new Vector4(143f / 255f, 0.18333334f, 244f / 255f, 1f),
	        new Vector4(251f / 255f, 240f / 255f, 1f, 1f),
        };
        colorShift.firstBand = new System.Collections.Generic.List<Vector4>()
        {
	        new Vector4(188f / 255f, 0f, 1f, 1f),
	        new Vector4(222f / 255f, 0f, 1f, 1f),
	        new Vector4(1.0f, 0f, 1.0f, 1f),
	        
	        new Vector4(255f / 255f, 137f / 255f, 255f / 255f, 1f),
	        new Vector4(255f / 255f, 137f / 255f, 255f / 255f, 1f),
	        new Vector4(255f / 255f, 137f / 255f, 255f / 255f, 1f),
        };
        colorShift.secondBand = new System.Collections.Generic.List<Vector4>()
        {
	        new Vector4(50f / 255f, 0f, 1f, 1f),
	        new Vector4(92f / 255f, 0f, 1f, 1f),
	        new Vector4(150f / 255f, 0f, 1.0f, 1),
	        new Vector4(150f / 255f, 0f, 1.0f, 1),
	        
	        new Vector4(1f, 0f, 1f, 1f),
	        new Vector4(1f, 0f, 1f, 1f),
        };
        colorShift.thirdBand = new System.Collections.Generic.List<Vector4>()
        {
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        
	        new Vector4(212f / 255f, 0, 1f, 1f),
	        new Vector4(212f / 255f, 0, 1f, 1f),
        };
        colorShift.fourthBand = new System.Collections.Generic.List<Vector4>()
        {
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
	        new Vector4(50f / 255f, 0, 1f, 1f),
        };
    }

    void Start()
    {
        // Awake has already cached entityState by now, and this trail exists before the first
        // Update reads trailEffect.
        trailEffect = gameObject.AddComponent<TrailEffect>();
        trailEffect.spriteRendererToTrail = GetComponent<SpriteRenderer>();
        trailEffect.colorShift = colorShift;
        trailEffect.faderMaxLifetime = 0.15f;
        trailEffect.spawnInterval = 0.02f;
        trailEffect.highlightDuration = 0.1f;
    }

    /// <summary>
    /// Stays false until the first frame that has an entity, so a glance state already present on
    /// that frame gives no sound.
    /// </summary>
    bool firstUpdateComplete = false;
    public void Awake()
    {
        entityState = GetComponent<EntityState>();
        bumpEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.warriorBump);
    }

    void Update()
    {
        // A missing entity also turns the trail off.
        trailEffect.active = entity != null && entity.isThrownBerry;

        if (entity != null)
        {
	        if (firstUpdateComplete)
	        {
		        // Example: if glanceType goes None, Bump, Bump, the sound plays only on the second
		        // frame, because didBump is still false then and true by the third.
		        if (!didBump)
		        {
			        if (entity.glanceType == GameLogic.Entity.GlanceType.Bump)
			        {
				        // Pan is the x position divided by 22: x = 11 gives 0.5, and x = -22 gives
				        // -1, the far left of Unity's stereo range.
				        SoundManager.PlaySFX(bumpEvent,
					        entity.pos.ToUnityV2().x / 22f,
					        EntityRelation.None);
			        }
		        }

		        if (!didGlance)
		        {
			        if (entity.glanceType == GameLogic.Entity.GlanceType.Berry)
			        {
				        // A berry glance uses the same bump event, panned the same way.
				        SoundManager.PlaySFX(bumpEvent,
					        entity.pos.ToUnityV2().x / 22f,
					        EntityRelation.None);
			        }
		        }
	        }

	        // Recording the state at the end of the frame makes the dasher bump and berry glance
	        // sounds play once, on the frame the state first appears.
	        didBump = (GameLogic.Entity.GlanceType.Bump == entity.glanceType);
	        didGlance = (GameLogic.Entity.GlanceType.Berry == entity.glanceType);

	        firstUpdateComplete = true;
        }
    }
}

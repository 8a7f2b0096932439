/*
 * Plays the queen's sound effects when an entity flag turns on. Each Update compares the visual
 * entity's flags with the values saved at the end of the previous Update. The first Update with an
 * entity plays only the generic spawn sound, so states already active when the component starts do
 * not all sound at once. The entity relation is looked up on spawn and reused for the other
 * sounds.
 */
using UnityEngine;
using GameLogic;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;

public class QueenAudio : MonoBehaviour
{
  private EntityState entityState;
  private MatchManager.EntityRelation entityRelation;

  /// <summary>
  /// Read from EntityState on every access, so it follows whichever entity is current for visuals.
  /// </summary>
  private Entity entity => entityState.entityStateForVisuals;

  /// <summary>
  /// Each flag holds the matching entity value from the previous Update and is used to detect when
  /// that value changes.
  /// </summary>
  private bool didDie;
  private bool didFlap;
  private bool didGlance;
  private bool didDash;
  private bool didDive;
  private bool didSpawn;
  private bool didBump;
  private bool didJump;
  private bool firstUpdateComplete;

  private AudioEvent shakeEvent;
  private AudioEvent queenFlapEvent;
  private AudioEvent glanceEvent;
  private AudioEvent dashEvent;
  private AudioEvent bumpEvent;
  private AudioEvent diveEvent;
  private AudioEvent spawnEvent;
  private AudioEvent spawnEventGold;
  private AudioEvent spawnEventBlue;

  /// <summary>
  /// Every audio event is loaded once here; Update only plays them.
  /// </summary>
  public void Awake()
  {
    entityState = GetComponent<EntityState>();
    shakeEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.screenShake);
    queenFlapEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.wingFlap);
    diveEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.dive);
    glanceEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.glance);
    dashEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.dash);
    bumpEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.warriorBump);
    spawnEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.queenSpawn);
    spawnEventBlue = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.queenSpawnBlue);
    spawnEventGold = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.queenSpawnGold);
  }

  public void Update()
  {
    if (entity != null)
    {
      if (firstUpdateComplete)
      {
        // Each check fires only when the flag turns on, so a queen flapping for three frames in a
        // row plays one flap sound.
        if (!didDie && entity.died)
        {
          SoundManager.PlaySFX(shakeEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }

        if (!didFlap && entity.isFlapping)
        {
          SoundManager.PlaySFX(queenFlapEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }

        if (!didDive && entity.isDiving)
        {
          SoundManager.PlaySFX(diveEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }

        // A dash whose movement points straight down plays no dash sound.
        if (!didDash && entity.isDashing && entity.dP.normalized.y != -1)
        {
          SoundManager.PlaySFX(dashEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
        }

        if (!didGlance && entity.glanceType == Entity.GlanceType.Regular)
        {
          SoundManager.PlaySFX(glanceEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }

        // Regular glances and bumps are separate glance types, so each has its own sound and its
        // own saved flag.
        if (!didBump && entity.glanceType == Entity.GlanceType.Bump)
        {
          SoundManager.PlaySFX(bumpEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }

        // After the first Update, a spawn plays the team sound, gold for the red team and blue
        // otherwise, and refreshes entityRelation.
        if (!didSpawn && entity.isSpawning)
        {
          entityRelation = MatchManager.Instance.GetEntityRelation(entityState.GetCurrentEntity());
          if (entity.teamColor == Team.Color.Red)
          {
            SoundManager.PlaySFX(spawnEventGold, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
          else
          {
            SoundManager.PlaySFX(spawnEventBlue, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
        }

        // A jump reuses the flap sound.
        if (!didJump && entity.didJump)
        {
          SoundManager.PlaySFX(queenFlapEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }
      }
      else
      {
        //First time just play the spawn sound
        if (!didSpawn && entity.isSpawning)
        {
          entityRelation = MatchManager.Instance.GetEntityRelation(entityState.GetCurrentEntity());
          SoundManager.PlaySFX(spawnEvent, entity.pos.ToUnityV2().x / 22f, entityRelation);
        }
      }

      // Saved for the next frame's comparison; firstUpdateComplete switches later updates to the
      // full set of checks.
      didSpawn = entity.isSpawning;
      didDie = entity.died;
      didFlap = entity.isFlapping;
      didDive = entity.isDiving;
      didDash = entity.isDashing;
      didGlance = Entity.GlanceType.Regular == entity.glanceType;
      didBump = Entity.GlanceType.Bump == entity.glanceType;
      didSpawn = entity.isSpawning;
      didJump = entity.didJump;
      firstUpdateComplete = true;
    }
  }

  public void OnDestroy()
  {

  }

}

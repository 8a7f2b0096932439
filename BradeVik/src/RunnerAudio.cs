/*
 * Plays a runner's one-shot sound effects by watching its entity snapshot for flag changes. Each
 * Update compares the entity's current flags with copies stored at the end of the previous Update.
 * A sound plays only on a change, mostly a flag switching on; a throw is the berry flag switching
 * off. A state that lasts many frames therefore sounds once. The first Update with an entity
 * handles only spawning and captures the entity relation used by all later sounds. It also records
 * the flags, so states already present when the runner is first seen play nothing.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;

public class RunnerAudio : MonoBehaviour {

  private EntityState entityState;

  /// <summary>
  /// Read on the first Update that has an entity, and only if the entity is spawning then; every
  /// later sound reuses this value.
  /// </summary>
  private MatchManager.EntityRelation entityRelation; 
  
  /// <summary>
  /// Previous-frame copies of entity flags, all refreshed together at the end of each Update that
  /// has an entity.
  /// </summary>
  private bool didJump;
  private bool isHolding;
  private bool didMove;
  private bool didEat;
  private bool didSpawn;
  private bool hasSpeed;
  private bool didBump;
  private bool didBumpRegular;

  /// <summary>
  /// False until the first Update that finds an entity.
  /// </summary>
  private bool firstUpdateComplete;
  private GameLogic.Entity entity
  {
    get
    {
      return entityState.entityStateForVisuals;
    }
  }
  private AudioEvent rideSnailEvent;
  private AudioEvent snailEatEvent;
  private AudioEvent jumpEvent;
  private AudioEvent respawnEvent;
  private AudioEvent respawnEventGold;
  private AudioEvent respawnEventBlue;
  private AudioEvent pickUpBerryEvent;
  private AudioEvent throwBerryEvent;
  private AudioEvent speedBoostEvent;
  private AudioEvent bumpEvent;

  public void Awake() {
    this.entityState = this.GetComponent<EntityState>();

    this.rideSnailEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.rideSnail);
    this.snailEatEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.snailEat);
    this.jumpEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.jump);
    this.pickUpBerryEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.pickUpBerry);
    this.respawnEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.respawn);
    this.respawnEventGold = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.respawnGold);
    this.respawnEventBlue = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.respawnBlue);
    this.throwBerryEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.throwBerry);
    this.speedBoostEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.runnerPowerUp);
    this.bumpEvent = GameManager.GMInstance.assetSystem.LoadAudioEvent(AudioEventConfig.Instance.warriorBump);

    this.firstUpdateComplete = false;
  }

    public void Update() {
    GameLogic.Entity entity = this.entityState.entityStateForVisuals;
    if (entity != null)
    {
      if (firstUpdateComplete)
      {
        if (!didSpawn && entity.isSpawning)
        {
          // The Red team uses the gold respawn sound and any other team the blue one.
          if (entity.teamColor == GameLogic.Team.Red)
          {
            // Every call passes the entity's x divided by 22 to SoundManager; for example, x = 11
            // gives 0.5. Spawn sounds also pass this GameObject, while the others pass null.
            SoundManager.PlaySFX(respawnEventGold, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
          else
          {
            SoundManager.PlaySFX(respawnEventBlue, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
        }

        if (!isHolding && entity.isHoldingBerry)
        {
          SoundManager.PlaySFX(pickUpBerryEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        // A berry leaving the runner's hands counts as a throw only when the runner is not
        // occupied and not in the deposit animation, so depositing makes no throw sound.
        if (isHolding && !entity.isHoldingBerry && !entity.isOccupied && entity.animationData[0].animationState != GameLogic.Game.animationStates.deposit)
        {
          SoundManager.PlaySFX(throwBerryEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        if (!didEat && entity.isBeingEatenBySnail)
        {
          SoundManager.PlaySFX(snailEatEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        if (!didMove && entity.isRidingSnail)
        {
          SoundManager.PlaySFX(rideSnailEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        if (!didJump && entity.didJump)
        {
          SoundManager.PlaySFX(jumpEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        if (!hasSpeed && entity.hasSpeedBoost)
        {
          SoundManager.PlaySFX(speedBoostEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        // Bump and Regular glances share one sound but have separate flags, so a change from Bump
        // straight to Regular plays it again.
        if (!didBump && entity.glanceType == GameLogic.Entity.GlanceType.Bump)
        {
          SoundManager.PlaySFX(bumpEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }

        if (!didBumpRegular && entity.glanceType == GameLogic.Entity.GlanceType.Regular)
        {
          SoundManager.PlaySFX(bumpEvent, entity.pos.ToUnityV2().x / 22f, entityRelation, null);
        }
      }
      else
      {
        // First update: only a spawn sound can play here, and the entity relation is read at this
        // point.
        if (!didSpawn && entity.isSpawning)
        {
          entityRelation = MatchManager.Instance.GetEntityRelation(entityState.GetCurrentEntity());
          if (entity.teamColor == GameLogic.Team.Red)
          {
            SoundManager.PlaySFX(respawnEventGold, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
          else
          {
            SoundManager.PlaySFX(respawnEventBlue, entity.pos.ToUnityV2().x / 22f, entityRelation, this.gameObject);
          }
        }
      }
      // Flags are stored on the first update too, which is what keeps states already active then
      // from sounding.
      firstUpdateComplete = true;
      isHolding = entity.isHoldingBerry;
      didEat = entity.isBeingEatenBySnail;
      didMove = entity.isRidingSnail;
      didSpawn = entity.isSpawning;
      didJump = entity.didJump;
      hasSpeed = entity.hasSpeedBoost;
      didBump = GameLogic.Entity.GlanceType.Bump == entity.glanceType;
      didBumpRegular = GameLogic.Entity.GlanceType.Regular == entity.glanceType;
    }
  }

  public void OnDestroy() {}
}

/*
 * Ties a GameObject to a simulation entity by ID and, each frame, picks which Entity copy to draw
 * and where to place the transform. EntityState_Cache owns the history buffer and two scratch
 * entities, which Init hands to EntityState and clears for a new ID. UpdateState interpolates the
 * history into lastLerpedEntity when interpolation is on and, for locally predicted entities, also
 * interpolates an earlier time into predictionCheckEntity to measure prediction corrections. When
 * interpolation fails it falls back to the previous lerp, the raw server entity, or an off-screen
 * position, and removes the GameObject once the entity is gone.
 */
using GameLogic;
using GameLogic.Math;
using GameLogic.Utility;
using BradeVik.KillerQueenX;
using BradeVik.KillerQueenX.Extensions;
using UnityEngine;

using Vector2 = UnityEngine.Vector2;

public class EntityState_Cache
{
    public EntityHistory entityHistory;
    public Entity predictionCheckEntity;
    public Entity lastLerpedEntity;
    
    public EntityState_Cache(int historyLength)
    {
        entityHistory = new EntityHistory(historyLength, 0);
        predictionCheckEntity = new Entity();
        lastLerpedEntity = new Entity();
    }
    
    /// <summary>
    /// Clears the history and resets both scratch entities, so a reused cache carries nothing from
    /// the entity it last held.
    /// </summary>
    public void Init(uint entityID)
    {
        entityHistory.Clear();
        entityHistory.entityID = entityID;
        predictionCheckEntity.Initialize();
        lastLerpedEntity.Initialize();
    }
}

public class EntityState : MonoBehaviour
{
    /// <summary>
    /// Parking position used whenever there is no usable state to show.
    /// </summary>
    public static GameLogic.Math.Vector2 OffScreenPos = new GameLogic.Math.Vector2(1000, 1000);

    private struct InterpViz
    {
        public GameObject gameObject;
        public SpriteRenderer sr;
    }

    public uint entityID;
    public MatchClient matchClient;
    public EntityHistory entityHistory;
    public EntityInterpolator entityInterpolator;
    public Entity entityStateForVisuals;
    public Game game {  get { return matchClient.gameLogic; } }
    public bool isLocalControlled;
    public EntityState_Cache cache;


    private Entity predictionCheckEntity;
    private Entity lastLerpedEntity;
    private PredictionCorrection predictionCorrection;
    private bool hadSuccessfulLerp = false;

    void Awake()
    {
        predictionCorrection = new PredictionCorrection();
    }

    /// <summary>
    /// Destroys the GameObject when its entity no longer exists at Start. isLocalControlled is only
    /// true when the entity's actor matches this client's actorNr and the entity is player
    /// controlled, and is never set during debug recording playback.
    /// </summary>
    void Start()
    {
        var ent = GetCurrentEntity();

        if (ent == null)
        {
            Destroy(this.gameObject);
            return;
        }

        if (matchClient != null && ent != null)
        {
            if (GameManager.GMInstance.isPlayingDebugRecording == false)
            {
                var actor = matchClient.gameLogic.GetEntityActor(ent);
                isLocalControlled = actor != null && matchClient.actorNr == actor.actorNr && ent.isPlayerControlled;
            }
        }
    }

    /// <summary>
    /// UpdateState reads entityHistory, predictionCheckEntity and lastLerpedEntity, which only this
    /// method assigns, so Init must run before the first UpdateState.
    /// </summary>
    public void Init(EntityState_Cache cache)
    {
        this.cache = cache;
        
        entityStateForVisuals = GetCurrentEntity();
        entityHistory = cache.entityHistory;
        predictionCheckEntity = cache.predictionCheckEntity;
        lastLerpedEntity = cache.lastLerpedEntity;
    }

    public Entity GetCurrentEntity()
    {
        Entity ret = null;

        if (matchClient != null)
        {
            ret = matchClient.GetEntityByEntityID(entityID);
        }

        return ret;
    }

    /// <summary>
    /// Interpolation needs the debug flag on and is skipped while the match manager shows the
    /// current game state.
    /// </summary>
    public bool ShouldInterpolate()
    {
        return
            Game.gameConfiguration.debugParams.entityInterpolationEnabled &&
            !MatchManager.Instance.showCurrentGameState;
    }

    public void UpdateState(EntityInterpolator entityInterpolator, bool visualizeInterpolants)
    {
        var serverEntity = GetCurrentEntity();

        #region local prediction
        bool hasLocalPrediction = false;

        // Prediction applies only to this client's own entity, not to server-controlled entities,
        // and never during debug recording playback.
        if (matchClient.predictedInputEnabled)
        {
            hasLocalPrediction = serverEntity != null
                                 && isLocalControlled 
                                 && serverEntity.isServerControlled == false 
                                 && GameManager.GMInstance.isPlayingDebugRecording == false;
        }

        #endregion local prediction

        bool wasInterpolated = false;

        bool didNetLerp = false;
        bool shouldInterpolate = ShouldInterpolate();
        if (shouldInterpolate)
        {
            if (hasLocalPrediction)
            {
                // Runs before the net lerp below overwrites lastLerpedEntity, so the correction
                // compares the previous lerp result with the history at lastRenderTime;
                // hadSuccessfulLerp ensures lastLerpedEntity holds a real lerp and not initial
                // data.
                wasInterpolated = entityInterpolator.Interpolate(entityHistory, predictionCheckEntity, entityInterpolator.lastRenderTime);
                    
                // check prediction validity
                if (hadSuccessfulLerp && wasInterpolated)
                {
                    predictionCorrection.CalculateCorrections(lastLerpedEntity, predictionCheckEntity);
                }
            }

            didNetLerp = entityInterpolator.Interpolate(entityHistory, lastLerpedEntity, entityInterpolator.currentRenderTime);
        }

        Vector2 newPos;

        if (didNetLerp)
        {
            hadSuccessfulLerp = true;

            // set position
            if (lastLerpedEntity.inUse == false)
            {
                MatchManager.Instance.RemoveGameObjectByEntityID(entityID);
            }

            // A locally controlled entity is drawn at the prediction-corrected position; others
            // use the lerped position as is.
            if (isLocalControlled && hadSuccessfulLerp)
            {
                newPos = predictionCorrection.CalculatePosition(lastLerpedEntity).ToUnityV2();
            }
            else
            {
                newPos = lastLerpedEntity.pos.ToUnityV2();
            }

            entityStateForVisuals = lastLerpedEntity;
        }
        else if (serverEntity == null)
        {
            // No lerp and no server entity: the object is removed and parked off screen.
            MatchManager.Instance.RemoveGameObjectByEntityID(entityID);
            newPos = OffScreenPos.ToUnityV2();
        }
        else
        {
            if (shouldInterpolate)
            {
                // Interpolation is on but failed this frame: the last lerp is shown again, or, if
                // none has succeeded yet, the server entity is copied in and held off screen until
                // one does.
                if (hadSuccessfulLerp)
                {
                    entityStateForVisuals = lastLerpedEntity;
                }
                else
                {
                    serverEntity.CopyTo(lastLerpedEntity);
                    entityStateForVisuals = lastLerpedEntity;
                    entityStateForVisuals.pos = OffScreenPos;
                }
            }
            else
            {
                entityStateForVisuals = serverEntity;
            }

            newPos = entityStateForVisuals.pos.ToUnityV2();
        }

        transform.position = newPos;
    }
    
    /// <summary>
    /// Returns null for any index outside 0 to count - 1; for example an index equal to count gives
    /// null.
    /// </summary>
    private EntityHistory.Entry GetEntityState(EntityHistory entityHistory, int index)
    {
        if (index >= 0 && index < entityHistory.count)
        {
            return entityHistory.GetItems()[index];
        }

        return null;
    }
}

/*
 * Draws a snail entity. It uses the snail animator config and adds a trail effect in Awake, then
 * puts the trail on its own sorting layer in Start, so Awake must come first. Each frame it
 * updates the animation from the entity and turns the trail on only during a speed boost. A debug
 * flag can also show the ride collider and the linked head entity as tinted sprites, sized and
 * placed from entity data.
 */
using GameLogic.Animation;
using UnityEngine;
using GameLogic;
using BradeVik.KillerQueenX.Extensions;


public class Snail : AnimationBase
{    
    TrailEffect trailEffect;

    SpriteRenderer rideColliderSR;
    SpriteRenderer snailHeadSR;

    void Awake() {
        config = SnailAnimator.configMap;
        base.Awake();
        trailEffect = gameObject.AddComponent<TrailEffect>();
        // The trail copies the base class's sprite renderer, and its fade lifetime comes from the
        // snail game configuration.
        trailEffect.spriteRendererToTrail = spriteRenderer;
        trailEffect.faderMaxLifetime = Game.gameConfiguration.snail.trailLifetime;

        // DEBUG FOR HEAD
        rideColliderSR = transform.Find("RideCollider").GetComponent<SpriteRenderer>();
        snailHeadSR = transform.Find("SnailHead").GetComponent<SpriteRenderer>();
    }

    void Start() {
        trailEffect.sortingLayerID = SortingLayer.NameToID("SnailTrailEffect");
    }

                
    void Update() {

        // With no visual entity state, nothing changes this frame, and the trail keeps its last on
        // or off state.
        Entity entity = entityState.entityStateForVisuals;
        if (entity != null) {
            UpdateAnimationState(entity, true);

            trailEffect.active = entity.hasSpeedBoost;


            // DEBUG FOR HEAD
            if (Game.gameConfiguration.debugParams.alwaysShowSnailColliders) {
                rideColliderSR.enabled = true;
                rideColliderSR.color = Color.grey;
                // Divides by the parent's x scale, used for both axes, so the child's world size
                // equals the entity dims; for example dim (2,1) with parent scale 2 gives local
                // scale (1,0.5).
                rideColliderSR.transform.localScale = (entity.dim / transform.localScale.x).ToUnityV2();
                rideColliderSR.transform.localPosition = (entity.colliderOffset.ToUnityV2() / transform.localScale.x);
                // One above the snail's sorting order, so the debug box draws on top of the snail.
                rideColliderSR.sortingOrder = spriteRenderer.sortingOrder + 1;

                // The head is a separate entity linked from the snail; if there is none, the head
                // sprite keeps whatever state it last had.
                var snailHead = entityState.game.gameState.GetEntityReferenceOfType(entity, Entity.EntityType.SnailHead);
                if (snailHead != null ) {
                    snailHeadSR.enabled = true;
                    snailHeadSR.color = Color.yellow;
                    snailHeadSR.transform.localScale = (snailHead.dim / transform.localScale.x).ToUnityV2();
                    snailHeadSR.transform.position = (snailHead.pos.ToUnityV2() / transform.localScale.x);
                    snailHeadSR.sortingOrder = spriteRenderer.sortingOrder + 1;
                }
            } else {
                rideColliderSR.enabled = false;
                snailHeadSR.enabled = false;
            }
        }
    }
}

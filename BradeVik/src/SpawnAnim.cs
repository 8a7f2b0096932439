/*
 * Plays the respawn rise. While the entity's respawn time is ahead of server time, this object
 * slides up from one body height below the entity to its position. Each frame it copies the
 * player's sprite, and the bot helmet when one is needed, and adds slice values to the material.
 * Once respawn time passes, the object destroys itself.
 */
using System;
using GameLogic;
using BradeVik.KillerQueenX.Extensions;
using UnityEngine;

[RequireComponent(typeof(EntityState))]
[RequireComponent(typeof(PlayerVisuals))]
public class SpawnAnim : MonoBehaviour
{
    public EntityState entityState;
    public SpriteRenderer spriteRendererToClone;

    public SpriteRenderer botHelmetSpriteRendererToClone;

    private SpriteRenderer spriteRenderer;
    private PlayerVisuals playerVisuals;

    private MaterialPropertyBlock mpb;

    [SerializeField] private SpriteRenderer botHelmetSpriteRenderer;

    private void Start() {
        mpb = new MaterialPropertyBlock();
        playerVisuals = GetComponentInParent<PlayerVisuals>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        transform.localRotation = new Quaternion(0, 0, 0, 0);
    }

    private void Update()
    {
        Entity entity = entityState.entityStateForVisuals;
        if (entity != null) {
            float serverTimeNow = entityState.matchClient.gameLogic.gameState.serverTime;
            // The full respawn duration for this entity type, used as the divisor for progress.
            float respawnStartTime = Entity.RespawnTime(entity.entityType);
            if (entity.respawnTime > serverTimeNow) {
                float respawnPeriodLeft = entity.respawnTime - serverTimeNow;
                // Example: a duration of 3 with 1 second left gives 1 - 1/3 = 2/3, so the sprite
                // sits two thirds of the way from one dim.y below up to pos.
                float timeFraction = 1.0f - (respawnPeriodLeft / respawnStartTime);
                GameLogic.Math.Vector2 upOffset = new GameLogic.Math.Vector2(0, entity.dim.y);
                GameLogic.Math.Vector2 diff = GameLogic.Math.Vector2.Lerp(entity.pos - upOffset, entity.pos, timeFraction);

                transform.position = diff.ToUnityV2();
                
                UpdateSprite(entity, spriteRenderer, spriteRendererToClone);
                if (playerVisuals.NeedsBotHelmet()) {
                    UpdateSprite(entity, botHelmetSpriteRenderer, botHelmetSpriteRendererToClone);
                }
            } else {
                // Destroyed on the first frame at or after the respawn time; a null visual entity
                // leaves it in place.
                Destroy(gameObject);
            }
        }
    }

    private void UpdateSprite(Entity entity, SpriteRenderer spriteRenderer, SpriteRenderer spriteRendererToClone) {
        spriteRenderer.sprite = spriteRendererToClone.sprite;
        // The bottom of the collider: center y 5 with dim.y 2 gives 4.
        float colliderCenterHeight = entity.colliderCenter.y - (entity.dim.y * 0.5f);

        // Reads the source's property block first, so its other properties carry over, then sets
        // an upward slice normal and the collider-bottom height.
        spriteRendererToClone.GetPropertyBlock(mpb);
        mpb.SetVector("_SliceNormal", new Vector4(0f, 1f, 0f));
        mpb.SetFloat("_SliceDistance", colliderCenterHeight);
        spriteRenderer.SetPropertyBlock(mpb);
        // Sorting, tint and flips are copied every frame, so the clone keeps matching the source
        // sprite.
        spriteRenderer.sortingLayerID = spriteRendererToClone.sortingLayerID;
        spriteRenderer.sortingOrder = spriteRendererToClone.sortingOrder;
        spriteRenderer.color = spriteRendererToClone.color;
        spriteRenderer.flipX = spriteRendererToClone.flipX;
        spriteRenderer.flipY = spriteRendererToClone.flipY;
    }
}

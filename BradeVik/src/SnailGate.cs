/*
 * Places a snail gate at its entity's position every frame. On the first frame with entity data it
 * picks the blue or gold animator controller. Any team other than blue uses gold and mirrors both
 * sprites.
 */
using UnityEngine;
using UnityEngine.Assertions;
using BradeVik.KillerQueenX.Extensions;
using GameLogic;

public class SnailGate : MonoBehaviour {

    public Animator animator;

    public RuntimeAnimatorController blueAnimator;
    public RuntimeAnimatorController goldAnimator;

    EntityState entityState;
    SpriteRenderer frontSpriteRenderer;
    SpriteRenderer backSpriteRenderer;

    ColorPalette colorPalette;

    // Components
    void Awake() {
        entityState = GetComponent<EntityState>();
        frontSpriteRenderer = transform.Find("FrontSprite").GetComponent<SpriteRenderer>();
        backSpriteRenderer = transform.Find("BackSprite").GetComponent<SpriteRenderer>();
    }

    // Actions
    public Team.Color teamColor = Team.Color.None; // set in update

    void Update() {

        Entity entity = entityState.entityStateForVisuals;
        if (entity != null) {

            // Runs once; if the entity's own color is None, it runs again on the next frame.
            if (teamColor == Team.Color.None) {
                teamColor = entity.teamColor;
                if (teamColor == Team.Color.Blue) {
                    animator.runtimeAnimatorController = blueAnimator;
                } else {
                    animator.runtimeAnimatorController = goldAnimator;
                    frontSpriteRenderer.flipX = true;
                    backSpriteRenderer.flipX = true;
                }
            }

            transform.position = entity.pos.ToUnityV2();
        }
    }
}

/*
 * Each frame, sets the sprite's rotation, animator state and flip from the entity state used for
 * visuals, through ServerAnimator. The last animator type is remembered between frames so the
 * controller is swapped only when the type changes.
 */
using UnityEngine;
using GameLogic.Animation;

public class AnimationBase : MonoBehaviour
{
	protected EntityState entityState;
	protected SpriteRenderer spriteRenderer;
	protected Animator animator;
	protected GameLogic.Animation.AnimatorType lastAnimatorType;
	protected ConfigMap config;

	protected void Awake()
	{
		entityState = GetComponent<EntityState>();
		animator = GetComponent<Animator>();
		// Zero means no type yet, so the first non-zero type differs and triggers a controller
		// load.
		lastAnimatorType = 0;
		spriteRenderer = GetComponent<SpriteRenderer>();
		ServerAnimator.Awake(animator);
	}

	protected void Update()
	{
		var entity = entityState.entityStateForVisuals;
		if (entity != null)
		{
			UpdateAnimationState(entity);
		}
	}

	protected void UpdateAnimationState(GameLogic.Entity entity, bool updateAnimator = true)
	{
		// Converts radians to degrees about z; e.g. PI/2 gives 90.
		transform.rotation = Quaternion.Euler(0, 0, entity.rotationInRadians * 180f / Mathf.PI);
		var data = entity.animationData[0];
		ServerAnimator.Update(animator, data, config, lastAnimatorType, spriteRenderer, entity.facingRight, updateAnimator);
		// Recorded after the call so the next frame compares against this frame's type.
		lastAnimatorType = data.animatorType;
	}
}

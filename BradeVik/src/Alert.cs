/*
 * Base for alert visuals: caches the EntityState found in its parents on Awake and restarts the
 * alert animation on request.
 */
using UnityEngine;
using GameLogic;

public abstract class Alert : MonoBehaviour
{
	public Animator animator;

	[HideInInspector]
	public EntityState entityState;

	protected virtual void Awake()
	{
		entityState = GetComponentInParent<EntityState>();
	}

	public void PlayAlert()
	{
		animator.Play(Game.animationStates.alert, -1, 0f);
	}
}

/*
 * Drives a laser shot's sprite from its entity state each frame. Update feeds the animation data
 * to ServerAnimator, picks a palette by team and shows an optional debug hurt box. LateUpdate then
 * sizes the mask and shifts the body inside it. Neither method does anything while
 * entityStateForVisuals is null.
 */
using UnityEngine;
using GameLogic;
using GameLogic.Animation;
using BradeVik.KillerQueenX.Extensions;
using Team = GameLogic.Team;

public class LaserShotVisuals : MonoBehaviour
{
	public EntityState entityState;
	public SpriteRenderer spriteRenderer;
	public Animator animator;
	public SpriteMask spriteMask;
	public SpriteRenderer hurtBoxViz;
	/// <summary>
	/// Passed to ServerAnimator as the previous type, then replaced with the current type after
	/// each update.
	/// </summary>
	private AnimatorType lastAnimatorType;
	private ColorPalette colorPalette;

	void Awake()
	{
		// The hurt box stays hidden unless the debug flag turns it on.
		hurtBoxViz.enabled = false;
		lastAnimatorType = (AnimatorType)0;
		var colorShader = GameManager.GMInstance.assetSystem.LoadAsset<Texture2D>("laser-shot-palette");
		colorPalette = new ColorPalette(colorShader);
	}

	void Update()
	{
		var entity = entityState.entityStateForVisuals;
		if (entity != null)
		{
			var animationData = entity.animationData[0];
			ServerAnimator.Update(animator, animationData, LaserShotAnimator.configMap, lastAnimatorType, spriteRenderer, entity.facingRight, true);
			this.lastAnimatorType = animationData.animatorType;

			var team = entityState.game.GetEntityTeam(entity);
			if (team.blackTeam)
			{
				// The black team cycles through palette colours instead of holding one; Red uses
				// index 1 and every other team uses index 0.
				colorPalette.CycleColors(spriteRenderer, 2, 12, 3);
			}
			else if (team.color == Team.Red)
			{
				colorPalette.SetColorPalette(spriteRenderer, 1);
			}
			else
			{
				colorPalette.SetColorPalette(spriteRenderer, 0);
			}

			if (Game.gameConfiguration.debugParams.alwaysShowHurtBoxes)
			{
				hurtBoxViz.transform.localScale = entity.dim.ToUnityV2();
				// A team colour other than gold (Red) or Blue keeps whatever colour the hurt box last
				// had.
				if (entity.teamColor == Team.Color.Red)
				{
					hurtBoxViz.color = Color.yellow;
				}
				else if (entity.teamColor == Team.Color.Blue)
				{
					hurtBoxViz.color = Color.blue;
				}
				hurtBoxViz.enabled = true;
			}
			else
			{
				hurtBoxViz.enabled = false;
			}
		}
	}

	private void LateUpdate()
	{
		var entity = entityState.entityStateForVisuals;
		if (entity != null)
		{
			// The mask width follows the parent LaserShot entity, while the body offset below uses the
			// shot's own width.
			Entity parent = entityState.game.gameState.GetEntityReferenceOfType(entity, Entity.EntityType.LaserShot);

			// Update the mask size
			Vector3 scale = spriteMask.transform.localScale;
			scale.x = parent.dim.x;
			spriteMask.transform.localScale = scale;

			float maskHalfWidth = entity.dim.x * 0.5f;
			float bodyHalfWidth = spriteRenderer.bounds.size.x * 0.5f;

			Vector3 offset = spriteRenderer.transform.localPosition;
			// For example, a mask half-width of 2 and a body half-width of 0.5 put the body at x =
			// 1.5. A flipped sprite moves it to -1.5, so the body sits against one edge of the
			// mask.
			offset.x = maskHalfWidth - bodyHalfWidth;

			// Adjust for direction
			if (spriteRenderer.flipX)
			{
				offset.x = -offset.x;
			}

			spriteRenderer.transform.localPosition = offset;
		}
	}
}

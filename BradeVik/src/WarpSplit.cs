/*
 * Draws the wrap-around half of a sprite that overlaps a warp. In each LateUpdate, unless a scene
 * is loading, Split runs once for horizontal warps and once for vertical warps. Each pass compares
 * this sprite's world bounds with the colliders of the game logic's warps. When a warp of that
 * orientation overlaps, a child copy of the sprite is shown, shifted by the offset from that warp
 * to its related warp. Otherwise the copy is hidden. Start must have built both child copies
 * before Split runs.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;

public class WarpSplit : MonoBehaviour
{
	public enum SplitType
	{
		Horizontal,
		Vertical
	}

	private SpriteRenderer spriteRenderer;

	private GameObject splitGameObjectH;

	private SpriteRenderer splitGameObjectSpriteRendererH;

	private GameObject splitGameObjectV;

	private SpriteRenderer splitGameObjectSpriteRendererV;
    private Material material;
    private MaterialPropertyBlock mpb;

    void Start()
	{
		spriteRenderer = GetComponent<SpriteRenderer>();
        material = GameManager.GMInstance.assetSystem.LoadAsset<Material>("Standard");
        mpb = new MaterialPropertyBlock();
        InitializeSplitGameObject();
	}

	private void InitializeSplitGameObject()
	{
		splitGameObjectH = new GameObject("Split game object horizontal");
		splitGameObjectSpriteRendererH = splitGameObjectH.AddComponent<SpriteRenderer>();
		// This material is replaced by the "Standard" material on every Split call.
		splitGameObjectSpriteRendererH.material = spriteRenderer.material;
		splitGameObjectH.transform.parent = transform;
		splitGameObjectH.transform.localScale = new Vector3(1, 1, 1);
		splitGameObjectH.SetActive(false);

		splitGameObjectV = new GameObject("Split game object vertical");
		splitGameObjectSpriteRendererV = splitGameObjectV.AddComponent<SpriteRenderer>();
		splitGameObjectSpriteRendererV.material = spriteRenderer.material;
		splitGameObjectV.transform.parent = transform;
		splitGameObjectV.transform.localScale = new Vector3(1, 1, 1);
		splitGameObjectV.SetActive(false);
	}

	void LateUpdate()
	{
		if (!GameManager.GMInstance.loadingScene)
		{
			Split(SplitType.Horizontal, splitGameObjectH, splitGameObjectSpriteRendererH);
			Split(SplitType.Vertical, splitGameObjectV, splitGameObjectSpriteRendererV);
		}
	}

	private void Split(SplitType splitType, GameObject splitGameObject, SpriteRenderer splitGameObjectSpriteRenderer)
	{
		bool setSplitActive = false;
		Sprite s = spriteRenderer.sprite;
        // Both the original and the copy are given the "Standard" material on every pass, whether
        // or not a split happens.
        spriteRenderer.material = material;
        splitGameObjectSpriteRenderer.material = material;
		if (s != null)
		{
			var pos = transform.position;
			// The game logic uses its own vector and rect types, so Unity positions and bounds are
			// converted before testing them against warps.
			var pos2 = new GameLogic.Math.Vector2(pos.x, pos.y);
			var rect = s.rect;
			var b = spriteRenderer.bounds;
			var min = b.min.ToGLV2();
			var max = b.max.ToGLV2();
			var glRect = new GameLogic.Math.Rect(min, max);
			GameLogic.Game game = MatchManager.Instance.currentClient.gameLogic;
			var warps = game.world.warps;
			for (int i = 0; i < warps.Count; i++)
			{
				var _warp = warps[i];
				var warpRect = _warp.colliderRect;

				// A warp taller than it is wide counts as Horizontal, and a square or wider one as
				// Vertical, so each warp is handled by only one of the two passes.
				SplitType warpSplitType = warpRect.dim.y > warpRect.dim.x ? SplitType.Horizontal : SplitType.Vertical;
				if (splitType == warpSplitType && warpRect.Intersects(glRect))
				{
					// For example, a warp at x = -10 paired with one at x = 10 gives a translation
					// of (20, 0), so a sprite at (-9.5, 3) gets its copy at (10.5, 3).
					var translation = game.GetRelatedWarp(_warp).pos - _warp.pos;
					var translatedPos = pos2 + translation;
					
					setSplitActive = true;
					splitGameObject.SetActive(true);
					splitGameObjectSpriteRenderer.sprite = spriteRenderer.sprite;
					splitGameObjectSpriteRenderer.flipX = spriteRenderer.flipX;
					splitGameObjectSpriteRenderer.flipY = spriteRenderer.flipY;
					splitGameObjectSpriteRenderer.color = spriteRenderer.color;
					splitGameObjectSpriteRenderer.sortingOrder = spriteRenderer.sortingOrder;
					splitGameObjectSpriteRenderer.sortingLayerID = spriteRenderer.sortingLayerID;
					splitGameObjectSpriteRenderer.enabled = spriteRenderer.enabled;
					// The copy is placed in world space. As a child it then follows this object
					// until the next LateUpdate places it again.
					splitGameObject.transform.position = new Vector3(translatedPos.x, translatedPos.y);
					// Only the first overlapping warp of each orientation gets a copy.
					break;
				}
			}
		}
		if (!setSplitActive)
		{
			splitGameObject.SetActive(false);
			spriteRenderer.sprite = s;
			// Reads the renderer's property block and writes it straight back.
			spriteRenderer.GetPropertyBlock(mpb);
			spriteRenderer.SetPropertyBlock(mpb);
		}
	}
}

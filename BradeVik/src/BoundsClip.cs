/*
 * Each LateUpdate tests the sprite's world bounds against the current game world's warps. For the
 * first warp that overlaps, it writes that warp's normal and offset into the renderer's slice
 * properties; with no overlap it writes a fixed default instead. The object deactivates itself
 * when a scene load starts.
 */
using UnityEngine;

using GameLogic;
using BradeVik.KillerQueenX.Extensions;
using Vector2 = GameLogic.Math.Vector2;

public class BoundsClip : MonoBehaviour
{
	SpriteRenderer spriteRenderer;
	MaterialPropertyBlock mpb;

    // Start is called before the first frame update
    void Start()
    {
		spriteRenderer = GetComponent<SpriteRenderer>();
		mpb = new MaterialPropertyBlock();
        GameManager.GMInstance.OnLoadSceneStart += ScenLoadStart;
    }

    void OnDestroy()
    {
        GameManager.GMInstance.OnLoadSceneStart -= ScenLoadStart;
    }

    void LateUpdate()
    {
		bool applyClip = false;

		Sprite spr = spriteRenderer.sprite;
		if (spr != null)
		{
			UnityEngine.Bounds bounds = spriteRenderer.bounds;
			Vector2 boundsPos = bounds.min.ToGLV2();
			Vector2 boundsSize = bounds.max.ToGLV2();

			GameLogic.Math.Rect spriteRect = new GameLogic.Math.Rect(
				boundsPos,
				boundsSize);

			foreach (var warp in MatchManager.Instance.currentClient.gameLogic.world.warps)
			{
				if (warp.colliderRect.Intersects(spriteRect))
				{
					applyClip = true;

					UnityEngine.Vector4 unityNormal = warp.warpNormal.ToUnityV2();

					// Offset of the warp plane along its normal; for example, pos (5, 2) with
					// normal (1, 0) gives 5.
					float warpDist = Vector2.Dot(warp.pos, warp.warpNormal);

					// Reading the block first keeps any other properties already set on the
					// renderer.
					spriteRenderer.GetPropertyBlock(mpb);
					mpb.SetVector("_SliceNormal", unityNormal);
					mpb.SetFloat("_SliceDistance", warpDist);
					spriteRenderer.SetPropertyBlock(mpb);
					break;
				}
			}
		}

		if (!applyClip)
		{
			spriteRenderer.sprite = spr;
			spriteRenderer.GetPropertyBlock(mpb);
			mpb.SetVector("_SliceNormal", new UnityEngine.Vector4(1, 0, 0, 0));
			mpb.SetFloat("_SliceDistance", -1000.0f);
			spriteRenderer.SetPropertyBlock(mpb);
		}
	}

    void ScenLoadStart()
    {
        this.gameObject.SetActive(false);
    }
}

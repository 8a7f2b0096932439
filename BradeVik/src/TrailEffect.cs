/*
 * Leaves an afterimage trail behind a sprite. While active is set, LateUpdate takes a pooled copy
 * of the "Fader" asset every spawnInterval seconds, places it at this object's position and copies
 * the sprite, flips and colour of spriteRendererToTrail into it. Each copy gets a rising sorting
 * order on the TrailEffect layer. Once a copy's lifetime passes its maxLifetime it is hidden and
 * returned to the pool.
 */
using UnityEngine;
using GameLogic.Utility;

public class TrailEffect : MonoBehaviour
{
	private class FaderEffectEntry
	{
		public GameObject gameObject;
		public FaderEffect fe;
	}

	public SpriteRenderer spriteRendererToTrail;

	public bool active = false;

	public TrailEffect.Type type;

	public ColorShift colorShift;

	[HideInInspector]
	public GameObject faderGameObject;

	public float faderMaxLifetime = 0.3f;

	public float spawnInterval = 0.02f;

	public float highlightDuration = 0.3f;

	private float timeSinceLastFader;

	private int lastSortingOrder;

	public int sortingLayerID;

	private ObjectPool<FaderEffectEntry> faderEffectEntries;

	private void Awake()
	{
		faderGameObject = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Fader");
		sortingLayerID = SortingLayer.NameToID("TrailEffect");
		// The pool's factory instantiates a new Fader only when no free entry can be reused.
		faderEffectEntries = new ObjectPool<FaderEffectEntry>
		(
			() =>
			{
				var entry = new FaderEffectEntry()
				{
					gameObject = Instantiate(faderGameObject, transform.position, Quaternion.identity)
				};
				entry.fe = entry.gameObject.GetComponent<FaderEffect>();
				return entry;
			}
		);
	}

	void OnDestroy()
	{
		// Live and free entries are destroyed separately, so every instantiated fader is cleaned
		// up.
		for (int i = 0; i < faderEffectEntries.Count; i++)
		{
			Destroy(faderEffectEntries[i].gameObject);
		}

		var freeFEs = faderEffectEntries.FreeList();
		for (int i = 0; i < freeFEs.Count; i++)
		{
			Destroy(freeFEs[i].gameObject);
		}
	}

	private void LateUpdate()
	{
		if (active)
		{
			timeSinceLastFader += Time.deltaTime;
			// The check is strict. At about 60 fps (0.0167 s a frame) with a 0.02 interval, a copy
			// spawns every second frame.
			if (timeSinceLastFader > spawnInterval)
			{
				var fe = faderEffectEntries.New();
				fe.gameObject.SetActive(true);
				fe.gameObject.transform.position = transform.position;
				var feController = fe.fe;
				feController.lifetime = 0;
				feController.colorShift = colorShift;
				feController.highlightDuration = highlightDuration;
				feController.maxLifetime = faderMaxLifetime;

				var spriteRenderer = feController.spriteRenderer;
				// The counter only grows, so each newer copy draws above the older ones.
				int sortingOrder = lastSortingOrder++;
				spriteRenderer.color = new Color(1, 1, 1, 0.5f);
				spriteRenderer.flipX = spriteRendererToTrail.flipX;
				spriteRenderer.flipY = spriteRendererToTrail.flipY;
				spriteRenderer.color = spriteRendererToTrail.color;
				spriteRenderer.sprite = spriteRendererToTrail.sprite;
				spriteRenderer.sortingOrder = sortingOrder;
				spriteRenderer.sortingLayerID = sortingLayerID;

				// clear the spawn
				timeSinceLastFader = 0;
				// The fader's Update is run once in the frame it is spawned.
				feController.Update();
			}
		}
		else
		{
			// Resetting while inactive makes the first copy after reactivation wait a full
			// interval.
			timeSinceLastFader = 0;
		}

		for (int i = 0; i < faderEffectEntries.Count; i++)
		{
			var fe = faderEffectEntries[i];
			if (fe.fe.lifetime > fe.fe.maxLifetime)
			{
				fe.gameObject.SetActive(false);
				faderEffectEntries.Free(faderEffectEntries[i]);
				// Stepping i back makes the loop look at the same index again after an entry is
				// freed.
				--i;
			}
		}
	}

	public enum Type
	{
		None,
		Attack,
		Speed,
		Berry
	}
}

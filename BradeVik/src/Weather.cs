/*
 * Scrolls parallax clouds across the camera view. This plain class does nothing until its owner
 * calls Update(dT). The constructor sets up three cloud layers (close, middle, far) and fills a
 * pool of hidden cloud objects, up to maxClouds of them. It then runs Prime so the sky starts
 * filled. Each Update moves the live clouds left and returns any that have passed the left screen
 * edge to the pool. SpawnCloud then adds at most one cloud per layer when that layer's gap at the
 * right edge is wide enough.
 */
using System.Collections.Generic;
using UnityEngine;

public class Weather
{
	private class Cloud
	{
		public enum Type
		{
			Close,
			Middle,
			Far,
			Count
		}
		public GameObject go;
		public SpriteRenderer spriteRenderer;
		public Vector3 velocity; // in units/sec
		/// <summary>
		/// Size of the cloud's current sprite in world units, set when it spawns; used for edge
		/// tests.
		/// </summary>
		public Vector2 dim;

		public void SetVelocity(float cloudSpeed)
		{
			velocity = new Vector3(cloudSpeed, 0, 0);
		}
	}

	private enum CloudAlign
	{
		Top,
		Bottom
	}

	private struct CloudType
	{
		public List<Sprite> sprites;
		public float yOffset;

		public CloudAlign alignment;

		public int sortingOrder;

		public float parallaxMultiplier;

		public float minCloudDist;
		public float maxCloudDist;

		// changes
		public Cloud lastSpawnedCloud;
		/// <summary>
		/// Starts at 0. After each spawn it is redrawn between minCloudDist and maxCloudDist.
		/// </summary>
		public float nextCloudDistToSpawn;
	}

	public int maxClouds;

	public float cloudSpeed; // in units/sec

	private Cloud[] clouds;
	private int cloudCount;

	private Cloud[] freeClouds;
	private int freeCloudCount;

	private CloudType[] cloudTypes;

	public Weather()
	{
		maxClouds = 10;
		clouds = new Cloud[maxClouds];
		cloudCount = 0;

		freeClouds = new Cloud[maxClouds];
		freeCloudCount = maxClouds;

		cloudSpeed = 0.15f;

		cloudTypes = new CloudType[(int)Cloud.Type.Count];
		// CloudType is a struct, so each local is a copy and has to be written back into the array
		// after it is set up.
		var close = cloudTypes[(int)Cloud.Type.Close];
		close.sprites = new List<Sprite>
		{
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("largeclouddesat")
		};
		close.yOffset = 12.27f;
		close.alignment = CloudAlign.Top;
		close.sortingOrder = 2;
		close.parallaxMultiplier = 1.4f;
		close.minCloudDist = 1;
		close.maxCloudDist = 5;
		cloudTypes[(int)Cloud.Type.Close] = close;

		var middle = cloudTypes[(int)Cloud.Type.Middle];
		middle.sprites = new List<Sprite>
		{
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("middlecloud1desat"),
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("middlecloud2desat"),
		};
		middle.yOffset = 6.87f;
		middle.alignment = CloudAlign.Bottom;
		middle.sortingOrder = 1;
		middle.parallaxMultiplier = 0.7f;
		middle.minCloudDist = 1;
		middle.maxCloudDist = 5;
		cloudTypes[(int)Cloud.Type.Middle] = middle;

		var far = cloudTypes[(int)Cloud.Type.Far];
		far.sprites = new List<Sprite>
		{
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("farcloud1desat"),
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("farcloud2desat"),
			GameManager.GMInstance.assetSystem.LoadAsset<Sprite>("farcloud3desat"),
		};
		far.yOffset = 5.56f;
		far.alignment = CloudAlign.Bottom;
		far.sortingOrder = 0;
		far.parallaxMultiplier = 0.3f;
		far.minCloudDist = 1;
		far.maxCloudDist = 5;
		cloudTypes[(int)Cloud.Type.Far] = far;

		Vector3 p = Camera.main.transform.position;

		GameObject cloudPrefab = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Cloud");
		// Without the cloud art there are no clouds to move.
		if (cloudPrefab == null) freeCloudCount = 0;
		// With no prefab, freeCloudCount is 0 here, so no clouds are created and SpawnCloud stops
		// at once.
		for (int i = 0; i < freeCloudCount; ++i)
		{
			Cloud cloud = new Cloud();
			cloud.go = GameObject.Instantiate(cloudPrefab);
			cloud.spriteRenderer = cloud.go.GetComponent<SpriteRenderer>();
			cloud.spriteRenderer.enabled = false;
			freeClouds[i] = cloud;
		}

		Prime();
	}

	public void Update(float dT)
	{
		var height = Camera.main.orthographicSize * 2.0f;
		// Visible world width comes from the orthographic height and the screen aspect. Size 5 at
		// 16:9 gives a height of 10 and a width of about 17.8.
		var width = height * Screen.width / Screen.height;

		Vector3 pos = Camera.main.transform.position;
		float deleteMaxX = pos.x - width * .5f;
		for (int i = 0; i < cloudCount; ++i)
		{
			var cloud = clouds[i];
			var go = cloud.go;
			go.transform.Translate(cloud.velocity * dT);
			// A cloud is recycled once its right edge reaches the left screen edge. With the
			// camera at x = 0 and a width of 17.8, that edge is -8.9, so a 4-wide cloud centred at
			// -10.9 goes back to the pool.
			if (go.transform.position.x + cloud.dim.x * .5f <= deleteMaxX)
			{
				// delete
				cloud.spriteRenderer.enabled = false;
				// Swap-remove: the last live cloud fills slot i, keeping clouds packed in the
				// first cloudCount slots.
				if (i < cloudCount - 1)
				{
					clouds[i] = clouds[cloudCount - 1];
				}
				--cloudCount;
				freeClouds[freeCloudCount++] = cloud;
			}
		}

		SpawnCloud(dT);
	}

	private void SpawnCloud(float dT)
	{
		Vector3 pos = Camera.main.transform.position;
		var height = Camera.main.orthographicSize * 2.0f;
		var width = height * Screen.width / Screen.height;
		var width2 = width / 2;
		for (int i = 0; i < cloudTypes.Length; ++i)
		{
			// Once the pool is empty, no layer spawns during this step.
			if (freeCloudCount <= 0)
				break;

			var cloudType = cloudTypes[i];
			// A layer with no cloud yet starts at float.MaxValue, so it spawns right away.
			float distFromLastCloud = float.MaxValue;
			if (cloudType.lastSpawnedCloud != null)
			{
				float right = pos.x + width2;
				float xRightOfCloud = cloudType.lastSpawnedCloud.go.transform.position.x + cloudType.lastSpawnedCloud.dim.x * .5f;
				// New clouds start with their left edge on the right screen edge, so this gap
				// starts negative. It must grow past nextCloudDistToSpawn as the cloud drifts left
				// before the next cloud appears.
				distFromLastCloud = right - xRightOfCloud;
			}
			if (distFromLastCloud > cloudType.nextCloudDistToSpawn)
			{
				// spawn a new cloud
				
				var cloud = freeClouds[--freeCloudCount];
				// The integer overload excludes the upper bound, so any of the layer's sprites can
				// be picked.
				int spriteIndex = Random.Range(0, cloudType.sprites.Count);
				var sprite = cloudType.sprites[spriteIndex];
				float width1 = sprite.bounds.size.x;
				float height1 = sprite.bounds.size.y;
				float height2 = height1 * .5f;

				var spawnPos = new Vector3(pos.x, pos.y, cloud.go.transform.position.z);
				// Top-aligned clouds hang with their top edge yOffset above the camera centre.
				// Bottom-aligned clouds sit with their bottom edge there.
				if (cloudType.alignment == CloudAlign.Top)
				{
					spawnPos += new Vector3((width + width1) * .5f, cloudType.yOffset - height2);
				}
				else if (cloudType.alignment == CloudAlign.Bottom)
				{
					spawnPos += new Vector3((width + width1) * .5f, cloudType.yOffset + height2);
				}
				cloud.dim.x = width1;
				cloud.dim.y = height1;
				cloud.go.transform.position = spawnPos;
				// A negative velocity moves clouds left. Close clouds move at 0.15 * 1.4 = 0.21
				// units/s and far ones at 0.045.
				cloud.SetVelocity(-cloudSpeed * cloudType.parallaxMultiplier);
				cloud.spriteRenderer.sprite = sprite;
				cloud.spriteRenderer.sortingOrder = cloudType.sortingOrder;
				cloud.spriteRenderer.enabled = true;
				cloudType.lastSpawnedCloud = cloud;
				cloudType.nextCloudDistToSpawn = Random.Range(
					cloudType.minCloudDist,
					cloudType.maxCloudDist
				);

				// add it to alive clouds
				clouds[cloudCount++] = cloud;
				// The modified copy is stored back so lastSpawnedCloud and the new spacing
				// persist.
				cloudTypes[i] = cloudType;
			}
		}
	}

	private void Prime()
	{
		int iters = 200;
		// 200 steps of 2.5 s simulate 500 s of drift, so clouds already span the screen on the
		// first frame.
		float dt = 500f / iters;
		for (int i = 0; i < iters; ++i)
		{
			Update(dt);
		}
	}
}

/*
 * Breaks a sprite into a 15 by 15 grid of separate sprite objects, each placed where it sat in the
 * original. Each frame it moves the pieces outward and fades them until runTime reaches
 * maxDuration; after that the pieces stay where they stopped. OnDestroy removes every piece object
 * and the sprite created for it.
 */
using UnityEngine;
using System.Collections.Generic;

public class Exploder : MonoBehaviour {
	List<ExploderParticleState> explosionObjects = new List<ExploderParticleState>(); 

	/// <summary>
	/// Pieces only move and fade while runTime is below this value, so it must be set above zero
	/// for any motion.
	/// </summary>
	public float maxDuration = 0f;
	public float runTime = 0f;

	public void StartExplosion(Vector2 position, Sprite sprite, Color color, bool flipX) {
		int numX = 15;
		int numY = 15;

		Rect baseRect = sprite.rect;
		// Integer division: a sprite 100 pixels wide gives 6-pixel pieces, so only 90 pixels
		// across are used.
		int pieceWidth = (int)(baseRect.width / numX);
		int pieceHeight = (int)(baseRect.height / numY);

		float baseX = 0f;
		float baseY = 0f;

		float oneOverPixelsPerUnit = 1f / sprite.pixelsPerUnit;
		float halfOneOverPixel = oneOverPixelsPerUnit * 0.5f;
		// Half the sprite's size in world units. Subtracting it centers the grid on position.
		Vector2 piecePixelEdge = new Vector2(baseRect.width * halfOneOverPixel, baseRect.height * halfOneOverPixel);

		for (int y = 0; y < numY; y++) {
			baseX = 0;
			for (int x = 0; x < numX; x++) {
				Rect pieceRect = baseRect;
				pieceRect.xMin += baseX;
				pieceRect.yMin += baseY;
				pieceRect.xMax = pieceRect.xMin + pieceWidth;
				pieceRect.yMax = pieceRect.yMin + pieceHeight;

				Vector2 pivot = new Vector2(0f, 0f);
				Sprite frag = Sprite.Create(sprite.texture, pieceRect, pivot, sprite.pixelsPerUnit);

				GameObject go = new GameObject();
				SpriteRenderer spriteRenderer = go.AddComponent<SpriteRenderer>();
				spriteRenderer.sprite = frag;
				spriteRenderer.color = color;
				spriteRenderer.sortingOrder = 2;
				spriteRenderer.flipX = flipX;

				Vector2 dir = new Vector2(baseX * oneOverPixelsPerUnit, baseY * oneOverPixelsPerUnit);
				dir -= piecePixelEdge;

				if (flipX) {
					dir.x *= -1;
				}

				Vector2 pos = dir + position;
				go.transform.position = pos;
				go.SetActive(true);

				ExploderParticleState newParticle = new ExploderParticleState();
				Vector2 offset = pos - position;
				if (offset.sqrMagnitude == 0) offset = Vector2.up;
				// Dividing by the half-diagonal length, instead of normalizing, makes corner
				// pieces fly faster than pieces near the center. A zero offset is replaced by up
				// so that no piece stays still.
				Vector2 norm = offset / piecePixelEdge.magnitude;
				newParticle.gameObject = go;
				// The speed factor lies between 15 and 20.
				newParticle.velocity = norm * (20f + Random.Range (-5f, 0f));
				newParticle.spriteRenderer = spriteRenderer;
				newParticle.color = color;
				explosionObjects.Add(newParticle);
				baseX += pieceWidth;
			}
			baseY += pieceHeight;
		}
	}

	void OnDestroy() {
		foreach(ExploderParticleState eps in explosionObjects) {
			GameObject.Destroy(eps.spriteRenderer.sprite);
			GameObject.Destroy(eps.gameObject);
		}
	}

	void Update() {
		runTime += Time.deltaTime;
		if (runTime < maxDuration) {
			foreach(ExploderParticleState eps in explosionObjects) {
				Vector3 dPos = eps.velocity * Time.deltaTime;
				eps.gameObject.transform.position += dPos;

				Color c = eps.color;
				c.a = 1f - (runTime / maxDuration);
				eps.spriteRenderer.color = c;
			}
		}
	}

	class ExploderParticleState {
		public GameObject gameObject;
		public SpriteRenderer spriteRenderer;
		public Color color;
		public Vector2 velocity;
	}
}

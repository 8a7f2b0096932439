/*
 * Fades a sprite out over maxLifetime. If colorShift has a color index, it also recolors the
 * sprite in five stages: hold firstBand, blend to the second, third and fourth bands, then hold
 * fourthBand, while alpha goes from 1 to 0. Without a color index, alpha goes from 0.5 to 0 and no
 * recoloring is done.
 */
using UnityEngine;
using System.Collections.Generic;

public class FaderEffect : MonoBehaviour {
	public float maxLifetime;
	public SpriteRenderer spriteRenderer;
	public ColorShift colorShift;
	public float highlightDuration = 0.3f;

	/// <summary>
	/// Time since start, counted up in Update. Percent reaches 1 once lifetime passes maxLifetime.
	/// </summary>
	public float lifetime;
	private MaterialPropertyBlock mpb;

	List<Vector4> replaceColors = new List<Vector4>();

	private struct BandAnimation
	{
		public float percentCutoff;
		public float percentBase;
		public float duration;
		public List<Vector4> startColors;
		public List<Vector4> endColors;
	}

	BandAnimation[] bandAnimation;

	void Awake() {
		spriteRenderer = GetComponent<SpriteRenderer>();
		mpb = new MaterialPropertyBlock();
	}

	public void Update() {
		lifetime += Time.deltaTime;
		float percent = (float)System.Math.Min(1f, (lifetime / maxLifetime));

		Color c = spriteRenderer.color;
		if (colorShift.colorIndex != null)
		{
			float cLerp = 0;
			List<Vector4> c1 = null;
			List<Vector4> c2 = null;
			// The stage table is rebuilt every frame from highlightDuration and the current band
			// lists.
			if (bandAnimation == null)	bandAnimation = new BandAnimation[5];
			// With highlightDuration 0.3, each later stage gets 0.175, which gives cutoffs 0.3,
			// 0.475, 0.65, 0.825 and 1.
			float duration = (1f - highlightDuration) / 4f;
			bandAnimation[0].percentCutoff = highlightDuration;
			bandAnimation[0].percentBase = 0;
			bandAnimation[0].duration = highlightDuration;
			bandAnimation[0].startColors = colorShift.firstBand;
			bandAnimation[0].endColors = colorShift.firstBand;
			bandAnimation[1].startColors = colorShift.firstBand;
			bandAnimation[1].endColors = colorShift.secondBand;
			bandAnimation[2].startColors = colorShift.secondBand;
			bandAnimation[2].endColors = colorShift.thirdBand;
			bandAnimation[3].startColors = colorShift.thirdBand;
			bandAnimation[3].endColors = colorShift.fourthBand;
			bandAnimation[4].startColors = colorShift.fourthBand;
			bandAnimation[4].endColors = colorShift.fourthBand;
			for (int i = 1; i < 5; i++) {
				bandAnimation[i].percentCutoff = bandAnimation[i-1].percentCutoff + duration;
				bandAnimation[i].percentBase = bandAnimation[i-1].percentCutoff;
				bandAnimation[i].duration = duration;
			}
			bandAnimation[4].percentCutoff = 1f;

			for (int i = 0; i < 5; i++) {
				// Percent is capped at 1, and the last cutoff is set to exactly 1, so some stage
				// is always matched.
				if (percent <= bandAnimation[i].percentCutoff) {
					c1 = bandAnimation[i].startColors;
					c2 = bandAnimation[i].endColors;
					// Example: for percent 0.4 the second stage matches, and (0.4 - 0.3) / 0.175
					// is about 0.57 of the way from firstBand to secondBand.
					cLerp = (percent - bandAnimation[i].percentBase) / bandAnimation[i].duration;
					break;
				}
			}

			replaceColors.Clear();
			// Each band list needs at least as many entries as colorIndex.
			for (int i = 0; i < colorShift.colorIndex.Count; i++)
			{
				var c1v4 = c1[i];
				var c2v4 = c2[i];
				replaceColors.Add(Vector4.Lerp(c1v4, c2v4, cLerp));
			}

			c.a = 1f - percent;
			spriteRenderer.color = c;

			spriteRenderer.GetPropertyBlock(mpb);
			mpb.SetFloat("_ColorIndexLength", colorShift.colorIndex.Count);
			mpb.SetVectorArray("_ColorIndex", colorShift.colorIndex); // What they will recolor
			mpb.SetVectorArray("_ReplaceColorIndex", replaceColors); // What to recolor to
			spriteRenderer.SetPropertyBlock(mpb);
		}
		else
		{
			c.a = 0.5f - 0.5f * percent;
			spriteRenderer.color = c;
		}
	}
}

/*
 * Builds per-type color lists from the rows of a palette texture and sends them to sprite
 * renderers through a MaterialPropertyBlock as a match list and a replace list. Row 0 is always
 * the source list that is matched. The replace list is a chosen row, or a blend of two rows.
 * Setting, lerping and cycling all end in SetColorPalette(renderer, list), while clearing only
 * zeroes the length. One block and one replaceColors buffer are shared by every call, so each call
 * refills them before using them.
 */
using UnityEngine;
using System.Collections.Generic;

public class ColorPalette {

	public int colorsPerType { get; private set; } // How much colors are defined for each type
	List<List<Vector4>> colors;
	MaterialPropertyBlock mpb;
	List<Vector4> replaceColors;

	public ColorPalette(Texture2D paletteDefinition) {
		mpb = new MaterialPropertyBlock();
		colors = new List<List<Vector4>>(paletteDefinition.height);
		replaceColors = new List<Vector4>(25);
		colorsPerType = paletteDefinition.width;
		Color[] pixels = paletteDefinition.GetPixels();
		// GetPixels lists rows bottom first, so j walks from the top row down. With height 4, type
		// 0 reads texture row 3 and type 3 reads row 0.
		int j = paletteDefinition.height - 1;
		for (int i = 0; i < paletteDefinition.height; i++)
		{
			List<Vector4> col = new List<Vector4>();
			colors.Add(col);
			for (int k = 0; k < colorsPerType; k++)
			{
				col.Add(pixels[j * colorsPerType + k]);
			}
			j--;
		}
	}

	public List<Vector4> ColorsForType(int type) {
		return colors[type];
	}

	////// Lerping

	public void LerpBetweenTypes(List<SpriteRenderer> spriteRenderers, int type1, float t, int type2) {
		foreach (var spriteRend in spriteRenderers) {
			LerpBetweenTypes(spriteRend, type1, t, type2);
		}
	}

	public void LerpBetweenTypes(SpriteRenderer spriteRenderer, int type1, float t, int type2) {
		var first = ColorsForType(type1);
		var second = ColorsForType(type2);
		replaceColors.Clear();
		for (int i = 0; i < colorsPerType; i++)
		{
			replaceColors.Add(Vector4.Lerp(first[i], second[i], t));
		}
		SetColorPalette(spriteRenderer, replaceColors);
	}

	////// Setting

	public void SetColorPalette(List<SpriteRenderer> spriteRenderers, int type) {
		foreach (var spriteRend in spriteRenderers) {
			SetColorPalette(spriteRend, type);
		}
	}

	public void SetColorPalette(SpriteRenderer spriteRenderer, int type) {
		SetColorPalette(spriteRenderer, ColorsForType(type));
	}

	public void SetColorPalette(List<SpriteRenderer> spriteRenderers, List<Vector4> colors) {
		foreach (var spriteRend in spriteRenderers) {
			SetColorPalette(spriteRend, colors);
		}
	}

	public void SetColorPalette(SpriteRenderer spriteRenderer, List<Vector4> colors) {
		// Reading the renderer's own block first keeps any other properties it already has. The
		// shared mpb is only scratch space.
		spriteRenderer.GetPropertyBlock(mpb);
		mpb.SetFloat("_ColorIndexLength", colorsPerType);
		// Source of colors which are getting recolored
		mpb.SetVectorArray("_ColorIndex", ColorsForType(0));
		// Replaced color index
		mpb.SetVectorArray("_ReplaceColorIndex", colors);
		spriteRenderer.SetPropertyBlock(mpb);
	}

	////// Clearing

	public void ClearColorPalette(List<SpriteRenderer> spriteRenderers) {
		foreach (var spriteRend in spriteRenderers) {
			ClearColorPalette(spriteRend);
		}
	}

	public void ClearColorPalette(SpriteRenderer spriteRenderer) {
		spriteRenderer.GetPropertyBlock(mpb);
		// Only the length is zeroed. The color arrays stay in the block.
		mpb.SetFloat("_ColorIndexLength", 0);
		spriteRenderer.SetPropertyBlock(mpb);
	}

	////// Banding

	public void CycleColors(List<SpriteRenderer> spriteRenderers, int bandStart, int bandEnd, float loopDuration = 3) {
		foreach (var spriteRend in spriteRenderers) {
			CycleColors(spriteRend, bandStart, bandEnd, loopDuration);
		}
	}

	public void CycleColors(SpriteRenderer spriteRenderer, int bandStart, int bandEnd, float loopDuration = 3) {
		// Example with loopDuration 3, band 1..21 and Time.time 1.5: modTime is 0.5, idx1 is
		// (int)(21*0.5+1)=11 and idx2 is 12. The bounds are 10/21 and 11/21, so the blend is 0.5
		// and types 11 and 12 mix equally. The clamp keeps idx1 inside the band.
		float modTime = (Time.time % loopDuration) / loopDuration;
		int range = bandEnd - bandStart + 1;
		int idx1 = (int)(range * modTime + bandStart);
		idx1 = Mathf.Clamp(idx1, bandStart, bandEnd);
		int idx2 = idx1 + 1;

		float blendLowBound = (idx1 - bandStart) * (1f / range);
		float blendHighBound = (idx2 - bandStart) * (1f / range);

		float blendAmount = (modTime - blendLowBound) / (blendHighBound - blendLowBound);

		// The wrap happens after the blend is computed, so the last type fades into bandStart and
		// the loop closes.
		if (idx2 > bandEnd)
		{
			idx2 = bandStart;
		}

		LerpBetweenTypes(spriteRenderer, idx1, blendAmount, idx2);
	}
}

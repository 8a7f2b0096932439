/*
 * Holds shader parameters for colourizing a UI Image's material. A set groups Blue, Gold and
 * Purple entries, and PushValues writes one entry's five floats into named material properties.
 */
using System;

namespace BradeVik.KillerQueenX {
	using System;
	using UnityEngine;
	using UnityEngine.UI;

	//Data on how to colorize the given SVG Graphic materials
	[Serializable]
	public class BackgroundColorSet {
		public BackgroundColorData Blue;
		public BackgroundColorData Gold;
		public BackgroundColorData Purple;
	}

	[Serializable]
	public class BackgroundColorData {
		public float Hue;
		public float Saturation;
		public float Lightness;
		public float Brightness;
		public float Contrast;

		public void PushValues( Image img ) {
			Material m = img.material;
			m.SetFloat( "_Hue", this.Hue );
			m.SetFloat( "_Saturation", this.Saturation );
			// Lightness is written to the shader's _Value property, not to a property named after
			// it.
			m.SetFloat( "_Value", this.Lightness );
			m.SetFloat( "_Brightness", this.Brightness );
			m.SetFloat( "_Contrast", this.Contrast );
			img.material = m;
		}
	}
}

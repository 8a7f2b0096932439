/*
 * Central palette of static colours, a vertical gradient and named background colour sets shared
 * across the UI. Float-built colours use the 0–1 range, while Color32 entries give 0–255 bytes.
 * Each BackgroundColorSet supplies the per-team values that BackgroundColorData.PushValues later
 * writes into a material.
 */
namespace BradeVik.KillerQueenX
{
    using UnityEngine;
    using TMPro;
	
	public static class ColorUtility
	{
		/// <summary>
		/// The three-argument Color constructor leaves alpha at 1.
		/// </summary>
		public static Color gold = new Color( 0.88235294117f, 0.7294117647f, 0.25490196078f );
		public static Color blue = new Color( 0.25098039215f, 0.76862745098f, 0.94117647058f );
		public static Color goldOutline = new Color( 0.36078431372f, 0.14901960784f, 0.06274509803f );
		public static Color blueOutline = new Color( 0.30196078431f, 0.41176470588f, 0.91372549019f );
		public static Color blackTeamTopGradient = new Color( 0.09019607843f, 0.23921568627f, 0.96078431372f );
		public static Color blackTeamBottomGradient = new Color( 1f, 0.2627450980f, 0.96470588235f );
		/// <summary>
		/// Static initializers run in textual order, so the two gradient colours above must stay
		/// declared first or this would read default colours. VertexGradient and Color are structs,
		/// so the gradient keeps copies, and later changes to blackTeamTopGradient or
		/// blackTeamBottomGradient do not reach it.
		/// </summary>
		public static VertexGradient blackTeamGradient = new VertexGradient {
			topLeft = blackTeamTopGradient,
			topRight = blackTeamTopGradient,

			bottomLeft = blackTeamBottomGradient,
			bottomRight = blackTeamBottomGradient
		};
		public static Color blackTeamOutline = new Color( 0.17647058823f, 0.18431372549f, 0.18823529411f );
		/// <summary>
		/// Ping colours come in inner/outer pairs: each outer colour has lower red and green than
		/// its inner partner, and both keep zero blue.
		/// </summary>
		public static Color pingGreenInner = new Color( .27058823529f, 1f, 0f );
		public static Color pingGreenOutter = new Color( 0.07450980392f, 0.34509803921f, 0.00000000000f );
		public static Color pingYellowInner = new Color( 1.00000000000f, 0.79215686274f, 0.00000000000f );
		public static Color pingYellowOutter = new Color( 0.36862745098f, 0.29411764705f, 0.00000000000f );
		public static Color pingRedInner = new Color( 1.00000000000f, .2f, 0.00000000000f );
		public static Color pingRedOutter = new Color( 0.32156862745f, 0.08627450980f, 0.00000000000f );

		/// <summary>
		/// Color32 values convert implicitly to Color, which divides each byte channel by 255.
		/// </summary>
		public static Color buttonActionColor = new Color32( 131, 131, 131, 255 );
		public static Color buttonInactiveColor = new Color32( 60, 60, 60, 255 );

		public static Color blueTeamNicknameTopText = new Color32 (  0, 205, 244, 255 );
		public static Color goldTeamNicknameTopText = new Color32( 240, 197, 53, 255 );

		public static Color goldWinsTopText = new Color32( 225, 186, 64, 255 );
		public static Color goldWinsShadowText = new Color32( 184, 77, 32, 255 );
		public static Color blueWinsTopText = new Color32( 63, 196, 240 ,255 );
		public static Color blueWinsShadowText = new Color32( 77, 105, 234, 255 );

		public static Color mutedTextColor = new Color32( 174, 174, 174 ,255 );
		public static Color disabledStatIconColor = new Color32( 53,53,53,255 );

		/// <summary>
		/// In every set Hue sits at 230–234 for Blue, 23–26 for Gold and 266 for Purple, and
		/// Contrast is 100 throughout. Leading zeros such as 023f or -02f are plain decimal
		/// literals, because C# has no octal literals.
		/// </summary>
		public static BackgroundColorSet fortress = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 234f, Saturation = 74f, Lightness = -02f, Brightness = -12f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 023f, Saturation = 81f, Lightness = -10f, Brightness = 9f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 75f, Lightness = 14f, Brightness = -95f, Contrast = 100f,
			}
		};

		public static BackgroundColorSet grass = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 234f, Saturation = 80f, Lightness = 0f, Brightness = -65f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 026f, Saturation = 80f, Lightness = -11f, Brightness = -09f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 82f, Lightness = -7f, Brightness = -53f, Contrast = 100f,
			}
		};

		public static BackgroundColorSet pod = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 231f, Saturation = 71f, Lightness = -13f, Brightness = -04f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 023f, Saturation = 69f, Lightness = -30f, Brightness = 60f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 61f, Lightness = -30f, Brightness = 40f, Contrast = 100f,
			}
		};

		public static BackgroundColorSet snailTemple = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 230f, Saturation = 88f, Lightness = 11f, Brightness = -58f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 025f, Saturation = 87f, Lightness = 12f, Brightness = -84f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 77f, Lightness = 0f, Brightness = -47f, Contrast = 100f,
			}
		};

		/// <summary>
		/// This is the only set whose Brightness goes past 100 in magnitude (111 and 150).
		/// </summary>
		public static BackgroundColorSet star = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 234f, Saturation = 76f, Lightness = -28f, Brightness = 111f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 023f, Saturation = 76f, Lightness = -40f, Brightness = 150f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 75f, Lightness = -11f, Brightness = 44f, Contrast = 100f,
			}
		};

		public static BackgroundColorSet tally = new BackgroundColorSet {
			Blue = new BackgroundColorData {
				Hue = 234f, Saturation = 78f, Lightness = -04f, Brightness = -25f, Contrast = 100f,
			},
			Gold = new BackgroundColorData {
				Hue = 023f, Saturation = 79f, Lightness = -07f, Brightness = -44f, Contrast = 100f,
			},
			Purple = new BackgroundColorData {
				Hue = 266f, Saturation = 82f, Lightness = 11f, Brightness = -89f, Contrast = 100f,
			}
		};
	}
}

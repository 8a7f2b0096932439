/// <summary>
/// Two shield colors, with Blue at 0 and Red at 1.
/// </summary>
public enum ShieldColors
{
	Blue,
	Red
}

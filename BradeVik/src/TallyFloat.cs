/// <summary>
/// Pairs an amplitude with a speed, both floats, in a plain value type.
/// </summary>
internal struct TallyFloat
{
	public float amplitude;
	public float speed;
}

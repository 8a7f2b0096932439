using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Five Vector4 lists; copies of this struct share the same list objects.
/// </summary>
public struct ColorShift
{
	public List<Vector4> colorIndex;
	public List<Vector4> firstBand;
	public List<Vector4> secondBand;
	public List<Vector4> thirdBand;
	public List<Vector4> fourthBand;
}

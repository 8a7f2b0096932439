/*
 * Places four corner objects at the corners of the current entity's collider rectangle, relative
 * to its centre, once at Start.
 */
using UnityEngine;
using BradeVik.KillerQueenX.Extensions;

public class Alert4Corner : Alert
{
	public GameObject topRight;
	public GameObject bottomRight;
	public GameObject bottomLeft;
	public GameObject topLeft;

	void Start()
	{
		var entity = entityState.GetCurrentEntity();

		// With no current entity, the corners keep their prefab positions.
		if (entity != null)
		{
			var colliderRect = entity.colliderRect;

			// Subtracting the centre turns corners into local offsets; e.g. a rect from (2,3) to
			// (6,5) has centre (4,4), giving max (2,1) and min (-2,-1).
			Vector2 rectMax = (colliderRect.max - colliderRect.center).ToUnityV2();
			Vector2 rectMin = (colliderRect.min - colliderRect.center).ToUnityV2();

			topRight.transform.localPosition = rectMax;
			bottomRight.transform.localPosition = new Vector2(rectMax.x, rectMin.y);
			bottomLeft.transform.localPosition = rectMin;
			topLeft.transform.localPosition = new Vector2(rectMin.x, rectMax.y);
		}
	}
}

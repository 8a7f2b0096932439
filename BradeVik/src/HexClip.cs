/*
 * Puts a black hexagonal frame made of six large planes around a point. Awake lays the object flat
 * by rotating it 90 degrees about X, then creates the planes with one shared black Sprites/Default
 * material on the Overlay sorting layer. SetPositionAndRadius then places one plane outside each
 * edge of a hexagon of the given radius. It indexes the list that Awake fills, so it has to be
 * called after Awake.
 */
using System.Collections.Generic;
using UnityEngine;

public class HexClip : MonoBehaviour
{
		private List<GameObject> planes;

		private void Awake()
		{
				transform.eulerAngles = new Vector3(90, 0, 0);

				planes = new List<GameObject>();
				Material mat = new Material(Shader.Find("Sprites/Default"));
				mat.color = Color.black;
				// 60 * 6
				int YCount = 6;
				for (int i = 0; i < YCount; ++i)
				{
						GameObject plane = GameObject.CreatePrimitive(PrimitiveType.Plane);
						plane.transform.SetParent(transform, true);
						var mr = plane.GetComponent<MeshRenderer>();
						mr.sortingLayerName = "Overlay";
						mr.material = mat;
						planes.Add(plane);
				}
		}

		public void SetPositionAndRadius(Vector3 pos, float radius)
		{
				transform.position = pos;
				int YCount = 6;
				for (int i = 0; i < YCount; ++i)
				{
						GameObject plane = planes[i];
						plane.transform.parent = transform;
						float height = 50;
						// A Unity Plane primitive is 10 units across, so a scale of 5 makes each
						// plane 50 units square.
						float scale = (height / 10);
						plane.transform.localScale = new Vector3(scale, 1, scale);

						plane.transform.localEulerAngles = new Vector3(0, 30 + (i * 60), 0);

						// l and r are consecutive hexagon corners. For radius 2 and i = 0, l is
						// (2,0,0) and r is about (1,0,-1.73), so their midpoint (1.5,0,-0.87) sits
						// on the edge at distance about 1.73 from the centre.
						Vector3 l = Quaternion.Euler(0, 60 * i, 0) * (radius * Vector3.right);
						Vector3 r = Quaternion.Euler(0, 60 * (i + 1), 0) * (radius * Vector3.right);
						Vector3 right = r + .5f * (l - r);
						// The plane's centre is pushed outward by half its 50-unit size, so its
						// inner edge lies on the hexagon edge and it covers everything beyond it.
						Vector3 position = right + right.normalized * height * .5f;
						plane.transform.localPosition = position;
				}
		}
}

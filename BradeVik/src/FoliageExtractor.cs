/*
 * Unless low-performance mode is on, splits this object's mesh into separate waving foliage
 * objects, one per child PolygonCollider2D. Each collider claims the triangles that lie wholly
 * inside its padded bounding rectangle. Those triangles become a mesh on a new instance of the
 * "Foliage" prefab, with the material and sorting of the source renderer. They are then dropped
 * from the original mesh, which keeps the rest. The colliders are removed after all groups are
 * built.
 */
using UnityEngine;

public class FoliageExtractor : MonoBehaviour
{
	public float windMultiplier = 1f;
	GameObject baseGameObject;
	public float windDelay;

	void Start()
	{
		if (!GameManager.GMInstance.lowPerformanceMode)
		{
			baseGameObject = GameManager.GMInstance.assetSystem.LoadAsset<GameObject>("Foliage");
			PolygonCollider2D[] polyColliders = gameObject.GetComponentsInChildren<PolygonCollider2D>();
			MeshFilter mf = gameObject.GetComponentInChildren<MeshFilter>();
			Mesh mesh = mf.mesh;
			Renderer renderer = mf.gameObject.GetComponent<Renderer>();
			int[] baseTriangles = mesh.triangles;
			Vector3[] vertices = mesh.vertices;
			Vector2[] uvs = mesh.uv;

			Vector2[] uv2 = new Vector2[vertices.Length];
			Vector2[] uv3 = new Vector2[vertices.Length];
			Color[] colors = new Color[vertices.Length];
			// Every vertex gets white, and the same color array goes to the remaining mesh and to
			// every group mesh.
			for (int i = 0; i < colors.Length; i++)
			{
				colors[i] = Color.white;
			}

			int triangleCount = baseTriangles.Length / 3;
			// Reused for each collider. Only its first trianglesInColliderCount entries are valid
			// for the current collider.
			int[] trianglesInCollider = new int[triangleCount];
            bool[] isTriangleUsed = new bool[triangleCount];
            int totalTrianglesUsed = 0;

			foreach(PolygonCollider2D pc in polyColliders)
			{
				int trianglesInColliderCount = 0;
				// Collider points are compared directly with mesh vertices, with no transform
				// between them. The 0.01 padding lets vertices lying on the edge count as inside.
				Rect rect = GetBoundingRectFromPoints(pc.points, 0.01f);
				for (int i = 0; i < triangleCount; i++)
				{
					int j = i * 3;

					int index0 = baseTriangles[j];
					int index1 = baseTriangles[j+1];
					int index2 = baseTriangles[j+2];

					Vector3 v0 = vertices[index0];
					Vector3 v1 = vertices[index1];
					Vector3 v2 = vertices[index2];

					// Rect.Contains uses only x and y. A triangle inside two rectangles joins both
					// groups but is counted once, so it is removed from the base mesh exactly
					// once.
					if (rect.Contains(v0) && rect.Contains(v1) && rect.Contains(v2)) {
						trianglesInCollider[trianglesInColliderCount++] = i;

						if (!isTriangleUsed[i]) {
							isTriangleUsed[i] = true;
							totalTrianglesUsed++;
						}
					}
				}

				for (int i = 0; i < trianglesInColliderCount; i++) {
					int j = trianglesInCollider[i] * 3;
					// Each vertex of the group gets its rectangle's top and bottom y in uv2, and
					// its center x and top y in uv3, which gives the material the group's extent.
					// Vertices in no group keep zero.
					uv2[baseTriangles[j]].x = rect.max.y;
					uv2[baseTriangles[j]].y = rect.min.y;
					uv2[baseTriangles[j+1]].x = rect.max.y;
					uv2[baseTriangles[j+1]].y = rect.min.y;
					uv2[baseTriangles[j+2]].x = rect.max.y;
					uv2[baseTriangles[j+2]].y = rect.min.y;

					uv3[baseTriangles[j]].x = rect.center.x;
					uv3[baseTriangles[j]].y = rect.max.y;
					uv3[baseTriangles[j+1]].x = rect.center.x;
					uv3[baseTriangles[j+1]].y = rect.max.y;
					uv3[baseTriangles[j+2]].x = rect.center.x;
					uv3[baseTriangles[j+2]].y = rect.max.y;
				}

				GameObject go = CreateFoliageGO(rect, baseTriangles, vertices, uvs, uv2, uv3, colors, trianglesInCollider, trianglesInColliderCount);
				Renderer newRenderer = go.GetComponent<Renderer>();
				newRenderer.material = renderer.material;
				newRenderer.sortingLayerID = renderer.sortingLayerID;
				newRenderer.sortingOrder = renderer.sortingOrder;
			}

			Mesh newMesh = new Mesh();
			// Sized for the triangles that no collider claimed. k fills it three indices per kept
			// triangle.
			int[] triangles = new int[(triangleCount - totalTrianglesUsed) * 3];
			int k = 0;
			for (int i = 0; i < triangleCount; i++)
			{
				if (!isTriangleUsed[i]) {
					int j = i * 3;
					triangles[k++] = baseTriangles[j];
					triangles[k++] = baseTriangles[j+1];
					triangles[k++] = baseTriangles[j+2];
				}

			}
			newMesh.vertices = vertices;
			newMesh.uv = uvs;
			newMesh.colors = colors;
			newMesh.triangles = triangles;
			mf.mesh = newMesh;

			foreach(PolygonCollider2D pc in polyColliders) {
				GameObject.Destroy(pc);
			}
		}
	}

	private GameObject CreateFoliageGO(Rect boundingRect, int[] triangles, Vector3[] vertices, Vector2[] uvs, Vector2[] uv2, Vector2[] uv3, Color[] colors, int[] trianglesInCollider, int trianglesInColliderCount)
	{
		// The prefab must carry a MeshFilter, a FoliageWaverPlayerMovement and a BoxCollider2D. A
		// static Rigidbody2D is added, and the box collider is fitted to the group's rectangle.
		GameObject go = Object.Instantiate(baseGameObject, transform);
		MeshFilter mf = go.GetComponent<MeshFilter>();
		FoliageWaverPlayerMovement fwpm = go.GetComponent<FoliageWaverPlayerMovement>();
		Rigidbody2D rb = go.AddComponent<Rigidbody2D>();
		fwpm.windMultiplier = windMultiplier;
		rb.bodyType = RigidbodyType2D.Static;
		BoxCollider2D bc = go.GetComponent<BoxCollider2D>();
		bc.offset = boundingRect.center;
		bc.size = boundingRect.size;

		Mesh mesh = new Mesh();
		int[] newTriangles = new int[trianglesInColliderCount * 3];
		int k = 0;
		for (int i = 0; i < trianglesInColliderCount; i++) {
			int j = trianglesInCollider[i] * 3;
			newTriangles[k++] = triangles[j];
			newTriangles[k++] = triangles[j+1];
			newTriangles[k++] = triangles[j+2];
		}

		// The group mesh keeps the full vertex array and references only its own triangles.
		mesh.vertices = vertices;
		mesh.uv = uvs;
		mesh.uv2 = uv2;
		mesh.uv3 = uv3;
		mesh.colors = colors;
		mesh.triangles = newTriangles;
		mf.mesh = mesh;

		return go;
	}

	private Rect GetBoundingRectFromPoints(Vector2[] points, float padding)
	{
		Vector2 minCoords = Vector2.positiveInfinity;
		Vector2 maxCoords = Vector2.negativeInfinity;

		foreach (Vector2 point2d in points) {
			minCoords = Vector2.Min(minCoords, point2d);
			maxCoords = Vector2.Max(maxCoords, point2d);
		}

		return Rect.MinMaxRect(minCoords.x - padding, minCoords.y - padding, maxCoords.x + padding, maxCoords.y + padding);
	}
}

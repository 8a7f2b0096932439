/*
 * Swept-collision helpers for the simulation. Box against box is traced by growing one box by the
 * other's size (a Minkowski sum) and sweeping a point; circle against circle by sweeping a centre
 * against a circle of both radii; circle against box by tracing the corner circles and the outer
 * faces of the rounded shape. Box faces are stored as test_edge records in the shared
 * memory.traceTestEdgeMemory array, which GetTestEdges and Trace overwrite on every call, so
 * results must be read before the next trace. The trace functions take tCurr or T as the best hit
 * time so far and only lower it, which lets callers chain several tests and keep the earliest
 * contact.
 */
using System;
using System.Diagnostics;
using GameLogic.Math;
using GameLogic.zzzAIOld;

namespace GameLogic.Utility
{
	public static class SimulationUtility
	{
		/// <summary>
		/// One box face, placed in a frame where the face lies on the line x = X. RelX/RelY is the
		/// ray start, DeltaX/DeltaY its motion and MinY..MaxY the span of the face along the other
		/// axis. NormalX/NormalY is the outward normal in that frame, and Normal is the world
		/// normal reported on a hit.
		/// </summary>
		public class test_edge
		{
			public float X; // (x,0)
			public float NormalX, NormalY;
			public float RelX;
			public float RelY;
			public float DeltaX, DeltaY;
			public float MinY, MaxY;
			public Vector2 Normal;

			public test_edge(float X, float NormalX, float NormalY, float RelX, float RelY, float DeltaX, float DeltaY, float MinY, float MaxY, Vector2 Normal)
			{
				this.X = X;
				this.NormalX = NormalX;
				this.NormalY = NormalY;
				this.RelX = RelX;
				this.RelY = RelY;
				this.DeltaX = DeltaX;
				this.DeltaY = DeltaY;
				this.MinY = MinY;
				this.MaxY = MaxY;
				this.Normal = Normal;
			}

			public test_edge()
			{
			}
		}

		/// <summary>
		/// Curve y = a x^2 + b x + c. Example: a = -1, b = 0, c = 4 gives maxY = 4 at the vertex x
		/// = 0 and roots -2 and 2, so xInterceptDistance = 4.
		/// </summary>
		public class Quadratic
		{
			public float maxY;
			public float xInterceptDistance;
			public Quadratic(float a, float b, float c)
			{
				this.a = a;
				this.b = b;
				this.c = c;

				// Value at the vertex x = -b/(2a), which is the peak when a is negative.
				maxY = CalcY(-b / (2f * a));
				float[] xValues = CalcXValues(0);
				xInterceptDistance = System.Math.Abs(xValues[0] - xValues[1]);
			}

			/// <summary>
			/// Returns the curve f(x + d). Expanding a(x+d)^2 + b(x+d) + c gives these
			/// coefficients, so y = x^2 translated by 1 becomes x^2 + 2x + 1.
			/// </summary>
			public Quadratic Translate(float d)
			{
				float b = 2f * a * d + this.b;
				float c = a * d * d + this.b * d + this.c;

				return new Quadratic(a, b, c);
			}

			public float CalcY(float x)
			{
				return a * x * x + b * x + c;
			}

			/// <summary>
			/// Solves a x^2 + b x + c = y. A negative discriminant makes Sqrt return NaN and leaves
			/// both results 0, which Trace reads as no crossing.
			/// </summary>
			public float[] CalcXValues(float y)
			{
				float[] results = new float[2];
				float sqrt = (float)System.Math.Sqrt(b * b - 4 * a * (c - y));
				if (!float.IsNaN(sqrt))
				{
					results[0] = (-b + sqrt) / (2 * a);
					results[1] = (-b - sqrt) / (2 * a);
				}
				return results;
			}
			float a, b, c;
		}

		/// <summary>
		/// Distance by which TestEdge and TraceRayCircle stop a contact short of the surface.
		/// </summary>
		public const float Epsilon = 0.001f;

		/// <summary>
		/// The graph nodes from and to are not used; this forwards to the overload below.
		/// </summary>
		public static bool Trace(
			Vector2 /*in*/ p, Vector2 /*in*/ dim,
			Vector2 /*in*/ testCenter, Vector2 /*in*/ testDim,
			Quadratic quadratic,
			ref Vector2 /*out*/ edgeNormalHit,
			Simulation.Memory /*in*/ memory,
			GraphNode from, GraphNode to)
		{
			return Trace
			(
				p, dim, testCenter, testDim, quadratic,
				ref edgeNormalHit,
				memory
			);
		}

		/// <summary>
		/// Tests the curve, taken relative to p, against testDim grown by dim and centred at
		/// testCenter - p. The left and right faces are checked by evaluating the curve at their x.
		/// The bottom and top faces are checked by solving for x at their y, with MinY/MaxY reused
		/// as the face's x range. Among crossings that fall inside a face, the one with the
		/// smallest squared distance from p sets edgeNormalHit; with no crossing it is left
		/// unchanged. Needs at least six entries in traceTestEdgeMemory.
		/// </summary>
		public static bool Trace(
			Vector2 /*in*/ p, Vector2 /*in*/ dim,
			Vector2 /*in*/ testCenter, Vector2 /*in*/ testDim,
			Quadratic quadratic,
			ref Vector2 /*out*/ edgeNormalHit,
			Simulation.Memory /*in*/ memory)
		{
			Vector2 sumDim = dim + testDim;
			Vector2 relP = testCenter - p;

			var leftEdge = memory.traceTestEdgeMemory[0];
			// Example: sumDim (2, 2) and relP (5, 0) place the left face at x = 4 and the right
			// face at x = 6, both spanning y -1..1.
			leftEdge.X = -0.5f * sumDim.x + relP.x;
			leftEdge.MinY = -0.5f * sumDim.y + relP.y;
			leftEdge.MaxY = 0.5f * sumDim.y + relP.y;
			leftEdge.Normal = new Vector2(-1, 0);
			var rightEdge = memory.traceTestEdgeMemory[1];
			rightEdge.X = 0.5f * sumDim.x + relP.x;
			rightEdge.MinY = -0.5f * sumDim.y + relP.y;
			rightEdge.MaxY = 0.5f * sumDim.y + relP.y;
			rightEdge.Normal = new Vector2(1, 0);

			float y = -0.5f * sumDim.y + relP.y;
			float[] values = quadratic.CalcXValues(y);
			var bottomEdge0 = memory.traceTestEdgeMemory[2];
			bottomEdge0.X = values[0];
			bottomEdge0.RelY = y;
			bottomEdge0.MinY = -0.5f * sumDim.x + relP.x;
			bottomEdge0.MaxY = 0.5f * sumDim.x + relP.x;
			bottomEdge0.Normal = new Vector2(0, -1);
			var bottomEdge1 = memory.traceTestEdgeMemory[3];
			bottomEdge1.X = values[1];
			bottomEdge1.RelY = y;
			bottomEdge1.NormalX = -1;
			bottomEdge1.NormalY = 0;
			bottomEdge1.MinY = -0.5f * sumDim.x + relP.x;
			bottomEdge1.MaxY = 0.5f * sumDim.x + relP.x;
			bottomEdge1.Normal = new Vector2(0, -1);

			y = 0.5f * sumDim.y + relP.y;
			values = quadratic.CalcXValues(y);
			var topEdge0 = memory.traceTestEdgeMemory[4];
			topEdge0.X = values[0];
			topEdge0.RelY = y;
			topEdge0.MinY = -0.5f * sumDim.x + relP.x;
			topEdge0.MaxY = 0.5f * sumDim.x + relP.x;
			topEdge0.Normal = new Vector2(0, 1);
			var topEdge1 = memory.traceTestEdgeMemory[5];
			topEdge1.X = values[1];
			topEdge1.RelY = y;
			topEdge1.MinY = -0.5f * sumDim.x + relP.x;
			topEdge1.MaxY = 0.5f * sumDim.x + relP.x;
			topEdge1.Normal = new Vector2(0, 1);

			// Zero doubles as "no hit yet", so the first crossing found always sets the normal.
			float minLengthSquared = 0;
			bool hitX = false;
			for (int i = 0; i < 2; i++)
			{
				test_edge Edge = memory.traceTestEdgeMemory[i];

				float testY = quadratic.CalcY(Edge.X);
				if (testY <= Edge.MaxY && testY >= Edge.MinY)
				{
					var intersection = new Vector2(Edge.X, testY);
					float length = intersection.squareMagnitude;
					if (minLengthSquared == 0 || length < minLengthSquared)
					{
						edgeNormalHit = Edge.Normal;
						minLengthSquared = length;
					}
					hitX = true;
				}
			}

			// Both roots being zero is how CalcXValues reports no real solution, so the faces are
			// skipped in that case.
			if (bottomEdge0.X != 0 || bottomEdge1.X != 0)
			{
				for (int i = 2; i < 4; i++)
				{
					test_edge Edge = memory.traceTestEdgeMemory[i];
					if (Edge.X <= Edge.MaxY && Edge.X >= Edge.MinY)
					{
						var intersection = new Vector2(Edge.X, Edge.RelY);
						float length = intersection.squareMagnitude;
						if (minLengthSquared == 0 || length < minLengthSquared)
						{
							edgeNormalHit = Edge.Normal;
							minLengthSquared = length;
						}
						hitX = true;
					}
				}
			}

			if (topEdge0.X != 0 || topEdge1.X != 0)
			{
				for (int i = 4; i < 6; i++)
				{
					test_edge Edge = memory.traceTestEdgeMemory[i];
					if (Edge.X <= Edge.MaxY && Edge.X >= Edge.MinY)
					{
						var intersection = new Vector2(Edge.X, Edge.RelY);
						float length = intersection.squareMagnitude;
						if (minLengthSquared == 0 || length < minLengthSquared)
						{
							edgeNormalHit = Edge.Normal;
							minLengthSquared = length;
						}
						hitX = true;
					}
				}
			}

			return hitX;
		}

		/// <summary>
		/// Uses the entity's current position as the test position.
		/// </summary>
		public static bool TraceRectEntity
		(
			Rect /*in*/ rect,
			Vector2 /*in*/ rayDelta,
			Entity /*in*/ testEntity,
			bool includeExit,
			ref float /*in out*/ T, ref float /*in out*/ searchT,
			ref Vector2 /*out*/ edgeNormalHit,
			ref bool /*out*/ enteredEdge,
			Simulation.Memory /*in*/ memory
		)
		{
			return TraceRectEntity(
				rect, rayDelta, testEntity, testEntity.pos, includeExit,
				ref T, ref searchT,
				ref edgeNormalHit,
				ref enteredEdge,
				memory);
		}

		/// <summary>
		/// Returns whether rect, moving by rayDelta, hits the entity's collider. On a hit, T holds
		/// the contact time as a fraction of rayDelta.
		/// </summary>
		public static bool TraceRectEntity
		(
			Rect /*in*/ rect, Vector2 /*in*/ rayDelta, Entity /*in*/ testEntity, Vector2 /*in*/ testEntityP,
			bool includeExit,
			ref float /*in out*/ T, ref float /*in out*/ searchT,
			ref Vector2 /*out*/ edgeNormalHit,
			ref bool /*out*/ enteredEdge,
			Simulation.Memory /*in*/ memory
		)
		{
			// if entity is box
			if (testEntity.colliderVolume.type == Entity.ColliderVolumeType.Box)
			{
				// for box we don't need to do diamond, use normal raycast
				return TraceRectRect
				(
					rect.center, rect.dim,
					rayDelta,
					testEntityP + testEntity.colliderOffset, testEntity.dim,
					includeExit, ref T,
					ref searchT,
					ref edgeNormalHit,
					ref enteredEdge,
					memory
						);
			} else
			{   // else circle
				// use big diamond
				bool hit = TraceCircleRect
				(
					testEntityP,
					testEntity.radius,
					-rayDelta,
					rect,
					ref T,
					ref searchT,
					ref edgeNormalHit,
					memory
				);
				// The circle branch swaps roles and sweeps the circle by -rayDelta against the
				// still rect, so the normal is flipped to face the rect. This branch ignores
				// includeExit and leaves enteredEdge untouched.
				if (hit)
				{
					edgeNormalHit = -edgeNormalHit;
				}
				return hit;
			}
		}

		/// <summary>
		/// Sweeps the box center/dim by rayDelta against the box at testCenter by testing the four
		/// faces of their combined size. Each accepted face lowers searchT, so a later face counts
		/// only if it is hit earlier. As a result, edgeNormalHit ends as the normal of the earliest
		/// hit.
		/// </summary>
		public static bool TraceRectRect
		(
			Vector2 /*in*/ center, Vector2 /*in*/ dim,
			Vector2 /*in*/ rayDelta,
			Vector2 /*in*/ testCenter, Vector2 /*in*/ testDim,
			bool includeExit,
			ref float /*in out*/ T, ref float /*in out*/ searchT,
			ref Vector2 /*out*/ edgeNormalHit,
			ref bool /*out*/ enteredEdge,
			Simulation.Memory /*in*/ memory
		)
		{
			GetTestEdges(center, dim, testCenter, testDim, rayDelta, memory.traceTestEdgeMemory);

			bool hitEdge = false;
			for (int edgeIndex = 0; edgeIndex < 4; edgeIndex++)
			{
				var edge = memory.traceTestEdgeMemory[edgeIndex];
				if (TestEdge(edge, includeExit, ref T, ref searchT, ref enteredEdge))
				{
					hitEdge = true;
					edgeNormalHit = edge.Normal;
				}
			}

			return hitEdge;
		}

		/// <summary>
		/// Fills edges 0..3 with the left, right, up and down faces of a box of size dim + testDim
		/// centred on testCenter, with the ray starting at center - testCenter. The up and down
		/// faces swap x and y in every field, so TestEdge only ever handles lines x = X. Example:
		/// dim (2, 2) and testDim (4, 2) give sumDim (6, 4); left and right then sit at x = -3 and
		/// 3 spanning y -2..2, and up and down at y = 2 and -2 spanning x -3..3.
		/// </summary>
		internal static void GetTestEdges(
			Vector2 /*in*/ center, Vector2 /*in*/ dim,
			Vector2 /*in*/ testCenter, Vector2 /*in*/ testDim,
			Vector2 /*in*/rayDelta, test_edge[] /*out*/ edges)
		{
			Vector2 sumDim = dim + testDim;
			var relP = center - testCenter;

			var left = edges[0];
			left.X = -0.5f * sumDim.x;
			left.NormalX = -1;
			left.NormalY = 0;
			left.RelX = relP.x;
			left.RelY = relP.y;
			left.DeltaX = rayDelta.x;
			left.DeltaY = rayDelta.y;
			left.MinY = -0.5f * sumDim.y;
			left.MaxY = 0.5f * sumDim.y;
			left.Normal = new Vector2(-1, 0);
			var right = edges[1];
			right.X = 0.5f * sumDim.x;
			right.NormalX = 1;
			right.NormalY = 0;
			right.RelX = relP.x;
			right.RelY = relP.y;
			right.DeltaX = rayDelta.x;
			right.DeltaY = rayDelta.y;
			right.MinY = -0.5f * sumDim.y;
			right.MaxY = 0.5f * sumDim.y;
			right.Normal = new Vector2(1, 0);
			var up = edges[2];
			// In the swapped frame, X is the face's y, and NormalX = 1 means outward along +y,
			// matching Normal (0, 1).
			up.X = 0.5f * sumDim.y;
			up.NormalX = 1;
			up.NormalY = 0;
			up.RelX = relP.y;
			up.RelY = relP.x;
			up.DeltaX = rayDelta.y;
			up.DeltaY = rayDelta.x;
			up.MinY = -0.5f * sumDim.x;
			up.MaxY = 0.5f * sumDim.x;
			up.Normal = new Vector2(0, 1);
			var down = edges[3];
			down.X = -0.5f * sumDim.y;
			down.NormalX = -1;
			down.NormalY = 0;
			down.RelX = relP.y;
			down.RelY = relP.x;
			down.DeltaX = rayDelta.y;
			down.DeltaY = rayDelta.x;
			down.MinY = -0.5f * sumDim.x;
			down.MaxY = 0.5f * sumDim.x;
			down.Normal = new Vector2(0, -1);
		}

		/// <summary>
		/// Finds where the ray meets the face line and accepts the crossing only if 0 &lt;= t &lt;
		/// searchT and it lies within MinY..MaxY. A ray with DeltaX 0 runs parallel to the face and
		/// never hits. The sign of the normal against the motion separates an exit from an entry.
		/// </summary>
		internal static bool TestEdge
		(
			test_edge /*in*/ Edge,
			bool includePassiveEdge,
			ref float /*in out*/ tCurr,
			ref float /*in out*/ searchT,
			ref bool /*out*/ enteredEdge
		)
		{
			bool hit = false;

			if (Edge.DeltaX != 0.0f)
			{
				// t is the fraction of the motion needed to reach the line, and w is the other
				// coordinate at that point.
				float t = (Edge.X - Edge.RelX) / Edge.DeltaX;
				float w = Edge.RelY + Edge.DeltaY * t;

				if (t >= 0 && (t < searchT) && w >= Edge.MinY && w <= Edge.MaxY)
				{
					// Moving along the outward normal means leaving the box. Such a hit counts
					// only with includePassiveEdge, and enteredEdge is cleared either way.
					if (Edge.NormalX * Edge.DeltaX + Edge.NormalY * Edge.DeltaY >= 0)
					{
						enteredEdge = false;

						// if we're testing entering the edge, and hit
						// set explicitly to include the passive edge
						if (includePassiveEdge)
						{
							tCurr = t;
							searchT = tCurr;
							hit = true;
						}
					}
					else
					{
						// searchT keeps the exact crossing, while tCurr below is backed off.
						searchT = t;

						// reduce t by epsilon based on position, similar to dot
						// product but with pre specified values
						if (System.Math.Abs(Edge.RelX + Edge.DeltaX * t - Edge.X) <= Epsilon)
						{
							// Moves the stop point Epsilon outside the face. Example: RelX 0,
							// DeltaX 10 and a left face at X 5 give t = 0.5, which is recomputed
							// as (5 - 0.001) / 10 = 0.4999.
							t = (Edge.X + Epsilon * Edge.NormalX - Edge.RelX) / Edge.DeltaX;
						}

						// Clamped so that a start already within Epsilon of the face does not give
						// a negative time.
						tCurr = System.Math.Max(0, t);
						enteredEdge = true;
						hit = true;
					}
				}
			}

			return hit;
		}

		/// <summary>
		/// Sweeps point p by rayDelta against a circle by solving |relP + t rayDelta|^2 = radius^2,
		/// taking the smaller root as first contact. Only a hit with 0 &lt;= t &lt; tCurr is
		/// accepted, so tCurr is only ever lowered. A zero rayDelta gives a zero discriminant and
		/// no hit. A start inside the circle gives a negative first root and no hit.
		/// </summary>
		public static bool TraceRayCircle
		(
			Vector2 /*in*/ p, Vector2 /*in*/ rayDelta, Vector2 /*in*/ circleCenter, float radius,

			ref float /*in out*/ tCurr
		)
		{
			Vector2 relP = p - circleCenter;
			float pSquareMag = relP.squareMagnitude;
			float radiusSquare = radius * radius;
			float rayDeltaSquareMag = rayDelta.squareMagnitude;
			float b = 2 * Vector2.Dot(relP, rayDelta);
			float c = pSquareMag - radiusSquare;
			// Example: p (-5, 0), rayDelta (10, 0), centre at the origin and radius 1 give a =
			// 100, b = -100, c = 24 and a discriminant of 400. Then t = (100 - 20) / 200 = 0.4,
			// touching at x = -1.
			float rootCheck = b * b - 4 * rayDeltaSquareMag * c;

			// See Intersection Algorithms, Ch.5 page 465
			if (rootCheck > 0)
			{
				var sqrt = (float)System.Math.Sqrt(rootCheck);
				var t = (-b - sqrt) / (2 * rayDeltaSquareMag);

				// contact normal does not always point back to ray p
				// hits a very small percentage of time
				if (t >= 0 && t < tCurr)
				{
					var radiusEpsilon = radius + Epsilon;
					radiusEpsilon *= radiusEpsilon;

					// move circle forward by Epsilon
					c = pSquareMag - radiusEpsilon;
					// Solves the same equation for radius + Epsilon, so the contact stops just
					// outside the true circle; in the example t drops to about 0.3999.
					rootCheck = b * b - 4 * rayDeltaSquareMag * c;

					// when ray is exactly on corner, t is imaginary
					if (rootCheck > 0)
					{
						sqrt = (float)System.Math.Sqrt(rootCheck);
						// compute new intersect t based on epsilon
						tCurr = (-b - sqrt) / (2 * rayDeltaSquareMag);
					} else
					{
						tCurr = 0;
					}
					tCurr = System.Math.Max(0, tCurr);

					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sweeps circle A by delta against circle B by tracing A's centre against a circle of both
		/// radii around B. The normal points from B's centre to A's centre at the contact time.
		/// </summary>
		public static bool TraceCircleCircle
		(
			Vector2 /*in*/ circleACenter, float circleARadius, Vector2 /*in*/ delta,
			Vector2 /*in*/ circleBCenter, float circleBRadius,

			ref float /*in out*/ tCurr,
			ref Vector2 /*out*/ contactNormal,
			Simulation.Memory memory
		)
		{
			var combinedRadius = circleBRadius + circleARadius;

			if (TraceRayCircle(
				circleACenter, delta, circleBCenter,
				combinedRadius,
				ref tCurr))
			{
				var affectCircleCollisionPoint = circleACenter + delta * tCurr;
				contactNormal = (affectCircleCollisionPoint - circleBCenter).normalized;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Rounded rectangle made by growing a rectangle by a circle: two boxes stretched by the
		/// radius, one sideways and one up and down, plus a circle of that radius at each corner.
		/// </summary>
		public struct CircleRectTraceObjectForMinkowski
		{
			public Rect horzBox;
			public Rect vertBox;
			public float circleRadii;
			public Vector2 circle1Center;
			public Vector2 circle2Center;
			public Vector2 circle3Center;
			public Vector2 circle4Center;
		}

		/// <summary>
		/// Example: a rectangle from (0, 0) to (2, 1) with radius 0.5 gives horzBox x -0.5..2.5, y
		/// 0..1 and vertBox x 0..2, y -0.5..1.5. The corner circles sit at (0, 0), (2, 0), (2, 1)
		/// and (0, 1).
		/// </summary>
		public static CircleRectTraceObjectForMinkowski GetCircleRectTraceObjectForMinkowski(Rect colliderRect, float radius)
		{
			var circleRestrictRayHorzRect = new Rect(
				new Vector2(colliderRect.min.x - radius, colliderRect.min.y),
				new Vector2(colliderRect.max.x + radius, colliderRect.max.y));

			var circleRestrictRayVertRect = new Rect(
				new Vector2(colliderRect.min.x, colliderRect.min.y - radius),
				new Vector2(colliderRect.max.x, colliderRect.max.y + radius));

			var bottomLeft = colliderRect.min;
			var bottomRight = new Vector2(colliderRect.max.x, colliderRect.min.y);
			var topRight = colliderRect.max;
			var topLeft = new Vector2(colliderRect.min.x, colliderRect.max.y);

			return new CircleRectTraceObjectForMinkowski
			{
				horzBox = circleRestrictRayHorzRect,
				vertBox = circleRestrictRayVertRect,
				circleRadii = radius,
				circle1Center = bottomLeft,
				circle2Center = bottomRight,
				circle3Center = topRight,
				circle4Center = topLeft
			};
		}

		/// <summary>
		/// Touching circles count as intersecting; comparing squared distances avoids a square
		/// root.
		/// </summary>
		public static bool IntersectsCircleCircle(
			Vector2 /*in*/ centerA, float radiusA,
			Vector2 /*in*/ centerB, float radiusB)
		{
			var combinedRadius = radiusA + radiusB;
			if ((centerA - centerB).squareMagnitude <= combinedRadius * combinedRadius)
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// A circle meets a rectangle when its centre lies inside the rectangle grown by the
		/// radius. That grown shape is tested as the four corner circles and the two stretched
		/// boxes.
		/// </summary>
		public static bool IntersectsCircleAABB(Rect rect, Vector2 center, float radius)
		{
			CircleRectTraceObjectForMinkowski MinkowskiResults = GetCircleRectTraceObjectForMinkowski(rect, radius);

			if (center.InsideCircle(MinkowskiResults.circle1Center, MinkowskiResults.circleRadii))
			{
				return true;
			}
			if (center.InsideCircle(MinkowskiResults.circle2Center, MinkowskiResults.circleRadii))
			{
				return true;
			}
			if (center.InsideCircle(MinkowskiResults.circle3Center, MinkowskiResults.circleRadii))
			{
				return true;
			}
			if (center.InsideCircle(MinkowskiResults.circle4Center, MinkowskiResults.circleRadii))
			{
				return true;
			}
			if (MinkowskiResults.horzBox.PointInside(center))
			{
				return true;
			}
			if (MinkowskiResults.vertBox.PointInside(center))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Sweeps a circle by rayDelta against colliderRect by treating the circle as a point
		/// against the grown rounded rectangle, testing corner circles first and then the outer
		/// faces. Each corner test can only lower tCurr, so circCenter ends as the nearest corner
		/// hit, and the normal points from that corner to the contact point.
		/// </summary>
		public static bool TraceCircleRect
		(
			Vector2 /*in*/ center, float radius, Vector2 /*in*/ rayDelta, Rect /*in*/ colliderRect,

			ref float /*in out*/ tCurr,
			ref float searchT,
			ref Vector2 /*out*/ contactNormal,
			Simulation.Memory /*in*/ memory
		)
		{
			CircleRectTraceObjectForMinkowski MinkowskiResults = GetCircleRectTraceObjectForMinkowski(colliderRect, radius);

		    bool hit = false;

			bool hitX = false;
		    Vector2 circCenter = Vector2.zero;

			if (TraceRayCircle(center, rayDelta, MinkowskiResults.circle1Center,
				MinkowskiResults.circleRadii, ref tCurr))
			{
				hit = true;
				circCenter = MinkowskiResults.circle1Center;
			}
			if (TraceRayCircle(center, rayDelta, MinkowskiResults.circle2Center,
				MinkowskiResults.circleRadii, ref tCurr))
			{
				hit = true;
				circCenter = MinkowskiResults.circle2Center;
			}
			if (TraceRayCircle(center, rayDelta, MinkowskiResults.circle3Center,
				MinkowskiResults.circleRadii, ref tCurr))
			{
				hit = true;
				circCenter = MinkowskiResults.circle3Center;
			}
			if (TraceRayCircle(center, rayDelta, MinkowskiResults.circle4Center,
				MinkowskiResults.circleRadii, ref tCurr))
			{
				hit = true;
				circCenter = MinkowskiResults.circle4Center;
			}
			if (hit)
			{
				var circleContactPoint = center + rayDelta * tCurr;
				var negativeRay = circleContactPoint - circCenter;
				var circleContactLength = negativeRay.magnitude;
				contactNormal = negativeRay.normalized;
			}

			// Only horzBox's left and right faces (edges 0 and 1) are tested, because its top and
			// bottom lie inside the rounded shape.
			Rect diamondHorzEdgesPredicting = Rect.RectDimCenter(Vector2.zero, center);
			// need to witch it dim and center for getting the correct normals

			// for each diamond edge
			GetTestEdges
			(
				diamondHorzEdgesPredicting.center, diamondHorzEdgesPredicting.dim,
				MinkowskiResults.horzBox.center, MinkowskiResults.horzBox.dim,
				rayDelta, memory.traceTestEdgeMemory
			);

			test_edge[] edges = memory.traceTestEdgeMemory;

			// Exits are ignored (false). An accepted face overwrites tCurr and contactNormal from
			// any corner hit, checked only against searchT.
			if (TestEdge(edges[0], false, ref tCurr, ref searchT,
				ref hitX))
			{
				contactNormal = edges[0].Normal;
				hit = true;
			}
			if (TestEdge(edges[1], false, ref tCurr, ref searchT,
				ref hitX))
			{
				contactNormal = edges[1].Normal;
				hit = true;
			}

			// edges is the same array, so after this second GetTestEdges call, edges[2] and
			// edges[3] are vertBox's up and down faces; its left and right faces lie inside the
			// rounded shape.
			Rect diamondVertEdgesPredicting = Rect.RectDimCenter(Vector2.zero, center);

			// for each diamond edge
			GetTestEdges
			(
				diamondVertEdgesPredicting.center, diamondVertEdgesPredicting.dim,
				MinkowskiResults.vertBox.center, MinkowskiResults.vertBox.dim,
				rayDelta, memory.traceTestEdgeMemory
			);

			if (TestEdge(edges[2], false, ref tCurr, ref searchT,
				ref hitX))
			{
				contactNormal = edges[2].Normal;
				hit = true;
			}
			if (TestEdge(edges[3], false, ref tCurr, ref searchT,
				ref hitX))
			{
				contactNormal = edges[3].Normal;
				hit = true;
			}

			return hit;
		}
	}
}

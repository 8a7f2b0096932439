/*
 * Axis-aligned rectangle stored as min and max corners, with size, center and JSON serialization
 * of just those two corners. The overlap test counts shared edges as contact, while the private
 * point test used by the circle check excludes the edges. IntersectsCircle expands the rectangle
 * into two bands and checks the four corners, so every query reads only min and max.
 */
using System;
using Newtonsoft.Json;

namespace GameLogic.Math
{
	[JsonObject(MemberSerialization.OptIn)]
	public struct Rect
	{
		[JsonProperty]
		public Vector2 min;
		
		[JsonProperty]
		public Vector2 max;
		
		public float width { get { return max.x - min.x; } }
		public float height { get { return max.y - min.y; } }
		/// <summary>
		/// Moving the center shifts both corners by the same offset, so the size stays the same;
		/// setting center (5,5) on a rect from (0,0) to (2,2) gives (4,4) to (6,6).
		/// </summary>
		public Vector2 center { get { return (max - min)*0.5f + min; } set { var diff = value - center; max += diff; min += diff; }}

		public Vector2 dim { get { return (max - min); } } 
		
		public Rect(Vector2 min, Vector2 max)
		{
			this.min = min;
			this.max = max;
		}

		/// <summary>
		/// Builds the rect outward from center by half of dim on each axis, so dim (4,2) at (1,1)
		/// gives min (-1,0) and max (3,2).
		/// </summary>
		public static Rect RectDimCenter(Vector2 dim, Vector2 center)
		{
			return new Rect()
				{
				    min = center - dim*0.5f,
					max = center + dim*0.5f 	
			};
		}

		public static Rect zero = RectDimCenter(Vector2.zero, Vector2.zero);
		
		/// <summary>
		/// Edges and corners that only touch count as intersecting, because both comparisons on
		/// each axis use &lt;= and &gt;=.
		/// </summary>
		public bool Intersects(Rect other)
		{
			bool intersects = false;
			if (this.min.x <= other.max.x && this.max.x >= other.min.x &&
			    this.min.y <= other.max.y && this.max.y >= other.min.y)
				intersects = true;
			
			return intersects;
		}
		
		public bool PointInside(Vector2 point)
		{
			return point.x >= this.min.x && point.x <= this.max.x && point.y >= this.min.y && point.y <= this.max.y;
		}
		
		/// <summary>
		/// Strict comparisons, so a point lying on an edge is outside, unlike PointInside.
		/// </summary>
		private bool Intersects(Vector2 point)
		{
			return point.x > this.min.x && point.x < this.max.x && point.y > this.min.y && point.y < this.max.y;
		}
		
		/// <summary>
		/// The rect grown by radius sideways or up and down covers the edge regions, and the four
		/// corner checks cover the rounded corners. With min (0,0), max (2,2) and radius 1, point
		/// (2.5,1) falls in the horizontal band, while (2.5,2.5) falls in neither band and is
		/// tested against corner (2,2) by InsideCircle.
		/// </summary>
		public bool IntersectsCircle(Vector2 point, float radius)
		{
			Rect horizontal = new Rect
				(   new Vector2(this.min.x - radius, this.min.y),
				    new Vector2(this.max.x + radius, this.max.y));
			Rect vertical = new Rect
				(new Vector2(this.min.x, this.min.y - radius),
				    new Vector2(this.max.x, this.max.y + radius));
			
			Vector2 concave1 = this.min;
			Vector2 concave2 = new Vector2(this.max.x, this.min.y);
			Vector2 concave3 = this.max;
			Vector2 concave4 = new Vector2(this.min.x, this.max.y);
			
			if (horizontal.Intersects(point))
				return true;
			if (vertical.Intersects(point))
				return true;
			if (point.InsideCircle(concave1, radius))
				return true;
			if (point.InsideCircle(concave2, radius))
				return true;
			if (point.InsideCircle(concave3, radius))
				return true;
			if (point.InsideCircle(concave4, radius))
				return true;
			
			return false;
		}
		
		/// <summary>
		/// origin is the center, not a corner.
		/// </summary>
		public static Rect Square (Vector2 origin, float side )
		{
			return RectDimCenter(new Vector2(side, side), origin);
		}
	}
}

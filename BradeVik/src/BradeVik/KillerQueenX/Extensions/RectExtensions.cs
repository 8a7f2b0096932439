/*
 * Converts rectangles between Unity's Rect and GameLogic.Math.Rect, and adds a centred constructor
 * and two overlap tests. In both tests edges count, so rectangles that only touch still intersect
 * or contain.
 */
using UnityEngine;

namespace BradeVik.KillerQueenX.Extensions
{
    public static class RectExtensions
    {
        /// <summary>
        /// Unity's Rect exposes min and max directly, so both corners go across through ToGLV2.
        /// </summary>
        public static GameLogic.Math.Rect ToGLRect(this Rect rect)
        {
            return new GameLogic.Math.Rect(rect.min.ToGLV2(), rect.max.ToGLV2());
        }

        public static Rect ToUnityRect(this GameLogic.Math.Rect rect)
        {
            // Unity's Rect(Vector2, Vector2) takes position and size, so the GameLogic rect's dim
            // is passed rather than its max.
            return new Rect(rect.min.ToUnityV2(), rect.dim.ToUnityV2());
        }

        public static Rect DimCenter(Vector2 dim, Vector2 center)
        {
            // y is centre minus half the height: dim (4,2) at (10,10) gives x 8, y 9.
            return new Rect(center.x - dim.x * 0.5f, center.y - dim.y * 0.5f, dim.x, dim.y);
        }

        /// <summary>
        /// Inclusive on every side: x spans 0..1 and 1..2 give 0 &lt;= 2 and 1 &gt;= 1, so
        /// rectangles sharing only an edge return true.
        /// </summary>
        public static bool Intersects(this Rect rect, Rect other)
        {
            bool intersect = false;
            if (rect.min.x <= other.max.x && rect.max.x >= other.min.x &&
                rect.min.y <= other.max.y && rect.max.y >= other.min.y)
            {
                intersect = true;
            }
            return intersect;
        }

        /// <summary>
        /// Returns true when other lies wholly inside rect, including when other equals rect or
        /// touches its edges.
        /// </summary>
        public static bool ContainsInclusive(this Rect rect, Rect other)
        {
            bool contains = false;
            if (rect.xMin <= other.xMin && rect.xMax >= other.xMax &&
                rect.yMin <= other.yMin && rect.yMax >= other.yMax)
            {
                contains = true;
            }
            return contains;
        }
    }
}

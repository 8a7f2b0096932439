using GameLogic.Math;

namespace GameLogic
{
    /// <summary>
    /// Geometry of the flat-topped end-of-match hex, where radius is the centre-to-corner distance.
    /// </summary>
    public static class HexUtility
    {
        private static readonly float Sqrt3 = (float)System.Math.Sqrt(3.0);

        public static float CalculateHeightFromRadius(float radius)
        {
            return Sqrt3 * radius;
        }

        /// <summary>
        /// Moves the centre vertically so the hex stays inside the bounds; the bottom wins when the
        /// hex is taller than the bounds.
        /// </summary>
        public static Vector2 AdjustCenterForVerticalBounds(Vector2 center, float height, Rect viewBounds)
        {
            float halfHeight = 0.5f * height;
            if (center.y + halfHeight > viewBounds.max.y)
            {
                center.y = viewBounds.max.y - halfHeight;
            }
            if (center.y - halfHeight < viewBounds.min.y)
            {
                center.y = viewBounds.min.y + halfHeight;
            }
            return center;
        }

        /// <summary>
        /// Radius of the smallest hex, centred on the rect, that encloses the rect: the corners
        /// must lie inside both the flat top and the slanted sides.
        /// </summary>
        public static float FitToRect(Rect rect)
        {
            float halfWidth = 0.5f * rect.width;
            float halfHeight = 0.5f * rect.height;
            return System.Math.Max(2f * halfHeight / Sqrt3, halfWidth + halfHeight / Sqrt3);
        }
    }
}

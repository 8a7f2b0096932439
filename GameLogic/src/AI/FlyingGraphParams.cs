/*
 * Bundles the screen bounds, wall rectangles keyed by entity id, and grid cell counts and sizes
 * used to build the flying graph.
 */
using GameLogic.Math;
using System.Collections.Generic;

namespace GameLogic.AI
{
    public class FlyingGraphParams
    {
        public Rect screenBounds;
        public Dictionary<uint, Rect> solidTiles;

        public float cellCountH;
        public float cellCountV;
        public float cellSizeH;
        public float cellSizeV;
    }
}

/*
 * Copies x and y between Unity's Vector2 and GameLogic.Math.Vector2. RectExtensions uses both
 * directions for its corner conversions.
 */
using UnityEngine;

namespace BradeVik.KillerQueenX.Extensions
{
    public static class Vector2Extensions
    {
        public static Vector2 ToUnityV2(this GameLogic.Math.Vector2 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static GameLogic.Math.Vector2 ToGLV2(this Vector2 v)
        {
            return new GameLogic.Math.Vector2(v.x, v.y);
        }
    }
}

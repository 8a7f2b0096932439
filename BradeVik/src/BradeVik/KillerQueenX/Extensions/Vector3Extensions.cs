using UnityEngine;

namespace BradeVik.KillerQueenX.Extensions
{
    public static class Vector3Extensions
    {
        /// <summary>
        /// Not declared with this, so it is called as a static method; the two-argument Vector3
        /// constructor leaves z at 0.
        /// </summary>
        public static Vector3 ToUnityV3(GameLogic.Math.Vector2 v)
        {
            return new Vector3(v.x, v.y);
        }

        /// <summary>
        /// Drops z and keeps only x and y.
        /// </summary>
        public static GameLogic.Math.Vector2 ToGLV2(this Vector3 v)
        {
            return new GameLogic.Math.Vector2(v.x, v.y);
        }
    }
}

/*
 * Equality comparer for AnimatorType that compares and hashes by the enum's integer value, for use
 * in dictionaries and sets.
 */
using System.Collections.Generic;

namespace GameLogic.Animation
{
    public struct AnimatorTypeComparer : IEqualityComparer<AnimatorType>
    {
        public bool Equals(AnimatorType x, AnimatorType y)
        {
            return x == y;
        }

        public int GetHashCode(AnimatorType obj)
        {
            return ((int)obj).GetHashCode();
        }
    }
}

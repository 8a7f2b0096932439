/*
 * Equality comparer for PlayerAnimatorType that compares and hashes by the enum's integer value,
 * for dictionaries and sets keyed by it.
 */
using System.Collections.Generic;

namespace GameLogic.Animation
{
    public struct PlayerAnimatorTypeComparer : IEqualityComparer<PlayerAnimatorType>
    {
        public bool Equals(PlayerAnimatorType x, PlayerAnimatorType y)
        {
            return x == y;
        }

        public int GetHashCode(PlayerAnimatorType obj)
        {
            return ((int)obj).GetHashCode();
        }
    }
}

using GameLogic.Math;

namespace GameLogic.Utility.Extensions
{
    public static class Extensions
    {
        /// <summary>
        /// Zero-based position of the highest set bit; -1 when no bit is set.
        /// </summary>
        public struct MostSignificantBit
        {
            public int index;
        }

        public static MostSignificantBit FindMostSignificantBit(this int value)
        {
            var result = new MostSignificantBit { index = -1 };
            for (uint v = (uint)value; v != 0; v >>= 1)
            {
                result.index++;
            }
            return result;
        }

        /// <summary>
        /// Bits needed for the values 0 to end - 1 of an enum whose last value is End, e.g. 5 for
        /// End = 31.
        /// </summary>
        public static int NumberOfBitsRequiredForEnumExcludingEnd(int end)
        {
            return FindMostSignificantBit(end - 1).index + 1;
        }

        public static void SerializeVector2<T>(this T bs, ref Vector2 vector) where T : IBitStream
        {
            bs.SerializeFloat(ref vector.x);
            bs.SerializeFloat(ref vector.y);
        }

        public static bool IsNullOrWhitespace(this string value)
        {
            return string.IsNullOrWhiteSpace(value);
        }
    }
}

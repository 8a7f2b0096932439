/*
 * Compares 16-bit sequence numbers with wraparound: a number is greater when it is ahead by at
 * most 32768, so 2 counts as greater than 65534.
 */
namespace NetLib
{
    public static class Sequence
    {
        public static bool GreaterThan(ushort sequence1, ushort sequence2)
        {
            return (sequence1 > sequence2 && sequence1 - sequence2 <= 32768) ||
                (sequence1 < sequence2 && sequence2 - sequence1 > 32768);
        }

        public static bool LessThan(ushort sequence1, ushort sequence2)
        {
            return Sequence.GreaterThan(sequence2, sequence1);
        }
    }
}

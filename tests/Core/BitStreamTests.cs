/*
 * Checks that BitStreamWriter and BitStreamReader agree on the bit layout, and how the reader
 * behaves at the end of its data. The reader must be called in the same order and with the same
 * bit widths as the writer, since nothing in the stream marks where one value ends.
 */
using System.IO;
using GameLogic.Utility;
using Xunit;

namespace Tests.Core
{
    public class BitStreamTests
    {
        [Fact]
        public void WriterThenReaderRoundTripsValuesOfSeveralWidths()
        {
            var writer = new BitStreamWriter(new MemoryStream());
            bool yes = true, no = false;
            int small = 5, negative = -123456;
            uint wide = 0xDEADBEEF;
            ulong huge = 0x0123456789ABCDEFUL;
            ushort mid = 1023;
            float f = 3.25f;
            byte[] bytes = { 1, 2, 3, 250 };
            writer.SerializeBool(ref yes);
            // Five is 101 in binary, so three bits hold it; four bits are needed from eight on.
            writer.SerializeInt(ref small, 3);
            writer.SerializeBool(ref no);
            writer.SerializeInt32(ref negative);
            writer.SerializeUInt(ref wide, 32);
            // 1023 is the largest value ten bits can hold, so every bit of the field is set.
            writer.SerializeUInt16(ref mid, 10);
            writer.SerializeUInt64(ref huge);
            writer.SerializeFloat(ref f);
            writer.SerializeByteArray(bytes, 32);
            writer.Close();
            // The bytes are taken only after Close, so they include everything written above.
            byte[] data = ((MemoryStream)writer.stream).ToArray();

            var reader = new BitStreamReader(data);
            bool rYes = false, rNo = true;
            int rSmall = 0, rNegative = 0;
            uint rWide = 0;
            ulong rHuge = 0;
            ushort rMid = 0;
            float rf = 0;
            var rBytes = new byte[4];
            // Each read must match its write in order and width; swapping two reads would decode
            // the wrong bits.
            Assert.True(reader.SerializeBool(ref rYes));
            Assert.True(reader.SerializeInt(ref rSmall, 3));
            Assert.True(reader.SerializeBool(ref rNo));
            Assert.True(reader.SerializeInt32(ref rNegative));
            Assert.True(reader.SerializeUInt(ref rWide, 32));
            Assert.True(reader.SerializeUInt16(ref rMid, 10));
            Assert.True(reader.SerializeUInt64(ref rHuge));
            Assert.True(reader.SerializeFloat(ref rf));
            Assert.True(reader.SerializeByteArray(rBytes, 32));
            Assert.True(rYes);
            Assert.False(rNo);
            Assert.Equal(small, rSmall);
            Assert.Equal(negative, rNegative);
            Assert.Equal(wide, rWide);
            Assert.Equal(mid, rMid);
            Assert.Equal(huge, rHuge);
            Assert.Equal(f, rf);
            Assert.Equal(bytes, rBytes);
        }

        [Fact]
        public void ReadingPastTheEndFailsWithoutConsuming()
        {
            var reader = new BitStreamReader(new byte[] { 0xAB });
            int value = 7;
            // Nine bits are asked for but only eight remain, so the read fails and value keeps its
            // 7.
            Assert.False(reader.SerializeInt(ref value, 9));
            Assert.Equal(7, value);
            byte b = 0;
            Assert.True(reader.SerializeByte(ref b, 8));
            Assert.Equal(0xAB, b);
            bool flag = false;
            // All eight bits of 0xAB are used up, so even a single bit cannot be read.
            Assert.False(reader.SerializeBool(ref flag));

            // Whole bytes read in bulk count as read, so the byte after an int is past the end.
            var intOnly = new BitStreamReader(new byte[] { 1, 0, 0, 0 });
            Assert.True(intOnly.SerializeInt(ref value));
            Assert.Equal(1, value);
            Assert.False(intOnly.SerializeByte(ref b, 8));

            // The bits left in the last byte after whole bytes were read are still there to read.
            var intThenBools = new BitStreamReader(new byte[] { 1, 0, 0, 0, 3 });
            Assert.True(intThenBools.SerializeInt(ref value));
            // The byte 3 has only its two lowest bits set, and both reads return true, so the
            // reader takes bits from the low end of the byte first.
            Assert.True(intThenBools.SerializeBool(ref flag) && flag);
            Assert.True(intThenBools.SerializeBool(ref flag) && flag);
        }
    }
}

using NetLib;
using Xunit;

namespace Tests.NetLib
{
    public class SequenceBufferTests
    {
        [Fact]
        public void InsertFindRemoveAcrossSixteenBitWrapAround()
        {
            var buffer = new SequenceBuffer<TestSequenceBufferEntry>(256);
            buffer.Insert(30000);
            buffer.Insert(60000);
            foreach (ushort s in new ushort[] { 65533, 65535, 0, 2 })
                buffer.Insert(s).sequence = s;

            Assert.Equal(3, buffer.GetSequence());
            Assert.Equal(65535, buffer.Find(65535).sequence);
            Assert.Equal(0, buffer.Find(0).sequence);
            Assert.Null(buffer.Find(65534));
            Assert.Null(buffer.Find(1));
            // More than 256 behind the newest sequence, counted across the wrap: rejected.
            Assert.Null(buffer.Insert(65235));

            buffer.Remove(0);
            Assert.Null(buffer.Find(0));
            Assert.Equal(2, buffer.Find(2).sequence);

            // Moving the window to 254 evicts 65533 but keeps 65535, now the oldest sequence in it.
            buffer.Insert(254);
            Assert.Null(buffer.Find(65533));
            Assert.Equal(65535, buffer.Find(65535).sequence);
        }
    }
}

/*
 * Wraps a fixed byte array in a MemoryStream over the same storage, so stream writes land in data
 * while callers track the used length in numBytes.
 */
using System.IO;

namespace NetLib
{
    public class DataStream
    {
        public byte[] data;
        public int numBytes;
        public MemoryStream memoryStream;

        public DataStream(int size)
        {
            this.data = new byte[size];
            memoryStream = new MemoryStream(this.data);
        }

        /// <summary>
        /// Only rewinds the stream position. Bytes already in data are left as they are.
        /// </summary>
        public void Reset()
        {
            this.memoryStream.Seek(0, SeekOrigin.Begin);
        }

        /// <summary>
        /// Rewinds and also zeroes numBytes, but does not erase the bytes.
        /// </summary>
        public void Clear()
        {
            Reset();
            this.numBytes = 0;
        }
    }
}

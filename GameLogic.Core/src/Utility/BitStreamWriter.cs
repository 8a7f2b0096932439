/*
 * Packs values into a Stream at bit granularity, filling currentWriteByte from bit 0 upward and
 * writing it out whenever 8 bits are pending. Numeric values are copied into scratch arrays
 * through pointer stores and sent through SerializeByteArray, which first pads any partial byte to
 * a boundary, as the reader skips. The last partial byte reaches the stream only on Flush, Close
 * or GetFullStream. A MemoryStream the writer creates is owned: Close disposes it, and
 * GetFullStream empties it after copying.
 */
using System;
using System.IO;

namespace GameLogic.Utility
{
    /// <summary>
    /// This class provides methods for writing boolean, integer and byte array data to a stream where bits of data can take up less than a single byte.
    /// </summary>
    public class BitStreamWriter : IBitStream
    {
        public Stream stream;
        /// <summary>
        /// Holds the stream only when the writer created it; stays null for a stream a caller
        /// passed in.
        /// </summary>
        private Stream internalStream;
        private byte currentWriteByte;
        /// <summary>
        /// Pending bits in currentWriteByte, 0 to 7; reaching 8 writes the byte and resets both
        /// fields.
        /// </summary>
        private int bitsWritten;

        public bool IsReading()
        {
            return false;
        }
        public bool IsWriting()
        {
            return true;
        }
        public int GetBytesProcessed()
        {
            return (int)stream.Position;
        }

        private byte[] managedByteArray = new byte[4];
        private byte[] managedByteArray64 = new byte[8];

        /// <summary>
        /// Main constructor - must assign a stream.
        /// </summary>
        /// <param name="stream">An initialised stream</param>
        public BitStreamWriter(Stream stream)
        {
            // Not marked as owned, so Close never disposes it.
            this.stream = stream;
        }

        /// <summary>
        /// Creates a stream backed by a memory stream
        /// </summary>
        public BitStreamWriter()
        {
            stream = new MemoryStream();
            internalStream = stream;
        }

        public void SetStream(Stream stream)
        {
            // Close flushes pending bits into the old stream and disposes it if owned. The new
            // stream is not owned, because Close cleared internalStream.
            Close();
            Initialize();
            this.stream = stream;
        }

        /// <summary>
        /// Close the stream. This will flush remaining bits.
        /// </summary>
        public void Close()
        {
            // Flush comes first so that pending bits reach the stream before an owned one is
            // disposed.
            Flush();
            if (internalStream != null)
            {
                internalStream.Dispose();
                internalStream = null;
            }
        }

        public BitStreamPosition Position
        {
            get
            {
                // Pending bits are not yet in the stream, so they belong to the byte at
                // stream.Position. After 11 bits this gives position 1, bit 3, without the
                // reader's step back.
                return new BitStreamPosition()
                {
                    position = (int)stream.Position,
                    bitOffset = bitsWritten
                };
            }
        }

        private void Initialize()
        {
            currentWriteByte = 0;
            bitsWritten = 0;
        }

        public bool SerializeByteArray(byte[] byteArray, int bitCount)
        {
            return SerializeByteArray(byteArray, 0, bitCount);
        }

        public bool SerializeByteArray(byte[] byteArray, int offset, int bitCount)
        {
            int bitsRemaining = bitCount;

            // Preload the partial byte. 
            if (bitsWritten > 0)
            {
                byte b = 0;
                // Adds 8 - bitsWritten zero bits, which completes and writes the pending byte, so
                // the array starts on a byte boundary. Example: with 3 bits pending, 5 zeros are
                // added.
                SerializeByte(ref b, 8 - bitsWritten);
            }

            int numberOfBytes = bitsRemaining / 8;

            if (numberOfBytes > 0)
            {
                // Whole bytes go straight to the stream; bitsWritten is 0 here after the padding.
                stream.Write(byteArray, offset, numberOfBytes);
                // flush any full bytes
                bitsRemaining -= numberOfBytes * 8;
            }

            int nextByteIndex = numberOfBytes + offset;

            // Write remaining bits
            while (bitsRemaining > 0)
            {
                // bitsRemaining is below 8 after the bulk write, so this runs at most once and
                // sends the low bits of the next array byte.
                int writeLength = bitsRemaining >= 8 ? 8 : bitsRemaining;
                byte b = byteArray[nextByteIndex];
                SerializeByte(ref b, writeLength);

                bitsRemaining -= writeLength;
                nextByteIndex++;
            }
            return true;
        }

        /// <summary>
        /// Writes the low numberOfBitsToWrite bits of content, at most 8, placing them above the
        /// bits already pending.
        /// </summary>
        public bool SerializeByte(ref byte content, int numberOfBitsToWrite = 8)
        {
            if (numberOfBitsToWrite > 8)
            {
                throw new ArgumentOutOfRangeException("bitCount must be <= 8");
            }

            var remainingBits = 8 - bitsWritten;
            if (numberOfBitsToWrite <= remainingBits)
            {
                // Example: with 3 bits pending, writing 4 bits of 0b1011 moves them to bits 3 to
                // 6, and bitsWritten becomes 7.
                byte newContent = content;
                // zero the upper bits
                newContent = (byte)(newContent & ((1 << numberOfBitsToWrite) - 1));
                // shift them to the correct position
                newContent = (byte)(newContent << bitsWritten);

                // add them to the currentWriteByte
                currentWriteByte = (byte)(currentWriteByte | newContent);
                // add count to unwritten count
                bitsWritten = bitsWritten + numberOfBitsToWrite;
                // flush if needed...
                if (bitsWritten == 8)
                {
                    stream.WriteByte(currentWriteByte);
                    currentWriteByte = 0;
                    bitsWritten = 0;
                }
            }
            else
            {
                // Split the data between the rest of the currentWriteByte and a new one.
                var shiftupBy = numberOfBitsToWrite - remainingBits;

                // Example: with 6 bits pending, writing 5 bits of 0b10110 puts the low 2 bits into
                // bits 6 and 7 and writes the byte. The high 3 bits (0b101) then become the new
                // pending byte with bitsWritten 3. Bits of content above the count are shifted out
                // or masked off below.
                currentWriteByte |= (byte)(content << bitsWritten);
                stream.WriteByte(currentWriteByte);
                currentWriteByte = (byte)(content >> remainingBits);
                currentWriteByte = (byte)(currentWriteByte & ((1 << shiftupBy) - 1));
                bitsWritten = shiftupBy;
            }
            return true;
        }

        /// <summary>
        /// Stores the value's in-memory bytes in machine order and writes the low bitCount bits
        /// starting from the first byte; the reader decodes them with BitConverter in the same
        /// order. Example: bitCount 12 sends byte 0 and the low 4 bits of byte 1.
        /// </summary>
        unsafe public bool SerializeUInt64(ref ulong data, int bitCount = 64)
        {
            ulong d = data;
            fixed (byte* b = managedByteArray64)
            {
                ulong* dataAddress = (ulong*)b;
                *dataAddress = d;
            }
            SerializeByteArray(managedByteArray64, bitCount);
            return true;
        }

        unsafe public bool SerializeInt(ref int data, int bitCount = 32)
        {
            Int32 localData = data;
            fixed (byte* b = managedByteArray)
            {
                Int32* dataAddress = (Int32*)b;
                *dataAddress = localData;
            }
            SerializeByteArray(managedByteArray, bitCount);
            return true;
        }

        unsafe public bool SerializeUInt(ref uint data, int bitCount = 32)
        {
            // The uint's bit pattern is stored unchanged through an Int32 pointer.
            uint d = data;
            fixed (byte* b = managedByteArray)
            {
                Int32* dataAddress = (Int32*)b;
                *dataAddress = *(Int32*)&d;
            }
            SerializeByteArray(managedByteArray, bitCount);
            return true;
        }

        unsafe public bool SerializeInt32(ref int data, int bitCount = 32)
        {
            Int32 localData = data;
            fixed (byte* b = managedByteArray)
            {
                Int32* dataAddress = (Int32*)b;
                *dataAddress = localData;
            }
            SerializeByteArray(managedByteArray, bitCount);
            return true;
        }

        unsafe public bool SerializeUInt32(ref uint data, int bitCount = 32)
        {
            uint d = data;
            fixed (byte* b = managedByteArray)
            {
                Int32* dataAddress = (Int32*)b;
                *dataAddress = *(Int32*)&d;
            }
            SerializeByteArray(managedByteArray, bitCount);
            return true;
        }

        unsafe public bool SerializeUInt16(ref ushort data, int bitCount = 16)
        {
            ushort localData = data;
            fixed (byte* b = managedByteArray)
            {
                UInt16* dataAddress = (UInt16*)b;
                *dataAddress = localData;
            }
            SerializeByteArray(managedByteArray, bitCount);
            return true;
        }

        unsafe public bool SerializeFloat(ref float data, int bitCount = 32)
        {
            // The float's 32-bit pattern is stored as an Int32, and all 32 bits are written.
            float localData = data;
            fixed (byte* b = managedByteArray)
            {
                Int32* dataAddress = (Int32*)b;
                *dataAddress = *(Int32*)&localData;
            }
            SerializeByteArray(managedByteArray, 32);
            return true;
        }

        public bool SerializeBool(ref bool data)
        {
            byte localData = data ? (byte)1 : (byte)0;
            this.SerializeByte(ref localData, 1);
            return true;
        }

        public bool SerializeString(ref byte[] byteArray, int maxLength = 100)
        {
            // The length check runs before anything is written, so a false return leaves the
            // stream untouched. The prefix is always 32 bits, which the reader's SerializeInt32
            // expects. A null array throws here.
            if (byteArray.Length > maxLength)
            {
                return false;
            }

            int byteArrayLength = byteArray.Length;
            if (!SerializeInt(ref byteArrayLength))
            {
                return false;
            }

            if (!SerializeByteArray(byteArray, byteArrayLength * 8))
            {
                return false;
            }

            return true;
        }

        public bool SerializeByteString(ref ByteString byteString, int maxLength = 100)
        {
            // Writes _byteValue, which the ByteString property setters keep in step with the
            // string.
            return SerializeString(ref byteString._byteValue, maxLength);
        }

        public void Seek(long position, int bitOffset)
        {
            // currentWriteByte restarts at zero with bitsWritten set to bitOffset. When this byte
            // is next written, its first bitOffset bits go out as zeros over the stream's existing
            // byte.
            Initialize();
            stream.Seek(position, SeekOrigin.Begin);
            bitsWritten = bitOffset;
        }

        public void Seek(BitStreamPosition position)
        {
            this.Seek(position.position, position.bitOffset);
        }

        /// <summary>
        /// Flush any bits in the current write byte to the stream, and also flush the stream.
        /// </summary>
        public void Flush()
        {
            // The pending byte goes out with its unused high bits set to zero.
            if (bitsWritten > 0)
            {
                stream.WriteByte(currentWriteByte);
                Initialize();
            }
            stream.Flush();
        }

        /// <summary>
        /// Flush the stream and return its contents as a byte array
        /// </summary>
        public byte[] GetFullStream()
        {
            Flush();
            // Sized after Flush so that the last partial byte is included.
            byte[] mem = new byte[stream.Length];
            GetFullStream(mem);
            return mem;
        }

        public void GetFullStream(byte[] buffer)
        {
            Flush();
            // Copies the stream from its start; buffer must hold stream.Length bytes.
            stream.Seek(0, SeekOrigin.Begin);
            stream.Read(buffer, 0, (int)stream.Length);
            // An owned stream is emptied after copying so the writer can start the next message; a
            // caller's stream keeps its contents.
            if (internalStream != null)
            {
                internalStream.SetLength(0);
            }
        }
    }
}

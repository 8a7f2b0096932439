/*
 * Reads bit-packed values from a Stream, taking bits from the least significant end of each byte.
 * The byte being consumed sits in currentReadByte and is shifted right as bits are taken, while
 * readPosInCurrentByte counts how many are gone. Multi-byte values go through SerializeByteArray
 * into scratch buffers and are decoded with BitConverter. Before each read, numBitsRead is checked
 * against numBits, so running out of data gives a false return. A MemoryStream the reader creates
 * itself is owned and disposed by Close; a caller's stream is left open.
 */
using System;
using System.IO;

namespace GameLogic.Utility
{
    public class BitStreamReader : IBitStream
    {
        public Stream stream;
        /// <summary>
        /// Set only when the reader created the MemoryStream itself; Close disposes this stream and
        /// nothing else.
        /// </summary>
        private Stream internalStream;
        /// <summary>
        /// Bits already taken from currentReadByte, 0 to 7; 0 means the next read fetches a fresh
        /// byte.
        /// </summary>
        private int readPosInCurrentByte;
        /// <summary>
        /// Readable bit limit: the stream length times 8, unless SetStream or SetContent was given
        /// a count, e.g. 12 bits over 2 bytes.
        /// </summary>
        private long numBits;
        /// <summary>
        /// Counts whole bytes fetched, in steps of 8, not bits handed out. A partly consumed byte
        /// already counts in full, so reads of fewer than 8 bits leave its unread bits out of the
        /// end check.
        /// </summary>
        private long numBitsRead;
        /// <summary>
        /// Remaining unread bits of the current byte, already shifted down to bit 0, with zeros
        /// above them.
        /// </summary>
        private byte currentReadByte;

        public bool IsReading()
        {
            return true;
        }

        public bool IsWriting()
        {
            return false;
        }

        public int GetBytesProcessed()
        {
            return (int)stream.Position;
        }

        /// <summary>
        /// Scratch buffers reused by every numeric read: 4 bytes for values up to 32 bits, 8 for
        /// 64-bit ones.
        /// </summary>
        private byte[] result = new byte[4];
        private byte[] result64 = new byte[8];

        /// <summary>
        /// Main constructor - must assign a stream.
        /// </summary>
        /// <param name="stream">An initialised stream</param>
        public BitStreamReader(Stream stream)
        {
            SetStream(stream);
        }

        /// <summary>
        /// Creates a stream backed by a memory stream
        /// </summary>
        public BitStreamReader()
        {
            SetStream(new MemoryStream());
            // Marked as owned after SetStream, whose opening Close call resets ownership. The
            // stream is empty, so numBits is 0 and reads fail until content is set.
            internalStream = stream;
        }

        public BitStreamReader(byte[] data)
        {
            SetContent(data);
        }

        public void SetStream(Stream stream, int numBits = 0)
        {
            // Disposes a previously owned stream and clears ownership, so a stream passed in here
            // is never disposed by this reader.
            Close();
            this.stream = stream;
            Initialize();
            if (numBits != 0)
            {
                this.numBits = numBits;
            }
        }

        public void SetContent(byte[] content, int numBits = 0)
        {
            SetStream(new MemoryStream(content), numBits);
            internalStream = stream;
        }

        private void Initialize()
        {
            readPosInCurrentByte = 0;
            currentReadByte = 0;
            // The limit counts from the stream's start while numBitsRead starts at 0, and it needs
            // a stream that reports Length.
            numBits = stream.Length * 8;
            numBitsRead = 0;
        }

        /// <summary>
        /// Close the stream.
        /// </summary>
        public void Close()
        {
            if (internalStream != null)
            {
                internalStream.Dispose();
                internalStream = null;
            }
        }

        /// <summary>
        /// The byte index is stepped back by one because, mid-byte, stream.Position already points
        /// past the byte being read. Example: after 11 bits, Position is 2 and bitOffset is 3,
        /// giving position 1, bit 3. When bitOffset is 0 after a whole byte, the result points at
        /// the next unread byte.
        /// </summary>
        public BitStreamPosition Position
        {
            get
            {
                BitStreamPosition bitStreamPosition = new BitStreamPosition();
                bitStreamPosition.position = (int)stream.Position;
                bitStreamPosition.bitOffset = readPosInCurrentByte;
                if (bitStreamPosition.position > 0 && bitStreamPosition.bitOffset > 0)
                {
                    bitStreamPosition.position--;
                }
                return bitStreamPosition;
            }
        }

        public bool SerializeByteArray(byte[] bytes, int bitCount)
        {
            return SerializeByteArray(bytes, 0, bitCount);
        }

        /// <summary>
        /// Reads bitCount bits into bytes from offset in three steps: it discards what is left of a
        /// partly read byte, bulk-reads whole bytes, then reads the leftover bits. Example from a
        /// byte boundary with bitCount 12: one whole byte lands in bytes[offset] and the next 4
        /// bits in the low end of bytes[offset + 1].
        /// </summary>
        public bool SerializeByteArray(byte[] bytes, int offset, int bitCount)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }

            int bitsRemaining = bitCount;

            var numberOfBytes = bitCount / 8;

            // Only whole bytes are cleared; the loop below assigns the trailing partial byte in
            // full.
            Array.Clear(bytes, offset, numberOfBytes);

            // prefill the current byte if needed
            if (readPosInCurrentByte > 0)
            {
                byte b = 0;
                // Skips the unread high bits of the partial byte so the array starts on a byte
                // boundary, where the writer pads with zeros. numBitsRead does not change, because
                // that byte was counted when fetched.
                SerializeByte(ref b, 8 - readPosInCurrentByte);
            }
            if (numberOfBytes > 0)
            {
                // This bulk read bypasses ReadNextByte, so numBitsRead is advanced here for these
                // bytes.
                stream.Read(bytes, offset, numberOfBytes);
                numBitsRead += numberOfBytes * 8;
                bitsRemaining -= numberOfBytes * 8;
            }

            int nextByteIndex = numberOfBytes + offset;

            // bitsRemaining is below 8 here, so this runs at most once and fills the low end of
            // one byte.
            while (bitsRemaining > 0)
            {
                int readLength = bitsRemaining >= 8 ? 8 : bitsRemaining;
                byte singleByte = 0;
                SerializeByte(ref singleByte, readLength);

                bytes[nextByteIndex] = singleByte;
                bitsRemaining -= readLength;
                nextByteIndex++;
            }
            return true;
        }

        /// <summary>
        /// Wraps to 0 at exactly 8 so the next read fetches a new byte.
        /// </summary>
        private void AdvanceReadPosition(int i)
        {
            readPosInCurrentByte += i;
            if (readPosInCurrentByte == 8)
            {
                readPosInCurrentByte = 0;
            }
        }

        /// <summary>
        /// Reads 1 to 8 bits into the low bits of data, possibly across two bytes. The end check
        /// subtracts the bits still left in the current byte, since that byte is already counted in
        /// numBitsRead.
        /// </summary>
        public bool SerializeByte(ref byte data, int bitCount)
        {
            if (WouldReadPastEnd(bitCount - (readPosInCurrentByte > 0 ? 8 - readPosInCurrentByte : 0)))
            {
                return false;
            }
            if (readPosInCurrentByte == 0)
            {
                ReadNextByte();
            }
            // Fits in the current byte. Example: currentReadByte 0b10110110 at position 0 with
            // bitCount 3 gives data 0b110 (6), leaves currentReadByte 0b10110 and sets the
            // position to 3.
            if (bitCount + readPosInCurrentByte <= 8)
            {
                data = currentReadByte;
                data = (byte)(data & ((1 << bitCount) - 1));
                currentReadByte = (byte)(currentReadByte >> bitCount);
                AdvanceReadPosition(bitCount);
            }
            else
            {
                // Spans two bytes. Example at position 6 with bitCount 5: the 2 bits left become
                // the low bits of data. The next byte's low 3 bits (shiftBackBy) go above them,
                // that byte is shifted right by 3, and the position becomes 3.
                var bitsLeftInCurrentByte = 8 - readPosInCurrentByte;
                var shiftBackBy = bitCount - bitsLeftInCurrentByte;
                data = currentReadByte;
                ReadNextByte();
                var t = (byte)(currentReadByte & ((1 << shiftBackBy) - 1));
                data = (byte)((byte)(t << bitsLeftInCurrentByte) | data);
                currentReadByte = (byte)((currentReadByte) >> shiftBackBy);
                readPosInCurrentByte = shiftBackBy;
            }
            return true;
        }

        /// <summary>
        /// Clears the scratch buffer, reads bitCount bits into its low end and decodes them in
        /// machine byte order, which matches the writer's pointer store. Bits above bitCount stay
        /// zero, so there is no sign extension: bitCount 12 yields 0 to 4095, and -1 written in 8
        /// bits reads back as 255.
        /// </summary>
        public bool SerializeInt(ref int data, int bitCount = 32)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToInt32(result, 0);
            return true;
        }

        /// <summary>
        /// Same scheme as SerializeInt, using the 8-byte buffer.
        /// </summary>
        public bool SerializeUInt64(ref ulong data, int bitCount = 64)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result64, 0, result64.Length);
            SerializeByteArray(result64, bitCount);
            data = BitConverter.ToUInt64(result64, 0);
            return true;
        }

        public bool SerializeUInt(ref uint data, int bitCount = 32)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToUInt32(result, 0);
            return true;
        }

        public bool SerializeInt32(ref int data, int bitCount = 32)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToInt32(result, 0);
            return true;
        }

        public bool SerializeUInt32(ref uint data, int bitCount = 32)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToUInt32(result, 0);
            return true;
        }

        public bool SerializeUInt16(ref ushort data, int bitCount = 16)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToUInt16(result, 0);
            return true;
        }

        /// <summary>
        /// The scratch bytes are decoded as a single-precision float bit pattern.
        /// </summary>
        public bool SerializeFloat(ref float data, int bitCount = 32)
        {
            if (WouldReadPastEnd(bitCount))
            {
                return false;
            }
            Array.Clear(result, 0, result.Length);
            SerializeByteArray(result, bitCount);
            data = BitConverter.ToSingle(result, 0);
            return true;
        }

        /// <summary>
        /// The end check applies only when a new byte must be fetched; mid-byte, the bit is already
        /// counted. The result is true only when the bit read is 1.
        /// </summary>
        public bool SerializeBool(ref bool data)
        {
            if (readPosInCurrentByte == 0 && WouldReadPastEnd(1))
            {
                return false;
            }

            byte serializedData = 0;
            SerializeByte(ref serializedData, 1);
            data = (serializedData == (byte)1);
            return true;
        }

        /// <summary>
        /// Reads a 32-bit length prefix, then that many bytes, and the length must lie between 0
        /// and maxLength. A null array is allocated at the exact length. A supplied array must be
        /// at least that long and keeps its contents past it. On a false return after the prefix,
        /// its 32 bits are already consumed.
        /// </summary>
        public bool SerializeString(ref byte[] byteArray, int maxLength = 100)
        {
            int byteArrayLength = 0;
            if (!SerializeInt32(ref byteArrayLength))
            {
                return false;
            }
            if (byteArrayLength < 0 || byteArrayLength > maxLength)
            {
                return false;
            }

            if (byteArray != null)
            {
                if (byteArray.Length < byteArrayLength)
                {
                    return false;
                }
            }
            else
            {
                byteArray = new byte[byteArrayLength];
            }

            if (!SerializeByteArray(byteArray, byteArrayLength * 8))
            {
                return false;
            }

            return true;
        }

        public bool SerializeByteString(ref ByteString byteString, int maxLength = 100)
        {
            // Reads straight into _byteValue, then assigns through byteValue so that _stringValue
            // is decoded from the UTF-8 bytes. A ByteString that already holds bytes needs an
            // array at least as long as the incoming string.
            if (SerializeString(ref byteString._byteValue, maxLength))
            {
                byteString.byteValue = byteString._byteValue;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Resets the counters and then skips bitOffset bits. numBitsRead restarts from the seek
        /// target and numBits is kept, so end checks after a seek stay absolute.
        /// </summary>
        public void Seek(long position, int bitOffset)
        {
            long savedNumBits = numBits;
            Initialize();
            numBits = savedNumBits;
            numBitsRead = position * 8;
            stream.Seek(position, SeekOrigin.Begin);
            if (bitOffset > 0)
            {
                byte buffer = 0;
                // Re-reads the first bitOffset bits of the target byte so later reads continue
                // mid-byte; fetching that byte counts it in numBitsRead.
                SerializeByte(ref buffer, bitOffset);
            }
        }

        public void Seek(BitStreamPosition position)
        {
            this.Seek(position.position, position.bitOffset);
        }

        /// <summary>
        /// Compared against bytes fetched, so this counts the unread bits of the current byte as
        /// read, as the byte-aligned reads do when they skip them.
        /// </summary>
        private bool WouldReadPastEnd(int bits)
        {
            return numBitsRead + bits > numBits;
        }

        private void ReadNextByte()
        {
            // Every fetch adds a full 8 to numBitsRead, however many of its bits are later used.
            int b = stream.ReadByte();
            int bitsRead = 8;
            currentReadByte = (byte)b;
            numBitsRead += bitsRead;
        }

        /// <summary>
        /// Same bit extraction as SerializeByte, without the end check.
        /// </summary>
        private void SerializeByteInternal(ref byte data, int bitCount)
        {
            if (readPosInCurrentByte == 0)
            {
                ReadNextByte();
            }
            if (bitCount + readPosInCurrentByte <= 8)
            {
                data = currentReadByte;
                data = (byte)(data & ((1 << bitCount) - 1));
                currentReadByte = (byte)(currentReadByte >> bitCount);
                AdvanceReadPosition(bitCount);
            }
            else
            {
                var bitsLeftInCurrentByte = 8 - readPosInCurrentByte;
                var shiftBackBy = bitCount - bitsLeftInCurrentByte;
                data = currentReadByte;
                ReadNextByte();
                var t = (byte)(currentReadByte & ((1 << shiftBackBy) - 1));
                data = (byte)((byte)(t << bitsLeftInCurrentByte) | data);
                currentReadByte = (byte)((currentReadByte) >> shiftBackBy);
                readPosInCurrentByte = shiftBackBy;
            }
        }
    }

}

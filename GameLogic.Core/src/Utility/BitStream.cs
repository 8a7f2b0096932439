/*
 * Shared contract for bit-level serialization: each Serialize method takes its value by ref, so a
 * reader fills it in and a writer sends it out. This lets one routine describe a message format
 * for both directions. The bitCount arguments set how many low bits of the value travel.
 */
namespace GameLogic.Utility
{
    /// <summary>
    /// A byte index plus a bit offset inside that byte, handed back to Seek to return to a saved
    /// location.
    /// </summary>
    public struct BitStreamPosition
    {
        public int position;
        public int bitOffset;
    }

    public interface IBitStream
    {
        bool IsReading();
        bool IsWriting();
        int GetBytesProcessed();
        bool SerializeByteArray(byte[] byteArray, int bitCount);
        bool SerializeByteArray(byte[] byteArray, int offset, int bitCount);
        bool SerializeByte(ref byte data, int bitCount = 8);
        bool SerializeUInt64(ref ulong data, int bitCount = 64);
        bool SerializeInt(ref int data, int bitCount = 32);
        bool SerializeInt32(ref int data, int bitCount = 32);
        bool SerializeUInt32(ref uint data, int bitCount = 32);
        bool SerializeUInt(ref uint data, int bitCount = 32);
        bool SerializeUInt16(ref ushort data, int bitCount = 16);
        bool SerializeFloat(ref float data, int bitCount = 32);
        bool SerializeBool(ref bool data);
        bool SerializeString(ref byte[] byteArray, int maxLength = 100);
        bool SerializeByteString(ref ByteString byteString, int maxLength = 100);
    }
}

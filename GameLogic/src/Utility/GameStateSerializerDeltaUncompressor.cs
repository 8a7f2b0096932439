/*
 * Decodes one field of a delta-compressed game state from a bit stream into toField, using the
 * matching field of a base state in fromField. Each field opens with a one-bit flag: a match
 * copies the base value, and otherwise a value follows. 32-bit fields choose among plain, delta
 * and quantized-float encodings. 64-bit fields always read a plain value of the given width,
 * whatever the encoding type.
 */
namespace GameLogic.Utility
{
    public partial class GameStateSerializer
    {
        /// <summary>
        /// Reader half of the field encoding: the mirror of DeltaCompressor.DeltaCompress32BitField
        /// and DeltaCompress64BitField.
        /// </summary>
        private partial class DeltaUncompressor
        {
            /// <summary>
            /// A match bit copies the base value into toField. Otherwise the value follows in the
            /// encoding the writer used: Normal when forced (a forced Delta field in 32 bits).
            /// Returns true when a value was read.
            /// </summary>
            public unsafe bool DeltaCompress32BitField(
                BitStreamReader stream,
                DeltaEncodingType deltaEncodingType,
                int bits,
                int* fromField,
                int* toField,
                bool force)
            {
                // The flag bit is read even when force is set, so the read position always moves
                // past it.
                byte flag = 0;
                stream.SerializeByte(ref flag, 1);
                if (flag == match && !force)
                {
                    *toField = *fromField;
                    return false;
                }

                // Forcing turns every encoding into Normal, and a Delta field is then widened to a
                // full 32 bits. With bits = 8, a forced Delta field reads 32 bits rather than 8.
                DeltaEncodingType currentEncodingType = force ? DeltaEncodingType.Normal : deltaEncodingType;
                if (force && deltaEncodingType == DeltaEncodingType.Delta)
                {
                    bits = 32;
                }

                switch (currentEncodingType)
                {
                    case DeltaEncodingType.Normal:
                    {
                        int value = 0;
                        stream.SerializeInt(ref value, bits);
                        *toField = value;
                        break;
                    }
                    case DeltaEncodingType.Delta:
                        DeltaEncodeField(stream, bits, *fromField, toField);
                        break;
                    // Takes a fixed 18 bits, whatever bits says, and stores the float from
                    // UnQuantizeFloat in the field's four bytes.
                    case DeltaEncodingType.QuantizedFloat:
                    {
                        int value = 0;
                        stream.SerializeInt(ref value, 18);
                        *((float*)toField) = UnQuantizeFloat(value);
                        break;
                    }
                }
                return true;
            }

            public unsafe bool DeltaCompress64BitField(
                BitStreamReader stream,
                DeltaEncodingType deltaEncodingType,
                int bits,
                ulong* fromField,
                ulong* toField,
                bool force)
            {
                byte flag = 0;
                stream.SerializeByte(ref flag, 1);
                if (flag == match && !force)
                {
                    *toField = *fromField;
                    return false;
                }

                ulong value = 0;
                stream.SerializeUInt64(ref value, bits);
                *toField = value;
                return true;
            }
        }
    }
}

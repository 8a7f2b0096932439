/*
 * Holds a string and its UTF-8 bytes together: setting either property recomputes the other.
 * Writing the public fields directly skips that, which is why the reader assigns byteValue after
 * filling _byteValue.
 */
using System.Text;

namespace GameLogic.Utility
{
    public struct ByteString
    {
        public string _stringValue;
        public byte[] _byteValue;

        public string stringValue
        {
            get
            {
                return _stringValue;
            }
            set
            {
                _stringValue = value;
                _byteValue = Encoding.UTF8.GetBytes(value);
            }
        }

        public byte[] byteValue
        {
            get
            {
                return _byteValue;
            }
            set
            {
                _stringValue = Encoding.UTF8.GetString(value);
                _byteValue = value;
            }
        }
    }
}

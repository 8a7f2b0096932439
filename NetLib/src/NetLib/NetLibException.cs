/*
 * Exception that carries an integer error code. The enum overload stores the enum's value, so
 * InternalError is stored as 1.
 */
using System;

namespace NetLib
{
    public class NetLibException : Exception
    {
        public enum ErrorCode
        {
            InternalError = 1,
        }

        public NetLibException(ErrorCode code, string message) : this((int)code, message)
        {
        }

        public NetLibException(int code, string message) : base(message)
        {
            this.Code = code;
        }
        public int Code { get; private set; }
    }
}

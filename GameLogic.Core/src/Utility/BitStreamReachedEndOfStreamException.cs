/*
 * Exception type for a bit stream that has run out of data.
 */
using System;

namespace GameLogic.Utility
{
    public class BitStreamReachedEndOfStreamException : Exception
    {
        public BitStreamReachedEndOfStreamException()
        {
            
        }
    }
}

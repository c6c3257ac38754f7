/*
 * Thrown when a formatted file or signed byte array holds unexpected content or the input is
 * missing or too short.
 */
using System;

namespace BelsaBex.FileUtilities.Exceptions
{
    public class DecodeException : BelsaBexFileUtilitiesException
    {
        public DecodeException(string message) : base(message)
        {
        }

        public DecodeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public DecodeException()
        {
        }
    }
}

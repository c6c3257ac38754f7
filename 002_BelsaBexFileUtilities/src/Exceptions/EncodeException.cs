/*
 * Thrown when signing or encoding gets missing input, an unsupported key size, or data that cannot
 * be compressed.
 */
using System;

namespace BelsaBex.FileUtilities.Exceptions
{
    public class EncodeException : BelsaBexFileUtilitiesException
    {
        public EncodeException(string message) : base(message)
        {
        }

        public EncodeException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public EncodeException()
        {
        }
    }
}

/*
 * Reports a failed signature check or a missing key; the parameterless form supplies a default
 * message saying the signature was incorrect.
 */
using System;

namespace BelsaBex.FileUtilities.Exceptions
{
    public class SignatureException : BelsaBexFileUtilitiesException
    {
        public SignatureException(string message) : base(message)
        {
        }

        public SignatureException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public SignatureException() : this("Could not open file, signature was incorrect")
        {
        }
    }
}

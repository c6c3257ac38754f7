using System;

namespace BelsaBex.Nfc.OptistickSmart
{
    /// <summary>
    /// Raised when a record's payload cannot be decoded.
    /// </summary>
    public class DecodeNdefException : Exception
    {
        public DecodeNdefException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

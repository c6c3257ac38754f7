using System;

namespace BelsaBex.Ots
{
    /// <summary>
    /// A drive, file or record names a drive type that the drive definitions do not hold.
    /// </summary>
    public class UnknownDriveException : Exception
    {
        public UnknownDriveException()
        {
        }

        public UnknownDriveException(string message) : base(message)
        {
        }

        public UnknownDriveException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

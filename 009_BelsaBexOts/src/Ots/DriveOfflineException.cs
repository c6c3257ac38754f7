using System;

namespace BelsaBex.Ots
{
    /// <summary>
    /// A job that needs the drive online was asked of a drive that is offline.
    /// </summary>
    public class DriveOfflineException : Exception
    {
        public DriveOfflineException()
        {
        }

        public DriveOfflineException(string message) : base(message)
        {
        }

        public DriveOfflineException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}

using System;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// No drive answered at the address that was searched.
    /// </summary>
    public class DriveNotFoundException : Exception
    {
        public DriveNotFoundException()
        {
        }

        public DriveNotFoundException(string message) : base(message)
        {
        }
    }
}

using System;
using BelsaBex.Communications.Comms;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// Tells when a USB serial port (a drive's USB socket) comes and goes.
    /// </summary>
    public interface IUsbServices
    {
        event EventHandler<UsbSerialEventArgs> Inserted;

        event EventHandler<UsbSerialEventArgs> Removed;

        void StartListening();

        void StopListening();
    }
}

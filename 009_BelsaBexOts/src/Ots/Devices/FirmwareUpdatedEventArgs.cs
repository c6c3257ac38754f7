/*
 * Carries to its handlers the two paths a drive's firmware update used: the I/O image and the
 * power image.
 */
using System;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive's firmware has been programmed.
    /// </summary>
    public class FirmwareUpdatedEventArgs : EventArgs
    {
        public FirmwareUpdatedEventArgs(string ioFirmwarePath, string powerFirmwarePath)
        {
            IoFirmwarePath = ioFirmwarePath;
            PowerFirmwarePath = powerFirmwarePath;
        }

        public string IoFirmwarePath { get; }

        public string PowerFirmwarePath { get; }
    }
}

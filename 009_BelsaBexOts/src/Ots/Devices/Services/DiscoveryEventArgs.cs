using System;
using BelsaBex.Communications;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// A drive was found on a link.
    /// </summary>
    public class DriveDiscoveredEventArgs : EventArgs
    {
        public DriveDiscoveredEventArgs(IDrive drive)
        {
            Drive = drive;
        }

        public IDrive Drive { get; }
    }

    /// <summary>
    /// A drive answered whose type and version no definition holds.
    /// </summary>
    public class UnSupportedDriveFoundEventArgs : EventArgs
    {
        public UnSupportedDriveFoundEventArgs(ConnectionAddress address)
        {
            Address = address;
        }

        public ConnectionAddress Address { get; }
    }

    /// <summary>
    /// A link could not be opened or was lost during a search.
    /// </summary>
    public class ConnectionErrorEventArgs : EventArgs
    {
        public ConnectionErrorEventArgs(ConnectionAddress address, Exception exception)
        {
            Address = address;
            Exception = exception;
        }

        public ConnectionAddress Address { get; }

        public Exception Exception { get; }
    }

    /// <summary>
    /// An Ethernet option answered the search.
    /// </summary>
    public class EthernetModuleDiscoveredEventArgs : EventArgs
    {
        public EthernetModuleDiscoveredEventArgs(EthernetModule discoveredModule)
        {
            DiscoveredModule = discoveredModule;
        }

        public EthernetModule DiscoveredModule { get; }
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// In BelsaBex.Ots.Devices, where every 005 caller finds it (DeviceCloningViewModel imports no
    /// Devices.Services).
    /// Finds drives on serial, USB, Bluetooth and Ethernet links, and Ethernet options and BLE
    /// devices; what it finds is told by its events.
    /// </summary>
    public interface IDiscoveryService
    {
        event EventHandler<DriveDiscoveredEventArgs> DriveDiscovered;

        event EventHandler<UnSupportedDriveFoundEventArgs> UnSupportedDriveDiscovered;

        event EventHandler<ConnectionErrorEventArgs> ConnectionError;

        event EventHandler<EthernetModuleDiscoveredEventArgs> EthernetDeviceDiscovered;

        event EventHandler<BleDeviceDiscoveredEventArgs> BleDeviceDiscovered;

        /// <summary>
        /// Looks at drive addresses 1 to maxAddress on each link.
        /// </summary>
        Task DiscoverDrivesAsync(CancellationToken token, IEnumerable<ConnectionAddress> addresses, int maxAddress);

        /// <summary>
        /// Searches for Ethernet options from each of the computer's own addresses.
        /// </summary>
        Task DiscoverEthernetDeviceAsync(CancellationToken token, IEnumerable<string> localEndPoints);

        Task DiscoverBleDeviceAsync(TimeSpan timeout);

        /// <summary>
        /// The Ethernet option at an address, or null if none answers.
        /// </summary>
        Task<EthernetModule> GetEthernetDeviceInfoAsync(CancellationToken token, string clientIp, string moduleIp);

        /// <summary>
        /// The drive at one address of a link, or null if none answers.
        /// </summary>
        Task<IDrive> GetDriveAsync(CancellationToken token, ConnectionAddress address, int driveAddress);

        /// <summary>
        /// The drive behind a USB socket, at whatever address it has.
        /// </summary>
        Task<IDrive> GetDriveUsbAsync(CancellationToken token, ConnectionAddress address);
    }
}

/*
 * Finds devices to connect to. Ethernet devices are found through a new EthernetAdapter for each
 * search, with an ICMP ping fallback for a single known address. Bluetooth Low Energy devices are
 * found through the static search on BluetoothLowEnergyConnection. Devices are reported through
 * this object's DeviceDiscovered and BleDeviceDiscovered events as they arrive, and also returned
 * as a list when each search ends.
 */
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Discovery;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications
{
    public class CommsDeviceDiscoverer
    {
        /// <summary>
        /// Static and not used by searches; each search collects its own results.
        /// </summary>
        static List<EthernetDeviceInfo> DISCOVERED_DEVICES = new List<EthernetDeviceInfo>();

        public static BluetoothState BluetoothAdapterState => BluetoothLowEnergyConnection.BluetoothAdapterState;

        public string[] DiscoverLocalIpAddresses()
        {
            return EthernetAdapter.DiscoverLocalIpAddresses();
        }

        // Add IP address referer for fast search
        public async Task<IEnumerable<EthernetDeviceInfo>> SearchForEthernetDevices(string clientIpAddress, CancellationToken token, string ipAddressToFind = "")
        {
            // Filled from the adapter's event, which may fire on another thread, so every access
            // to the list is under a lock on it.
            List<EthernetDeviceInfo> discoveredDevices = new List<EthernetDeviceInfo>();
            EventHandler<EthernetDeviceDiscoveredEventArgs> onDeviceDiscovered = (sender, args) =>
            {
                lock (discoveredDevices)
                {
                    discoveredDevices.Add(args.DeviceDiscovered);
                }
                // The event is raised after the lock is released.
                DeviceDiscovered?.Invoke(this, args);
            };
            IEthernetStream discoveryEnetHelper = new EthernetAdapter()
            {
                ClientIp = clientIpAddress
            };
            discoveryEnetHelper.DeviceDiscovered += onDeviceDiscovered;
            await discoveryEnetHelper.DiscoverEthernetDevicesAsync(token, ipAddressToFind).ConfigureAwait(false);
            int foundCount;
            lock (discoveredDevices)
            {
                foundCount = discoveredDevices.Count;
            }
            // The ping fallback runs only when the adapter search found nothing and a target
            // address was given. A failure to parse either address or to ping is logged, and the
            // empty result is returned.
            if (foundCount <= 0)
            {
                try
                {
                    if (!String.IsNullOrWhiteSpace(ipAddressToFind))
                    {
                        EthernetDeviceInfo deviceFound = await DiscoverOldModules(IPAddress.Parse(clientIpAddress), ipAddressToFind).ConfigureAwait(false);
                        if (deviceFound != null)
                        {
                            lock (discoveredDevices)
                            {
                                discoveredDevices.Add(deviceFound);
                            }
                        }
                    }
                }
                catch
                {
                    BelsaBexCommunicationsLogger.LogTrace($"Failed to discover old ethernet module");
                }
            }
            // Detached after the search so this adapter no longer adds to the list. A copy is
            // returned, so callers never hold the list the handler writes to.
            discoveryEnetHelper.DeviceDiscovered -= onDeviceDiscovered;
            lock (discoveredDevices)
            {
                return new List<EthernetDeviceInfo>(discoveredDevices);
            }
        }

        /// <summary>
        /// Treats any host that answers one ping within 1000 ms (TTL 64, no fragmentation) as a
        /// device. It returns a record with only the two addresses and a fixed HardwareVersion
        /// filled in; every other field is empty or zero. Returns null for any status other than
        /// Success.
        /// </summary>
        async Task<EthernetDeviceInfo?> DiscoverOldModules(IPAddress clientIp, string ipAddressToFind)
        {
            PingOptions options = new PingOptions(64, true);
            using Ping pingSender = new Ping();
            // Create a buffer of data to be transmitted.
            byte[] buffer = Encoding.ASCII.GetBytes("caterpillar");
            // Wait 1 second for a reply.
            int timeout = 1000;
            PingReply reply = await pingSender.SendPingAsync(ipAddressToFind, timeout, buffer, options).ConfigureAwait(false);
            if (reply == null || reply.Status != IPStatus.Success)
            {
                return null;
            }
            return new EthernetDeviceInfo(IPAddress.Parse(ipAddressToFind), clientIp)
            {
                ProtocolVersion = 0,
                ConnectionUniqueIdentifier = String.Empty,
                ProductCode = string.Empty,
                BrandedCustomerName = string.Empty,
                Version = 0.0M,
                Revision = 0,
                Svn = 0,
                HardwareVersion = 1041,
                ModuleSerialNumber = string.Empty,
                MacAddress = string.Empty,
                BuildData = string.Empty,
                FieldbusName = string.Empty,
                FieldbusVersion = 0,
                FieldbusRevision = 0
            };
        }

        public event EventHandler<EthernetDeviceDiscoveredEventArgs>? DeviceDiscovered;

        void EthernetConnection_DeviceDiscovered(object? sender, EthernetDeviceDiscoveredEventArgs args)
        {
            DISCOVERED_DEVICES.Add(args.DeviceDiscovered);
            DeviceDiscovered?.Invoke(this, args);
        }


        public event EventHandler<BleDeviceDiscoveredEventArgs>? BleDeviceDiscovered;
        /// <summary>
        /// Subscribes to the static discovery event only for the duration of the search. Each hit
        /// is forwarded through BleDeviceDiscovered, and the search's own result is returned
        /// unchanged.
        /// </summary>
        public async Task<IEnumerable<BluetoothLeInformation>> SearchForBleDevicesAsync(int discoveryTimeout, string serialPort = null)
        {
            BluetoothLowEnergyConnection.BleDeviceDiscovered += BluetoothLowEnergyConnection_BleDeviceDiscovered;

            var result = await BluetoothLowEnergyConnection.SearchForBleDevicesAsync(discoveryTimeout, serialPort).ConfigureAwait(false);
            
            BluetoothLowEnergyConnection.BleDeviceDiscovered -= BluetoothLowEnergyConnection_BleDeviceDiscovered;
            
            return result;
        }

        private void BluetoothLowEnergyConnection_BleDeviceDiscovered(object? sender, BleDeviceDiscoveredEventArgs args)
        {
            BleDeviceDiscovered?.Invoke(this, args);
        }
    }
}

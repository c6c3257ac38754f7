/*
 * Describes an IP-connected device found during discovery and wraps it in event arguments.
 * Building the info looks up the IPv4 mask of the local adapter whose address equals the client
 * IP. When such an adapter exists, it compares the network parts of the client and module
 * addresses. The constructor that takes a discovery reply runs that subnet check first and then
 * copies the reply's identity and version fields. A separate internal event argument carries the
 * raw discovery reply together with the client IP.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using BelsaBex.Communications.Messages.EthernetWrapper.Commands;

namespace BelsaBex.Communications.Discovery
{
    /// <summary>
    /// Wraps a fully built EthernetDeviceInfo for event handlers.
    /// </summary>
    public class EthernetDeviceDiscoveredEventArgs : EventArgs
    {
        public EthernetDeviceInfo DeviceDiscovered { get; }

        public EthernetDeviceDiscoveredEventArgs(EthernetDeviceInfo deviceDiscovered)
        {
            this.DeviceDiscovered = deviceDiscovered;
        }
    }

    /// <summary>
    /// Provides information on a IP Connected device.
    /// This can be a dongle or a module/embedded device.
    /// </summary>
    public sealed class EthernetDeviceInfo
    {
        internal EthernetDeviceInfo(IPAddress moduleIp, IPAddress clientIp)
        {
            this.LocalIpAddress = clientIp;
            this.ModuleIpAddress = moduleIp;

            var mask = GetSubnetMask(clientIp);

            // When no local adapter owns the client IP, the mask is null, the subnet comparison is
            // skipped and IsLocalAndModuleIpOnSameSubnet stays false.
            if (mask != null)
            {
                this.IsLocalAndModuleIpOnSameSubnet = AreAddressesOnSameSubnet(clientIp, moduleIp, mask);
            }
        }

        /// <summary>
        /// Chains to the address constructor, so the subnet flag is set before the discovery fields
        /// are copied. discoveryData must be non-null because its module IP is read in the chained
        /// call.
        /// </summary>
        internal EthernetDeviceInfo(Cmd0001DiscoveryReceive discoveryData, IPAddress clientIp)
            : this(discoveryData.ModuleIpAddress, clientIp)
        {
            this.InitialiseFromDiscoveryData(discoveryData);
        }

        private void InitialiseFromDiscoveryData(Cmd0001DiscoveryReceive discoveryData)
        {
            this.ProtocolVersion = discoveryData.ProtocolVersion;
            this.ConnectionUniqueIdentifier = discoveryData.ConnectionUniqueIdentifier;
            this.ProductCode = discoveryData.ProductCode;
            this.BrandedCustomerName = discoveryData.BrandedCustomerName;
            this.Version = discoveryData.Version;
            this.Revision = discoveryData.Revision;
            this.Svn = discoveryData.Svn;
            this.HardwareVersion = discoveryData.HardwareVersion;
            this.ModuleSerialNumber = discoveryData.ModuleSerialNumber;
            this.MacAddress = discoveryData.MacAddress;
            this.BuildData = discoveryData.BuildData;
            this.FieldbusName = discoveryData.FieldbusName;
            this.FieldbusVersion = discoveryData.FieldbusVersion;
            this.FieldbusRevision = discoveryData.FieldbusRevision;
        }

        /// <summary>
        /// A value of -1 or an empty string marks a field that no discovery reply has filled.
        /// </summary>
        public int ProtocolVersion { get; set; } = -1;

        public string ConnectionUniqueIdentifier { get; set; } = string.Empty;

        public string ProductCode { get; set; } = string.Empty;

        public string BrandedCustomerName { get; set; } = string.Empty;

        public decimal Version { get; set; }

        public int Revision { get; set; }

        public int Svn { get; set; } = -1;

        public int HardwareVersion { get; set; } = -1;

        public string ModuleSerialNumber { get; set; } = string.Empty;

        public string MacAddress { get; set; } = string.Empty;

        public string BuildData { get; set; } = string.Empty;

        public string FieldbusName { get; set; } = string.Empty;

        public int FieldbusVersion { get; set; } = -1;

        public int FieldbusRevision { get; set; } = -1;

        public IPAddress ModuleIpAddress { get; set; }

        public IPAddress LocalIpAddress { get; set; }

        public bool RequiresUserNameAndPasswordToUpdate
        {
            // Protocol version 2 and above require credentials; version 1 and the default of -1 do
            // not.
            get { return this.ProtocolVersion > 1; }
        }

        public bool IsLocalAndModuleIpOnSameSubnet { get; set; }

        private static bool AreAddressesOnSameSubnet(IPAddress address1, IPAddress address2, IPAddress subnetMask)
        {
            var networkAddress1 = GetNetworkAddress(address1, subnetMask);
            var networkAddress2 = GetNetworkAddress(address2, subnetMask);

            return networkAddress1.Equals(networkAddress2);
        }

        /// <summary>
        /// Scans the unicast addresses of every interface, looking only at IPv4 ones, and returns
        /// the mask of the first address equal to the given one. It returns null when none match,
        /// so an IPv6 client address never gets a mask.
        /// </summary>
        private static IPAddress GetSubnetMask(IPAddress address)
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (UnicastIPAddressInformation unicastIPAddressInformation in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (unicastIPAddressInformation.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                    {
                        if (address.Equals(unicastIPAddressInformation.Address))
                        {
                            return unicastIPAddressInformation.IPv4Mask;
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// ANDs the address with the mask byte by byte. Throws when either argument is null, or
        /// when their byte lengths differ, such as an IPv6 address with an IPv4 mask.
        /// </summary>
        private static IPAddress GetNetworkAddress(IPAddress address, IPAddress subnetMask)
        {
            if (address == null)
            {
                throw new ArgumentNullException(nameof(address), "IP address cannot be null.");
            }

            if (subnetMask == null)
            {
                throw new ArgumentNullException(nameof(subnetMask), "Subnet mask cannot be null.");
            }

            byte[] addressBytes = address.GetAddressBytes();
            byte[] subnetMaskBytes = subnetMask.GetAddressBytes();

            if (addressBytes.Length != subnetMaskBytes.Length)
            {
                throw new ArgumentException("Lengths of IP address and subnet mask do not match.");
            }

            byte[] networkAddressBytes = new byte[addressBytes.Length];

            for (int i = 0; i < networkAddressBytes.Length; i++)
            {
                networkAddressBytes[i] = (byte)(addressBytes[i] & subnetMaskBytes[i]);
            }

            return new IPAddress(networkAddressBytes);
        }
    }

    /// <summary>
    /// Carries the raw discovery reply and the client IP it belongs to, the same pair that the
    /// discovery-reply constructor of EthernetDeviceInfo consumes.
    /// </summary>
    internal class EthernetModuleDiscoveredEventArgs : EventArgs
    {
        public EthernetModuleDiscoveredEventArgs(Cmd0001DiscoveryReceive discoveryData, IPAddress clientIp)
        {
            DiscoveryData = discoveryData;
            ClientIp = clientIp;
        }

        public Cmd0001DiscoveryReceive DiscoveryData { get; }

        public IPAddress ClientIp { get; }
    }
}

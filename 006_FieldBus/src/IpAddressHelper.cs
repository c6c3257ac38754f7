/*
 * Static helpers that parse dotted IPv4 text, check that a subnet mask has contiguous one bits,
 * turn a mask into a prefix length or a usable-host count, and decide whether a module address, a
 * network card address and a gateway share one subnet. The string helpers parse and validate the
 * mask before counting its bits, because counting only gives a prefix length for a contiguous
 * mask. ValidateIpSettings chains the mask check with the private subnet comparison, which works
 * on the uint form produced by ToUInt.
 */
using System;
using System.Linq;
using System.Net;

namespace FieldBus
{
    public static class IpAddressHelper
    {

        public static IpAddressValidationEnum ParseIpAddress(string ipString, out IPAddress ipAddress)
        {
            ipAddress = null;
            if (string.IsNullOrEmpty(ipString))
            {
                return IpAddressValidationEnum.InvalidIpAddress;
            }
            // IPAddress.TryParse alone also accepts shortened forms such as a single number, so
            // the text must first contain exactly three dots. When the dot count fails, ipAddress
            // keeps the null set above, and empty or null text is InvalidIpAddress.
            if (ipString.Count(c => c == '.') == 3 && IPAddress.TryParse(ipString, out ipAddress))
            {
                return (IpAddressValidationEnum.Valid);
            }
            return (IpAddressValidationEnum.InvalidIpAddress);
        }

        public static IpAddressValidationEnum ValidateSubnetMask(IPAddress subnetMask)
        {
            // Only 4-byte masks are judged, so a 16-byte IPv6 mask is InvalidSubnetMask.
            var maskBytes = subnetMask.GetAddressBytes();
            if (maskBytes.Length != 4)
            {
                return (IpAddressValidationEnum.InvalidSubnetMask);
            }
            var mask = BitConverter.ToInt32(maskBytes, 0);
            // BitConverter reads in machine byte order and NetworkToHostOrder undoes that, so the
            // first mask octet ends up in the high bits on any platform.
            mask = IPAddress.NetworkToHostOrder(mask);

            var inverseMask = (uint)(mask ^ -1);
            var inverseMaskPlusOne = inverseMask + 1;
            var nonContiguousBits = inverseMaskPlusOne & inverseMask;
            return (nonContiguousBits == 0 ? IpAddressValidationEnum.Valid : IpAddressValidationEnum.InvalidSubnetMask);
        }

        public static string ConvertSubnetMaskToBitMask(string subnetMask)
        {
            var validationResult = ParseIpAddress(subnetMask, out var subnetMaskAddress);
            if (validationResult != IpAddressValidationEnum.Valid)
            {
                // Unparseable text or a non-contiguous mask yields an empty string rather than a
                // prefix.
                return string.Empty;
            }
            validationResult = ValidateSubnetMask(subnetMaskAddress);
            if (validationResult != IpAddressValidationEnum.Valid)
            {
                return string.Empty;
            }
            var numberOfBits = GetTotalBitsFromSubnet(subnetMaskAddress);
            // bitmask format: /32
            return $"/{numberOfBits}";
        }

        private static int GetTotalBitsFromSubnet(IPAddress subnetMaskAddress)
        {
            var totalBits = 0;
            // Counts the set bits of each decimal octet. This equals the prefix length only
            // because callers have already rejected non-contiguous masks.
            var subnets = subnetMaskAddress.ToString().Split('.');
            foreach (var subnet in subnets)
            {
                var number = byte.Parse(subnet);
                while (number != 0)
                {
                    totalBits += number & 1;
                    number >>= 1;
                }
            }
            return (totalBits);
        }

        public static uint MaxNumberOfUsableHostsOnSubnet(string subnetMask)
        {
            var validationResult = ParseIpAddress(subnetMask, out var subnetMaskAddress);
            if (validationResult != IpAddressValidationEnum.Valid)
            {
                return 0;
            }
            validationResult = ValidateSubnetMask(subnetMaskAddress);
            if (validationResult != IpAddressValidationEnum.Valid)
            {
                return 0;
            }
            var numberOfBits = GetTotalBitsFromSubnet(subnetMaskAddress);
            // A /32 must return before the shift, because C# masks a uint shift count to five bits
            // and uint.MaxValue >> 32 would shift by zero.
            if (numberOfBits == 32)
            {
                return (0);     // single host only
            }
            var maxHosts = uint.MaxValue >> numberOfBits;
            return (maxHosts != 0 ? maxHosts - 1 : 0);
        }


        public static IpAddressValidationEnum ValidateIpSettings(IPAddress networkCardIpAddress, IPAddress moduleIpAddress, IPAddress gatewayIpAddress, IPAddress subnetMask)
        {
            // The all-zero module address is rejected before the mask is looked at. An invalid
            // mask then returns InvalidSubnetMask without any subnet comparison.
            if (moduleIpAddress.ToString() == "0.0.0.0")
            {
                return IpAddressValidationEnum.InvalidIpAddress;
            }
            var validationResult = ValidateSubnetMask(subnetMask);
            if (validationResult == IpAddressValidationEnum.Valid)
            {
                validationResult = IsAddressOnSubnet(networkCardIpAddress, moduleIpAddress, gatewayIpAddress, subnetMask);
            }
            return (validationResult);
        }

        private static IpAddressValidationEnum IsAddressOnSubnet(IPAddress networkCardIpAddress, IPAddress moduleIpAddress, IPAddress gatewayIpAddress, IPAddress subnetMask)
        {
            try
            {
                // Every operand goes through the same ToUInt byte layout, so the AND comparisons
                // below match octet by octet whatever the machine byte order. A null address
                // throws on conversion and ends in the catch as InvalidIpAddress.
                var addressA = networkCardIpAddress.ToUInt();
                var addressB = moduleIpAddress.ToUInt();
                var addressGateway = gatewayIpAddress.ToUInt();
                var maskAddress = subnetMask.ToUInt();

                if (GetAddressReservedStatus(addressB) != ReservedStatus.Ok)
                {
                    return IpAddressValidationEnum.InvalidIpAddress;
                }

                bool ok;
                // A zero gateway means none is set, so only the card and module networks are
                // compared. Otherwise the gateway must also pass the reserved check and share
                // their network.
                if (addressGateway == 0)
                {
                    ok = ((addressA & maskAddress) == (addressB & maskAddress));
                }
                else
                {
                    if (GetAddressReservedStatus(addressGateway) != ReservedStatus.Ok)
                    {
                        return IpAddressValidationEnum.InvalidIpAddress;
                    }
                    ok = ((addressA & maskAddress) == (addressB & maskAddress)) &&
                         ((addressGateway & maskAddress) == (addressB & maskAddress)) &&
                         ((addressA & maskAddress) == (addressGateway & maskAddress));
                }
                if (!ok)
                {
                    return IpAddressValidationEnum.WrongSubnet;
                }

                var sameHost = ((addressB & ~maskAddress) == (addressA & ~maskAddress));
                if (sameHost)
                {
                    return IpAddressValidationEnum.ModuleAndNetworkCardIpMatch;
                }
            }
            catch (Exception)
            {
                LoggingManager.LogDebug("Invalid IP addresses");
                return (IpAddressValidationEnum.InvalidIpAddress);
            }
            return (IpAddressValidationEnum.Valid);
        }

        private static ReservedStatus GetAddressReservedStatus(uint address)
        {
            ReservedStatus addr;
            // Works on the raw uint from ToUInt. A zero top byte is Reserved and an all-ones top
            // byte is BroadCast; otherwise a zero low byte gives IsNetwork. Only Ok passes
            // IsAddressOnSubnet.
            switch (address & 0xFF000000)
            {
                case 0:
                    addr = ReservedStatus.Reserved;
                    break;
                case 0xFF000000:
                    addr = ReservedStatus.BroadCast;
                    break;
                default:
                    addr = ((address & 0xFF) == 0 ? ReservedStatus.IsNetwork : ReservedStatus.Ok);
                    break;
            }
            return addr;
        }
        public static ReservedStatus GetAddressReservedStatus(IPAddress address)
        {
            return GetAddressReservedStatus(address.ToUInt());
        }

        /// <summary>
        /// Reads the address bytes in machine byte order, without the NetworkToHostOrder step used
        /// in ValidateSubnetMask. IsAddressOnSubnet, GetAddressReservedStatus and
        /// CheckWebPageAvailable only mask, compare or zero-test the result.
        /// </summary>
        public static uint ToUInt(this IPAddress addr)
        {
            return (BitConverter.ToUInt32(addr.GetAddressBytes(), 0));
        }
    }
}

/*
 * Builds the request that writes an interface's TCP/IP settings as one attribute. The public
 * CreateDataBytes turns a module's address strings into IPAddress values, and the private overload
 * packs them into a flat byte array. That array is then handed to the constructor, which passes it
 * to the base class with three fixed values. An address string that IPAddress.Parse rejects throws
 * before any bytes are built.
 */
using FieldBus.EIP.Enums;
using FieldBus.Modules;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace FieldBus.EIP
{
    internal class SetTcpSettings : SetSingleAttribute
    {
        public SetTcpSettings(uint sessionHandle, byte[] tcpSettingsBytes) : base(sessionHandle, 0xF5, 1, 5, tcpSettingsBytes)
        {
        }


        private static byte[] ConvertIpAddressToBytes(IPAddress ipAddress)
        {
            var bytes = ipAddress.ToString().Split('.');
            var ipBytes = new byte[bytes.Length];
            for (var i = 0; i < bytes.Length; i++)
            {
                var byteString = bytes[i];
                ipBytes[i] = byte.Parse(byteString);
            }
            // Reversal puts the last octet first; dropping it would send every address in the
            // opposite byte order.
            var byteArray = ipBytes.Reverse().ToArray();
            return byteArray;
        }

        public static byte[] CreateDataBytes(EthernetIPModule newModuleSettings)
        {
            return CreateDataBytes(IPAddress.Parse(newModuleSettings.IpAddress),
                IPAddress.Parse(newModuleSettings.SubnetMask),
                IPAddress.Parse(newModuleSettings.Gateway),
                IPAddress.Parse(newModuleSettings.Dns1),
                IPAddress.Parse(newModuleSettings.Dns2),
                newModuleSettings.DomainName);
        }

        private static byte[] CreateDataBytes(IPAddress ip, IPAddress subnetMask, IPAddress gateway, IPAddress dns1, IPAddress dns2, string domainName)
        {
            var list = new List<byte>();
            list.AddRange(ConvertIpAddressToBytes(ip));
            list.AddRange(ConvertIpAddressToBytes(subnetMask));
            list.AddRange(ConvertIpAddressToBytes(gateway));
            list.AddRange(ConvertIpAddressToBytes(dns1));
            list.AddRange(ConvertIpAddressToBytes(dns2));
            // Layout is five 4-byte addresses (20 bytes), a length byte, a zero byte, then the
            // name; "plant" gives 20 + 2 + 5 + 1 pad = 28 bytes.
            byte domainLength = 0;
            var domainBytes = new List<byte>();
            if (!string.IsNullOrEmpty(domainName))
            {
                // The length counts the name's characters only, never the pad byte; a null or
                // empty name leaves it 0 and adds no name bytes, giving 22 bytes.
                domainLength = (byte)domainName.Length;
                domainBytes.AddRange(Encoding.ASCII.GetBytes(domainName));

                // add a 0 if needed to make the list even length
                if (domainBytes.Count % 2 != 0)
                    domainBytes.Add(0);
            }
            // add the domain name length and an empty byte
            list.AddRange(new byte[] { domainLength, 0 });

            // add the domain name bytes
            list.AddRange(domainBytes);
            return list.ToArray();
        }
    }
}

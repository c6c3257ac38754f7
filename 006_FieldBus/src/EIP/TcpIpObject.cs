namespace FieldBus.EIP
{
    using System;
    using System.Buffers.Binary;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text;
    using FieldBus.EIP.Enums;

    /// <summary>
    /// TCP/IP interface object (class 0xF5) attribute 6, the host name.
    /// </summary>
    internal class GetHostName : GetSingleAttribute
    {
        public GetHostName(uint sessionHandle) : base(sessionHandle, 0xF5, 1, 6)
        {
        }
    }

    /// <summary>
    /// The host name as a CIP STRING: a two-byte length, then the characters.
    /// </summary>
    internal class GetHostNameResponse : GetSingleAttributeResponse
    {
        public GetHostNameResponse(byte[] responseBytes) : base(responseBytes)
        {
            HostName = CipString.Read(AttributeData, 0);
        }

        public string HostName { get; }
    }

    /// <summary>
    /// Writes the host name, attribute 6 of the TCP/IP interface object.
    /// </summary>
    internal class SetHostName : SetSingleAttribute
    {
        public SetHostName(uint sessionHandle, byte[] hostNameBytes) : base(sessionHandle, 0xF5, 1, 6, hostNameBytes)
        {
        }

        public static byte[] GetDataBytesFromHostName(string hostName)
        {
            return CipString.Write(hostName);
        }
    }

    /// <summary>
    /// Attribute 5 of the TCP/IP interface object, the interface configuration.
    /// </summary>
    internal class GetTcpSettings : GetSingleAttribute
    {
        public GetTcpSettings(uint sessionHandle) : base(sessionHandle, 0xF5, 1, 5)
        {
        }
    }

    /// <summary>
    /// Same layout as SetTcpSettings writes: address (not read here), mask, gateway and two name servers as
    /// little-endian UDINTs, then the domain name as a CIP STRING.
    /// </summary>
    internal class GetTcpSettingsResponse : GetSingleAttributeResponse
    {
        public GetTcpSettingsResponse(byte[] responseBytes) : base(responseBytes)
        {
            SubnetMask = ReadAddress(4);
            Gateway = ReadAddress(8);
            Dns1 = ReadAddress(12);
            Dns2 = ReadAddress(16);
            DomainName = CipString.Read(AttributeData, 20);
        }

        public IPAddress SubnetMask { get; }

        public IPAddress Gateway { get; }

        public IPAddress Dns1 { get; }

        public IPAddress Dns2 { get; }

        public string DomainName { get; }

        private IPAddress ReadAddress(int offset)
        {
            return new IPAddress(AttributeData.Skip(offset).Take(4).Reverse().ToArray());
        }
    }

    /// <summary>
    /// Attribute 3 of the TCP/IP interface object, the configuration control word.
    /// </summary>
    internal class GetConfigurationControl : GetSingleAttribute
    {
        public GetConfigurationControl(uint sessionHandle) : base(sessionHandle, 0xF5, 1, 3)
        {
        }
    }

    /// <summary>
    /// Bits 0 to 3 of the control word give how the address is obtained, bit 4 whether DNS is
    /// enabled.
    /// </summary>
    internal class GetConfigurationControlResponse : GetSingleAttributeResponse
    {
        public GetConfigurationControlResponse(byte[] responseBytes) : base(responseBytes)
        {
            var control = BinaryPrimitives.ReadUInt32LittleEndian(AttributeData);
            var method = (int)(control & 0x0F);
            ConfigurationMethod = Enum.IsDefined(typeof(ConfigurationMethodEnum), method)
                ? (ConfigurationMethodEnum)method
                : ConfigurationMethodEnum.Unknown;
            IsDnsEnabled = (control & 0x10) != 0;
        }

        public ConfigurationMethodEnum ConfigurationMethod { get; }

        public bool IsDnsEnabled { get; }
    }

    /// <summary>
    /// Writes the configuration control word.
    /// </summary>
    internal class SetConfigurationControl : SetSingleAttribute
    {
        public SetConfigurationControl(uint sessionHandle, byte[] configurationBytes) : base(sessionHandle, 0xF5, 1, 3, configurationBytes)
        {
        }

        public static byte[] GetDataBytesFromConfiguration(ConfigurationMethodEnum configurationMethod, bool dnsEnabled)
        {
            var bytes = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(bytes, ((uint)configurationMethod & 0x0F) | (dnsEnabled ? 0x10u : 0));
            return bytes;
        }
    }

    /// <summary>
    /// Ethernet link object (class 0xF6) attribute 3, the physical address.
    /// </summary>
    internal class GetMacAddress : GetSingleAttribute
    {
        public GetMacAddress(uint sessionHandle) : base(sessionHandle, 0xF6, 1, 3)
        {
        }
    }

    /// <summary>
    /// The six address bytes as upper-case hex pairs joined by dashes, the form HICP reports, so
    /// the same module found both ways has the same MAC text.
    /// </summary>
    internal class GetMacAddressResponse : GetSingleAttributeResponse
    {
        public GetMacAddressResponse(byte[] responseBytes) : base(responseBytes)
        {
            MacAddress = string.Join("-", AttributeData.Take(6).Select(b => b.ToString("X2")));
        }

        public string MacAddress { get; }
    }

    /// <summary>
    /// CIP STRING: a little-endian two-byte length, the ASCII characters, and a pad byte when the
    /// length is odd.
    /// </summary>
    internal static class CipString
    {
        public static string Read(byte[] data, int offset)
        {
            int length = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(offset));
            return Encoding.ASCII.GetString(data, offset + 2, Math.Min(length, data.Length - offset - 2));
        }

        public static byte[] Write(string text)
        {
            var chars = Encoding.ASCII.GetBytes(text ?? string.Empty);
            var bytes = new List<byte> { (byte)chars.Length, (byte)(chars.Length >> 8) };
            bytes.AddRange(chars);
            if (chars.Length % 2 != 0)
            {
                bytes.Add(0);
            }

            return bytes.ToArray();
        }
    }
}

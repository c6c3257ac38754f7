// Stands in for a fieldbus Ethernet module: the state it answers from, which configuration requests change.
using System.Net;

namespace FieldBusModule;

public class ModuleSettings
{
    /// <summary>Answers the binary secured protocol (SHICP) instead of the text one (HICP).</summary>
    public bool Secure { get; set; }
    public string MacAddress { get; set; } = "02-30-11-0A-BC-01";
    /// <summary>The address the module reports; the address it is run on when left null.</summary>
    public IPAddress IpAddress { get; set; }
    public IPAddress SubnetMask { get; set; } = IPAddress.Parse("255.255.255.0");
    public IPAddress Gateway { get; set; } = IPAddress.Any;
    public IPAddress Dns1 { get; set; } = IPAddress.Any;
    public IPAddress Dns2 { get; set; } = IPAddress.Any;
    public string HostName { get; set; } = "module";
    public string DomainName { get; set; } = "";
    public bool Dhcp { get; set; }
    public bool DnsEnabled { get; set; }
    /// <summary>Empty when the module has no password.</summary>
    public string Password { get; set; } = "";
    public int MaxHostNameLength { get; set; } = 63;
    public int MaxPasswordLength { get; set; } = 32;
    public string ProtocolVersion { get; set; } = "1.10";
    public string ModuleVersion { get; set; } = "2.3";
    public string ModuleType { get; set; } = "EtherNet/IP";

    // EtherNet/IP identity
    public ushort VendorId { get; set; } = 0x005A;
    public ushort DeviceType { get; set; } = 12;
    public ushort ProductCode { get; set; } = 1;
    public Version Revision { get; set; } = new(2, 3);
    public uint SerialNumber { get; set; } = 0x00A1B2C3;
    public string ProductName { get; set; } = "Fieldbus module";
    public byte State { get; set; } = 3;

    /// <summary>Modbus device identification objects 0 to 6.</summary>
    public string[] ModbusIdentification { get; set; } = { "Module maker", "FM-1", "2.3", "http://localhost/", "Fieldbus module", "FM-1 Modbus", "Gateway" };

    /// <summary>Assembly (0x04) and parameter (0x0F) object attributes, keyed by class, instance and attribute.</summary>
    public Dictionary<(ushort Class, ushort Instance, ushort Attribute), byte[]> Attributes { get; } = new()
    {
        [(0x04, 0, 2)] = U16(150),
        [(0x04, 100, 3)] = new byte[] { 1, 2, 3, 4 },
        [(0x04, 100, 4)] = U16(4),
        [(0x0F, 0, 2)] = U16(1),
        [(0x0F, 1, 1)] = U16(750),
        [(0x0F, 1, 2)] = new byte[] { 0 },
        [(0x0F, 1, 3)] = Array.Empty<byte>(),
        [(0x0F, 1, 4)] = U16(0),
        [(0x0F, 1, 5)] = new byte[] { 0xC7 },
        [(0x0F, 1, 6)] = new byte[] { 2 },
        [(0x0F, 1, 7)] = ShortString("Speed"),
        [(0x0F, 1, 8)] = ShortString("rpm"),
        [(0x0F, 1, 9)] = ShortString("Motor speed"),
        [(0x0F, 1, 10)] = U16(0),
        [(0x0F, 1, 11)] = U16(1500),
        [(0x0F, 1, 12)] = U16(750),
        [(0x0F, 1, 21)] = new byte[] { 0 },
    };

    public int WinkCount { get; set; }
    public int RebootCount { get; set; }

    internal static byte[] U16(int value) => new[] { (byte)value, (byte)(value >> 8) };
    private static byte[] ShortString(string text) => new[] { (byte)text.Length }.Concat(System.Text.Encoding.ASCII.GetBytes(text)).ToArray();
}

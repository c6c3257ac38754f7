/*
 * Parses a binary SHICP scan reply. ShicpEncapsulation separates the 18-byte header from the
 * payload, and the sender's MAC address is formatted from that header. ShicpPayload then splits
 * the payload into id/length/data items. Each item id from 0 to 12 fills one property, and any
 * other id is ignored. IsDataValid records only whether at least one item was decoded.
 */
namespace FieldBus.Torrelio.SHICP;

using System;
using System.Net;
using System.Text;

internal class ModuleScanResponse : ScanResponse
{
    /// <summary>
    /// </summary>
    /// <param name="messageBytes"></param>
    public ModuleScanResponse(byte[] messageBytes)
        : base(messageBytes)
    {
        var encapsulation = new ShicpEncapsulation(messageBytes);
        // X2 gives uppercase two-digit hex, so source bytes 02 00 00 0A 1B 2C become
        // "02-00-00-0A-1B-2C".
        MacAddress = $"{encapsulation.SourceMacAddressBytes[0]:X2}-" +
                     $"{encapsulation.SourceMacAddressBytes[1]:X2}-" +
                     $"{encapsulation.SourceMacAddressBytes[2]:X2}-" +
                     $"{encapsulation.SourceMacAddressBytes[3]:X2}-" +
                     $"{encapsulation.SourceMacAddressBytes[4]:X2}-" +
                     $"{encapsulation.SourceMacAddressBytes[5]:X2}";
        var payload = new ShicpPayload(encapsulation.PayloadBytes);
        IsDataValid = payload.Items.Count > 0;

        foreach (var item in payload.Items)
        {
            switch (item.Id)
            {
                // IsPasswordEnabled
                case 0:
                    // Boolean items read only the first data byte and treat only 0x01 as true. An
                    // item with empty data would throw here, since nothing catches it.
                    IsPasswordEnabled = item.Data[0] == 0x01;
                    break;

                // ModuleVersion
                case 1:
                    ModuleVersion = new Version(Encoding.ASCII.GetString(item.Data));
                    break;

                // ModuleType
                case 2:
                    FieldBusModuleType = Encoding.ASCII.GetString(item.Data);
                    break;

                // Flags
                case 3:
                    // The module counts as winkable if any flag byte equals 0x03. The inner break
                    // leaves only the byte loop, not the switch.
                    foreach (var flagByte in item.Data)
                    {
                        if (flagByte == 0x03)
                        {
                            IsWinkable = true;
                            break;
                        }
                    }

                    break;

                // IP Address
                case 4:
                    IpAddress = GetIpAddress(item.Data);
                    break;

                // Subnet Mask
                case 5:
                    SubnetMask = GetIpAddress(item.Data);
                    break;

                // Gateway
                case 6:
                    Gateway = GetIpAddress(item.Data);
                    break;

                // DNS1
                case 7:
                    Dns1 = GetIpAddress(item.Data);
                    break;

                // DNS2
                case 8:
                    Dns2 = GetIpAddress(item.Data);
                    break;

                // IsDHCPEnabled
                case 9:
                    IsDHCPEnabled = item.Data[0] == 0x01;
                    break;

                // HostName
                case 10:
                    HostName = Encoding.ASCII.GetString(item.Data);
                    break;

                // MaxHostNameLength
                case 11:
                    // Both length limits come from a single byte, so they range from 0 to 255.
                    HostNameMaxLength = item.Data[0];
                    break;

                // MaxPassword Length
                case 12:
                    PasswordMaxLength = item.Data[0];
                    break;
            }
        }
    }

    public int HostNameMaxLength { get; }

    public int PasswordMaxLength { get; }

    public bool IsWinkable { get; }

    private IPAddress GetIpAddress(byte[] addressBytes)
    {
        // Address bytes arrive least significant first and are reversed, matching the order the
        // SHICP ModuleConfiguration writes. For example, bytes 10 01 A8 C0 give 192.168.1.16.
        return IPAddress.Parse($"{addressBytes[3]}.{addressBytes[2]}.{addressBytes[1]}.{addressBytes[0]}");
    }
}

/*
 * Holds a device's ID code, branding code and attribute values, and classifies the device as a
 * drive, an option or unknown from its ID code.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Discovery;

public class DeviceInformation(
    ushort idCode,
    int brandingCode,
    Dictionary<IdentityAttributes, ValueWithStatus> attributes)
{
    public ushort IdCode { get; } = idCode;

    public int BrandingCode { get; } = brandingCode;

    public DeviceType Type => GetTypeFromId();

    public Dictionary<IdentityAttributes, ValueWithStatus> Attributes { get; } = attributes;

    private DeviceType GetTypeFromId()
    {
        // Bits 8 to 11 of the ID code select the type, so 0x0123 gives 1, an option.
        int holder = (IdCode & 0x0F00) >> 8;

        return holder switch
        {
            0 => DeviceType.Drive,
            1 => DeviceType.Option,
            _ => DeviceType.Unknown,
        };
    }
}

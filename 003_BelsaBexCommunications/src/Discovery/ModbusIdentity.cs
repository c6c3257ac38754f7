/*
 * Holds the text fields of a Modbus device identification, from vendor name to user application
 * name. Each starts empty, and only code in this assembly can set it.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Discovery;

public class ModbusIdentity
{
    public string VendorName { get; internal set; } = string.Empty;

    public string ProductCode { get; internal set; } = string.Empty;

    public string MajorMinorRevision { get; internal set; } = string.Empty;

    public string VendorUrl { get; internal set; } = string.Empty;

    public string ProductName { get; internal set; } = string.Empty;

    public string ModelName { get; internal set; } = string.Empty;

    public string UserApplicationName { get; internal set; } = string.Empty;
}

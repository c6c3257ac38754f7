namespace BelsaBex.Communications.Option.Generation_2;

/// <summary>
/// Class that contains information about the version of the Bluetooth chip running on a device
/// </summary>
public class BleChipVersionInfo
{
    /// <summary>
    /// Firmware version installed on the Bluetooth chip
    /// </summary>
    public Version? ChipVersion { get; set; }

    /// <summary>
    /// Raw firmware version installed on the Bluetooth chip
    /// </summary>
    public string? ChipInfo { get; set; }
}

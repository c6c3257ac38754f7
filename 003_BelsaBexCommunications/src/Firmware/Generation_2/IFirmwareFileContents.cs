namespace BelsaBex.Communications.Firmware.Generation_2;

/// <summary>
/// The contents of a Gen2 drive firmware file, I/O or power stage.
/// </summary>
public interface IFirmwareFileContents
{
    /// <summary>
    /// Gets the file's checksum.
    /// </summary>
    string CheckSum { get; }

    /// <summary>
    /// Gets the firmware version the file holds.
    /// </summary>
    decimal FileNewVersion { get; }
}

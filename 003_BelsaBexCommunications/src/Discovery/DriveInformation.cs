using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Discovery;

/// <summary>
/// Provides additional information we know on the drive,
/// also used for Universal Connection Scripting
/// </summary>
public class DriveInformation
{
    /// <summary>
    /// Gets/sets the drive type
    /// </summary>
    public OptiDriveType DriveType { get; set; }

    /// <summary>
    /// Gets/sets the Id Code of the drive
    /// </summary>
    public int IdCode { get; set; }

    /// <summary>
    /// Gets/sets the drive mode
    /// </summary>
    public DriveMode Mode { get; set; }

    /// <summary>
    /// Gets/sets the rating code of the drive
    /// </summary>
    public int RatingCode { get; set; }

    /// <summary>
    /// Gets/sets the rating power of the drive
    /// </summary>
    public decimal PowerRating { get; set; }

    /// <summary>
    /// Gets/sets the IO Firmware Version of the drive
    /// </summary>
    public decimal IoFirmwareVersion { get; set; }

    /// <summary>
    /// Gets/sets the PS Firmware Version of the drive
    /// </summary>
    public decimal PsFirmwareVersion { get; set; }

    /// <summary>
    /// Gets/sets the IO checksum of the drive
    /// </summary>
    public int IoChecksum { get; set; }

    /// <summary>
    /// Gets/sets the PS checksum of the drive
    /// </summary>
    public int PsChecksum { get; set; }

    /// <summary>
    /// Gets/sets the drives serial number
    /// </summary>
    public string SerialNumber { get; set; } = string.Empty;

    /// <summary>
    /// Gets/sets the drive name
    /// </summary>
    public string DriveName { get; set; } = string.Empty;

    /// <summary>
    /// Gets/sets the power unit
    /// </summary>
    public PowerUnit PowerUnit { get; set; }

    /// <summary>
    /// Gets/sets the default parameter index
    /// </summary>
    public int DefaultParameterIndex { get; set; }

    /// <summary>
    /// Gets/sets the logical address of the drive
    /// </summary>
    public int Address { get; set; } = -1;

    /// <summary>
    /// Address defaults to -1 until a logical address is assigned.
    /// </summary>
    public DriveInformation()
    {
    }
}

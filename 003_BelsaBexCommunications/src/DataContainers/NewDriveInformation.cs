using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers;

/// <summary>
/// Provides New Drive (P2) specific information which is not provided by the normal Gen2
/// commands.
/// </summary>
public class NewDriveInformation
{
    /// <summary>
    /// Gets/sets the drives serial number
    /// </summary>
    public ulong SerialNumber { get; set; }

    /// <summary>
    /// Gets/sets the Hardware ID of the drive
    /// </summary>
    public int HardwareId { get; set; }

    /// <summary>
    /// Gets/sets if the drive has a fan fitted
    /// </summary>
    public bool IsInternalFanFitted { get; set; }

    /// <summary>
    /// Like the other properties, stays at zero until it is set after reading the drive.
    /// </summary>
    public int IoLimit { get; set; }

    /// <summary>
    /// Gets/sets the rating code of the drive
    /// </summary>
    public int RatingCode { get; set; }

    /// <summary>
    /// OptiDrive type
    /// </summary>
    public OptiDriveType OptiDriveType { get; set; }

    /// <summary>
    /// All values stay at their defaults until filled from the drive.
    /// </summary>
    public NewDriveInformation()
    {
    }
}

using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.DataContainers.StatusData;

/// <summary>
/// Snapshot of drive status registers. IsEnabled is derived from bit 0 of DigitalInput, so it
/// changes whenever DigitalInput is updated.
/// </summary>
public class DriveStatusData
{
    /// <summary>
    /// Current drive status
    /// </summary>
    public LegacyDriveStatus Status { get; set; }

    /// <summary>
    /// Holds the drive trip or warning code.
    /// </summary>
    public int TripCode { get; set; }

    /// <summary>
    /// Holds the drive digital input.
    /// </summary>
    public int DigitalInput { get; set; }

    /// <summary>
    /// Checks if the drive is enabled
    /// </summary>
    public bool IsEnabled => (this.DigitalInput & 0x0001) > 0;

    /// <summary>
    /// Holds the drive relay status.
    /// </summary>
    public int RelayStatus { get; set; }

    /// <summary>
    /// Holds the drive control mode.
    /// </summary>
    public int ControlMode { get; set; }

    /// <summary>
    /// Holds the drive motor speed
    /// </summary>
    public int MotorSpeed { get; set; }

    /// <summary>
    /// Holds the drive maximum speed (from the gen1 perspective) - used in conjunction with Scaling Value
    /// e.g we are actually (maxSpeed * maxScaling) or scaling + 1.
    /// Register, 0x32, 0 - 65535
    /// </summary>
    public int MaximumSpeed { get; set; }

    /// <summary>
    /// Configuration register
    /// </summary>
    public ConfigurationRegisterFlags ConfigurationRegister { get; set; }

    /// <summary>
    /// Holds the scaling source register
    /// </summary>
    public int ScalingSourceRegister { get; set; }

    /// <summary>
    /// Holds the setting of the drive to support keypad speed.
    /// </summary>
    public bool SupportKeypadSpeed { get; set; }

    /// <summary>
    /// Holds the drive's digital pot/keypad speed.
    /// </summary>
    public int DigitalPot { get; set; }
}

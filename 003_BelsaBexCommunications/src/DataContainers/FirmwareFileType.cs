/*
 * Lists the firmware file kinds; InputOutput, DRIVE, Power and ENCODER are aliases with the same
 * values as IoStage, PowerStage and Encoder.
 */
namespace BelsaBex.Communications.DataContainers
{
    /// <summary>
    /// Kinds of firmware file.
    /// </summary>
    public enum FirmwareFileType
    {
        Invalid,
        IoStage,
        PowerStage,
        Encoder,
        ETHERNET,
        InputOutput = IoStage,
        DRIVE = IoStage,
        Power = PowerStage,
        ENCODER = Encoder,
    }
}

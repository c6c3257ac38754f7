namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Remote display kinds of a Gen2 drive.
    /// </summary>
    public enum Gen2DisplayType
    {
        DriveOled,
        DriveTft,
        OptiPort2,
        OptiPadOled,
        OptiPadTft,
    }
}

namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// How a Gen2 drive firmware update is applied.
    /// </summary>
    public enum DriveUpdateMode
    {
        Automatic,
        Update,
        ConversionSolar,
        ConversionEco,
    }
}

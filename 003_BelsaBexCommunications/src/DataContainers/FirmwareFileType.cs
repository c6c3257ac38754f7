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
    }
}

namespace BelsaBex.Communications.Drives.Generation3
{
    /// <summary>
    /// Files of a Gen3 drive.
    /// </summary>
    public enum FileLocations
    {
        BootLoaderFirmware,
        ScopeConfig,
        ScopeInfo,
        ScopeData,
        IoFirmware,
        PowerFirmware,
        Personality,
        ModelInfo,
        EncoderFirmware,
        ConfigFile,
    }
}

namespace BelsaBex.Ots.Enums
{
    /// <summary>
    /// Where a drive in a project comes from.
    /// </summary>
    public enum DriveSource
    {
        Online,
        File,
        Virtual,
        OfflineUsb,
        Optistick,
        OptiStickLegacy
    }
}

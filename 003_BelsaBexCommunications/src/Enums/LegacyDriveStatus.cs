namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Drive status codes of the Gen1 and Gen2 drives, as the drive sends them.
    /// </summary>
    public enum LegacyDriveStatus
    {
        Stopped = 0,
        Running = 1,
        StandByActive = 2,
        AutoTuneActive = 3,
        Tripped = 9,
        DriveInhibit = 10,
        NotInhibited = 11,
    }
}

namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Status flags of a Gen3 drive.
    /// </summary>
    [Flags]
    public enum DriveStatus
    {
        None = 0,
        /// <summary>The drive runs its boot loader, waiting for firmware.</summary>
        BootloadMode = 1,
    }
}

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// The order in which the virtual drive set-up lists the drive types.
    /// </summary>
    public enum OrderBy
    {
        /// <summary>
        /// The drive type whose definition file was made first comes first.
        /// </summary>
        DateOfCreation
    }
}

namespace BelsaBex.Ots.IxviVel.DriveFiles
{
    /// <summary>
    /// A file the program keeps in a drive's file system, stored as XML.
    /// </summary>
    public interface IDriveFile
    {
        /// <summary>
        /// Where in the drive the file lives.
        /// </summary>
        static abstract string DrivePath { get; }
    }
}

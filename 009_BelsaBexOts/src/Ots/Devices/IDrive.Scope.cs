using System.Threading.Tasks;
using BelsaBex.Ots.IxviVel.DriveFiles;
using BelsaBex.Ots.Scope;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A drive's scope, and the files the program keeps in the drive beside it.
    /// </summary>
    public partial interface IDrive
    {
        #region Scope
        IScopeService ScopeService { get; }

        /// <summary>
        /// Reads a file the program keeps in the drive; a drive without a file system throws
        /// NotSupportedException.
        /// </summary>
        Task<T> ReadFileAsync<T>() where T : IDriveFile;

        /// <summary>
        /// Writes a file the program keeps in the drive; a drive without a file system throws
        /// NotSupportedException.
        /// </summary>
        Task WriteFileAsync<T>(T file) where T : IDriveFile;
        #endregion
    }
}

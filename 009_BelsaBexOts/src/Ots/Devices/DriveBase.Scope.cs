/*
 * Gives each drive one scope service, made by its generation's CreateScopeService on first read of
 * ScopeService. It also reads and writes drive files as XML, at the path the file type itself
 * declares. ReadFileAsync and WriteFileAsync pass their bytes through ReadDriveFileAsync and
 * WriteDriveFileAsync. These throw NotSupportedException unless a generation overrides them.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BelsaBex.Ots.IxviVel.DriveFiles;
using BelsaBex.Ots.Scope;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The drive's scope service, made on first use by the drive's generation, and the drive files
    /// stored as XML at their path in the drive.
    /// </summary>
    public abstract partial class DriveBase
    {
        #region Fields
        private IScopeService _scopeService;
        #endregion

        #region Scope
        /// <summary>
        /// Later reads return the same service; a null from CreateScopeService leads to another
        /// call on the next read.
        /// </summary>
        public IScopeService ScopeService => _scopeService ??= CreateScopeService();

        protected abstract IScopeService CreateScopeService();
        #endregion

        #region Drive files
        public async Task<T> ReadFileAsync<T>() where T : IDriveFile
        {
            // DrivePath is a static member of the file type, so the path depends only on T.
            var data = await ReadDriveFileAsync(T.DrivePath).ConfigureAwait(false);
            using (var stream = new MemoryStream(data))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public Task WriteFileAsync<T>(T file) where T : IDriveFile
        {
            using (var stream = new MemoryStream())
            {
                new XmlSerializer(typeof(T)).Serialize(stream, file);
                // The bytes are copied by ToArray before the stream is disposed, so the returned
                // write task does not depend on the stream.
                return WriteDriveFileAsync(T.DrivePath, stream.ToArray());
            }
        }

        protected virtual Task<byte[]> ReadDriveFileAsync(string path) => throw new NotSupportedException($"A generation {Generation} drive keeps no files");

        protected virtual Task WriteDriveFileAsync(string path, byte[] data) => throw new NotSupportedException($"A generation {Generation} drive keeps no files");
        #endregion
    }
}

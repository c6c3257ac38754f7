using System;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// The update server: the program version it offers and its installer, and the database,
    /// image and tool files that the program keeps in step with it.
    /// </summary>
    public interface IIxviVelUpdateService : IDisposable
    {
        /// <summary>
        /// The version the server offers; a server that does not answer throws
        /// <see cref="System.Net.Http.HttpRequestException"/>.
        /// </summary>
        Task<AvailableVersionOnServer> GetCurrentServerVersionAsync(CancellationToken cancellationToken = default);

        /// <summary>
        /// Downloads the installer of that version to the temporary folder and returns its path.
        /// </summary>
        Task<string> DownloadIxviVelInstallerAsync(AvailableVersionOnServer version, IProgress<ProgressModel> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Brings the database files in step with the server. When <paramref name="silent"/>, a
        /// failure is logged and gives false instead of throwing.
        /// </summary>
        Task<bool> SyncDatabaseFilesWithServerAsync(bool silent);

        /// <summary>
        /// Brings the database files in step with the server, reporting each file fetched; a
        /// failure throws.
        /// </summary>
        /// <param name="deleteMissingInDatabase">Delete the files that the older update system's
        /// database no longer holds. Those come through <see cref="BelsaBex.LegacyUpdates.ILegacyWebService"/>,
        /// which is not asked for files, so this deletes nothing.</param>
        /// <param name="deleteMissingInUpdate">Delete the local files that the server no longer
        /// lists.</param>
        Task<bool> SyncDatabaseFilesWithServerAsync(IProgress<ProgressModel> progress, bool deleteMissingInDatabase, bool deleteMissingInUpdate, CancellationToken cancellationToken);

        /// <summary>
        /// Brings the image files in step with the server; a failure is logged and gives false.
        /// </summary>
        Task<bool> SyncImageFilesWithServerAsync();

        Task<bool> SyncImageFilesWithServerAsync(IProgress<ProgressModel> progress, CancellationToken cancellationToken);

        /// <summary>
        /// Brings the tool files in step with the server; a failure is logged and gives false.
        /// </summary>
        Task<bool> SyncToolFilesWithServerAsync();

        Task<bool> SyncToolFilesWithServerAsync(IProgress<ProgressModel> progress, CancellationToken cancellationToken);
    }
}

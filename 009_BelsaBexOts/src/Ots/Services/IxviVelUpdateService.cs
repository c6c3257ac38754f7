/*
 * Keeps the program's installer and its local database, image and tool files in step with an HTTP
 * update server. The constructor fixes one company address, and version.json, Installer/ and the
 * three file folders are all resolved from it. Every request links the caller's token with a token
 * that Dispose cancels, so disposing stops any work in flight. Each sync reads a folder's list of
 * files with their hashes and downloads, through DownloadAsync, only the files whose local SHA-256
 * differs. Only database sync can delete files. The image and tool overloads without arguments,
 * and database sync when silent, wrap the work in Silently, which logs an error and returns false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.LegacyUpdates;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Talks to the update server at <see cref="ServerAddressSetting"/> (else
    /// <see cref="DefaultServerAddress"/>). Under the company's folder the server has version.json,
    /// the installer in Installer/, and the folders Databases/, Images/ and Tools/; asking for a
    /// folder gives the list of its files with their SHA-256.
    /// </summary>
    public class IxviVelUpdateService : IIxviVelUpdateService
    {
        /// <summary>
        /// The environment variable that names the update server's address.
        /// </summary>
        public const string ServerAddressSetting = "IXVIVEL_UPDATE_SERVER";

        /// <summary>
        /// Used when the environment variable is unset, empty or whitespace.
        /// </summary>
        public const string DefaultServerAddress = "https://www.updates.example/IxviVel/";

        private static readonly ILogger Log = LogFactoryManager.CreateLogger<IxviVelUpdateService>();

        /// <summary>
        /// The client is shared; Dispose cancels this service's requests but does not dispose the
        /// client.
        /// </summary>
        private readonly IHttpClientService _http;
        private readonly IDriveDefinitionRepro _definitions;
        private readonly ILegacyWebService _legacyWebService;
        private readonly string _imagesPath;
        private readonly string _toolsPath;
        /// <summary>
        /// Ends with '/', so relative names are added below it rather than replacing its last
        /// segment.
        /// </summary>
        private readonly Uri _companyAddress;
        /// <summary>
        /// Cancelled by Dispose and linked into every request's token.
        /// </summary>
        private readonly CancellationTokenSource _disposing = new CancellationTokenSource();

        public IxviVelUpdateService(IHttpClientService httpClientService, IDriveDefinitionRepro driveDefinitionRepro, string company, string imagesPath, string toolsPath, ILegacyWebService legacyWebService)
        {
            _http = httpClientService;
            _definitions = driveDefinitionRepro;
            _imagesPath = imagesPath;
            _toolsPath = toolsPath;
            _legacyWebService = legacyWebService;
            string server = Environment.GetEnvironmentVariable(ServerAddressSetting);
            // Any trailing slashes on the variable's value are trimmed and one is added back, and
            // the company name is escaped with a slash after it. For example, the company "A B"
            // becomes the segment "A%20B/". Both slashes are needed for new Uri(base, relative) to
            // keep every segment.
            _companyAddress = new Uri(new Uri(string.IsNullOrWhiteSpace(server) ? DefaultServerAddress : server.TrimEnd('/') + "/"), Uri.EscapeDataString(company) + "/");
        }

        public async Task<AvailableVersionOnServer> GetCurrentServerVersionAsync(CancellationToken cancellationToken = default)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposing.Token))
            {
                // Nothing is caught here: a failed status throws HttpRequestException and bad JSON
                // throws JsonException. Property names match without regard to case.
                return await _http.Client.GetFromJsonAsync<AvailableVersionOnServer>(new Uri(_companyAddress, "version.json"), cts.Token).ConfigureAwait(false);
            }
        }

        public async Task<string> DownloadIxviVelInstallerAsync(AvailableVersionOnServer version, IProgress<ProgressModel> progress, CancellationToken cancellationToken)
        {
            // The temporary subfolder is named after the last segment of the company address,
            // without its slash.
            string folder = Path.Combine(Path.GetTempPath(), _companyAddress.Segments.Last().TrimEnd('/'));
            Directory.CreateDirectory(folder);
            // GetFileName keeps only the last part of InstallerFile for the local name. The full
            // value, escaped, forms the server address, and escaping turns any '/' into %2F.
            string path = Path.Combine(folder, Path.GetFileName(version.InstallerFile));
            await DownloadAsync(new Uri(_companyAddress, "Installer/" + Uri.EscapeDataString(version.InstallerFile)), path, progress, cancellationToken).ConfigureAwait(false);
            Log.LogInformation("Installer of v{version} downloaded to {path}", version.Version, path);
            return path;
        }

        #region Sync

        /// <summary>
        /// Both branches run the same sync, with no progress, no deletion and no cancellation;
        /// silent only decides whether an error is logged and returned as false.
        /// </summary>
        public Task<bool> SyncDatabaseFilesWithServerAsync(bool silent)
        {
            return silent
                ? Silently(() => SyncDatabaseFilesWithServerAsync(null, false, false, CancellationToken.None))
                : SyncDatabaseFilesWithServerAsync(null, false, false, CancellationToken.None);
        }

        public Task<bool> SyncDatabaseFilesWithServerAsync(IProgress<ProgressModel> progress, bool deleteMissingInDatabase, bool deleteMissingInUpdate, CancellationToken cancellationToken)
            => SyncFolderAsync("Databases", _definitions.DatabasePath, progress, deleteMissingInUpdate, cancellationToken);

        public Task<bool> SyncImageFilesWithServerAsync() => Silently(() => SyncImageFilesWithServerAsync(null, CancellationToken.None));

        /// <summary>
        /// Image and tool syncs never delete local files.
        /// </summary>
        public Task<bool> SyncImageFilesWithServerAsync(IProgress<ProgressModel> progress, CancellationToken cancellationToken)
            => SyncFolderAsync("Images", _imagesPath, progress, false, cancellationToken);

        public Task<bool> SyncToolFilesWithServerAsync() => Silently(() => SyncToolFilesWithServerAsync(null, CancellationToken.None));

        public Task<bool> SyncToolFilesWithServerAsync(IProgress<ProgressModel> progress, CancellationToken cancellationToken)
            => SyncFolderAsync("Tools", _toolsPath, progress, false, cancellationToken);

        /// <summary>
        /// Catches every exception, cancellation included, so the caller only sees true or false.
        /// </summary>
        private static async Task<bool> Silently(Func<Task<bool>> sync)
        {
            try
            {
                return await sync().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Could not sync files with the update server");
                return false;
            }
        }

        /// <summary>
        /// Fetches each file of the server's folder that is missing here or differs, and with
        /// <paramref name="deleteMissingInUpdate"/> deletes the local files that the server does
        /// not list.
        /// </summary>
        private async Task<bool> SyncFolderAsync(string kind, string localFolder, IProgress<ProgressModel> progress, bool deleteMissingInUpdate, CancellationToken cancellationToken)
        {
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposing.Token))
            {
                // The trailing slash makes file names resolve inside the folder; for example,
                // "a.db" becomes Databases/a.db.
                Uri folderAddress = new Uri(_companyAddress, kind + "/");
                // The list is fetched before anything local changes, so a failed request leaves
                // the folder as it was.
                List<ServerFile> serverFiles = await _http.Client.GetFromJsonAsync<List<ServerFile>>(folderAddress, cts.Token).ConfigureAwait(false);
                Directory.CreateDirectory(localFolder);

                // Every listed file is hashed before any download, so the total is known up front.
                // A listed file that is absent here counts as changed.
                List<ServerFile> changed = serverFiles.Where(f => !IsSame(Path.Combine(localFolder, f.Name), f.Sha256)).ToList();
                progress?.Report(new ProgressModel { Maximum = changed.Count });
                int fetched = 0;
                foreach (ServerFile file in changed)
                {
                    // No byte progress is passed down, so the folder's progress counts whole
                    // files. Downloads run one after another, and a failure stops the rest, while
                    // the files already fetched stay replaced.
                    await DownloadAsync(new Uri(folderAddress, Uri.EscapeDataString(file.Name)), Path.Combine(localFolder, file.Name), null, cts.Token).ConfigureAwait(false);
                    progress?.Report(new ProgressModel { Maximum = changed.Count, Current = ++fetched });
                }

                if (deleteMissingInUpdate)
                {
                    // Names are compared without regard to case.
                    var listed = new HashSet<string>(serverFiles.Select(f => f.Name), StringComparer.OrdinalIgnoreCase);
                    // Only the top level of the folder is checked. A leftover .part file is not on
                    // the list, so it is deleted as well.
                    foreach (string path in Directory.GetFiles(localFolder).Where(p => !listed.Contains(Path.GetFileName(p))))
                    {
                        File.Delete(path);
                    }
                }

                // The final report sets Current equal to Maximum even when nothing was fetched;
                // for example, it reports 0 of 0.
                progress?.Report(new ProgressModel { Maximum = changed.Count, Current = changed.Count, IsFinished = true });
                Log.LogInformation("{kind}: {count} file(s) fetched from the update server", kind, changed.Count);
                return true;
            }
        }

        private static bool IsSame(string path, string sha256)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            using (var stream = File.OpenRead(path))
            {
                // Convert.ToHexString gives uppercase hex, so ignoring case accepts server digests
                // in either case.
                return string.Equals(Convert.ToHexString(SHA256.HashData(stream)), sha256, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Downloads beside the target first, so an interrupted download leaves the old file.
        /// </summary>
        private async Task DownloadAsync(Uri address, string path, IProgress<ProgressModel> progress, CancellationToken cancellationToken)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the body streams to
            // disk instead of being buffered whole in memory.
            using (var cts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, _disposing.Token))
            using (HttpResponseMessage response = await _http.Client.GetAsync(address, HttpCompletionOption.ResponseHeadersRead, cts.Token).ConfigureAwait(false))
            {
                // A failed status throws before any .part file is created.
                response.EnsureSuccessStatusCode();
                string partPath = path + ".part";
                // Without a Content-Length header, Maximum stays 0.
                var report = new ProgressModel { Maximum = (int)(response.Content.Headers.ContentLength ?? 0) };
                using (Stream source = await response.Content.ReadAsStreamAsync(cts.Token).ConfigureAwait(false))
                using (var target = new FileStream(partPath, FileMode.Create))
                {
                    // Current is the running total of bytes. With full reads of 81920 bytes, a
                    // 200000-byte body is reported at 81920, 163840 and 200000.
                    var buffer = new byte[81920];
                    int read;
                    while ((read = await source.ReadAsync(buffer, cts.Token).ConfigureAwait(false)) > 0)
                    {
                        await target.WriteAsync(buffer.AsMemory(0, read), cts.Token).ConfigureAwait(false);
                        report.Current += read;
                        // Each report is a new object, so a listener that keeps one does not see
                        // later changes.
                        progress?.Report(new ProgressModel { Maximum = report.Maximum, Current = report.Current });
                    }
                }
                // Runs only after the target stream is closed; with overwrite set, the old file is
                // replaced in a single move. A cancelled or failed download leaves its .part file
                // in place.
                File.Move(partPath, path, true);
            }
        }

        #endregion

        public void Dispose()
        {
            // Every call links this token, so requests in flight stop, and calls made later are
            // cancelled at once.
            _disposing.Cancel();
        }

        /// <summary>
        /// One entry of a server folder's list.
        /// </summary>
        private sealed class ServerFile
        {
            /// <summary>
            /// A name relative to the folder, used both in the server address and on disk.
            /// </summary>
            public string Name { get; set; }

            public string Sha256 { get; set; }
        }
    }
}

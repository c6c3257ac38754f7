/*
 * Tests the update service against a FolderServer that serves a temporary folder over loopback
 * HTTP. Each test gets a fresh temp tree and a free port, and the environment setting points the
 * service at that port. Files are written under server/Test before the server starts, matching the
 * "Test" name passed to the service. One test starts no server, to check how failures are
 * reported.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.LegacyUpdates;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using UpdateServer;
using Xunit;

namespace BelsaBex.Tests.Ots
{
    /// <summary>
    /// Against the update server stand-in on loopback, found through the program's setting.
    /// </summary>
    public class UpdateServiceTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("ots-update").FullName;
        private readonly string _serverFolder;
        private readonly string _address;

        public UpdateServiceTests()
        {
            _serverFolder = Directory.CreateDirectory(Path.Combine(_folder, "server", "Test")).FullName;
            // Binding port 0 lets the system pick a free loopback port; the listener is stopped at
            // once so FolderServer can bind that port later.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            _address = $"http://127.0.0.1:{((IPEndPoint)listener.LocalEndpoint).Port}/";
            listener.Stop();
            // The setting is process-wide, so it must carry this test's own port before
            // CreateService runs; the assembly-wide ban on parallel tests keeps one test from
            // reading another's address.
            Environment.SetEnvironmentVariable(IxviVelUpdateService.ServerAddressSetting, _address);
        }

        /// <summary>
        /// The recursive delete removes everything created under the temp folder, including the
        /// served files and the local databases.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);

        private IxviVelUpdateService CreateService(string databasePath) => new IxviVelUpdateService(
            new HttpClientService(), new DriveDefinitionRepro(databasePath), "Test",
            Path.Combine(_folder, "Images"), Path.Combine(_folder, "Tools"),
            new LegacyWebService("http://127.0.0.1:1/DownloadService.asmx", "Test", 1));

        [Fact]
        public async Task ServerVersionIsRead()
        {
            File.WriteAllText(Path.Combine(_serverFolder, "version.json"), "{\"Version\":\"9.8.7.6\",\"ChangeNotesUrl\":\"notes.html\",\"InstallerFile\":\"setup.exe\"}");
            using var server = new FolderServer(Path.Combine(_folder, "server"), _address);
            using var service = CreateService(Path.Combine(_folder, "Databases"));

            AvailableVersionOnServer version = await service.GetCurrentServerVersionAsync();

            Assert.Equal(new Version(9, 8, 7, 6), version.Version);
            Assert.Equal("notes.html", version.ChangeNotesUrl);
        }

        [Fact]
        public async Task DatabasesSyncWithTheServer()
        {
            string serverDatabases = Directory.CreateDirectory(Path.Combine(_serverFolder, "Databases")).FullName;
            File.WriteAllText(Path.Combine(serverDatabases, "P2.xml"), "new P2");
            File.WriteAllText(Path.Combine(serverDatabases, "P3.xml"), "P3");
            string databases = Directory.CreateDirectory(Path.Combine(_folder, "Databases")).FullName;
            File.WriteAllText(Path.Combine(databases, "P2.xml"), "old P2");
            File.WriteAllText(Path.Combine(databases, "P3.xml"), "P3");
            File.WriteAllText(Path.Combine(databases, "Old.xml"), "withdrawn");
            using var server = new FolderServer(Path.Combine(_folder, "server"), _address);
            using var service = CreateService(databases);
            ProgressModel last = null;

            // SyncProgress sets last synchronously, so it holds the final report by the time the
            // asserts run. Locally P2 differs from the server copy, P3 matches it and Old.xml
            // exists only locally, so with both delete flags set P2 is expected to be replaced and
            // Old.xml removed.
            Assert.True(await service.SyncDatabaseFilesWithServerAsync(new SyncProgress(p => last = p), deleteMissingInDatabase: true, deleteMissingInUpdate: true, CancellationToken.None));

            Assert.Equal("new P2", File.ReadAllText(Path.Combine(databases, "P2.xml")));
            Assert.False(File.Exists(Path.Combine(databases, "Old.xml")));
            Assert.True(last.IsFinished);
            Assert.Equal(1, last.Current);
        }

        [Fact]
        public async Task ServerNotAnswering()
        {
            using var service = CreateService(Path.Combine(_folder, "Databases"));

            // No server is started here, so requests go to a port nobody holds: reading the
            // version throws, while the silent sync reports the failure by returning false.
            await Assert.ThrowsAsync<HttpRequestException>(() => service.GetCurrentServerVersionAsync());
            Assert.False(await service.SyncDatabaseFilesWithServerAsync(silent: true));
        }

        /// <summary>
        /// Reports at once, where Progress would post to the thread pool.
        /// </summary>
        private sealed class SyncProgress(Action<ProgressModel> report) : IProgress<ProgressModel>
        {
            public void Report(ProgressModel value) => report(value);
        }
    }
}

/*
 * Round-trips the program's file types through FileService in a temporary folder that Dispose
 * deletes with everything in it. One test saves a scope capture with its settings, channels and
 * data records, and another saves a scope settings preset with its watched parameters. A third
 * expects damaged or absent files to open as null rather than throw.
 */
using System;
using System.IO;
using BelsaBex.Ots.IxviVel.UserFiles.OTP;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Xunit;

namespace BelsaBex.Tests.Ots
{
    public class FileServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own service and its own
        /// temporary folder.
        /// </summary>
        private readonly FileService _files = new FileService();
        private readonly string _folder = Directory.CreateTempSubdirectory("ots-files").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        private string PathOf(string name) => Path.Combine(_folder, name);

        [Fact]
        public void ScopeFileKeepsItsDataRecords()
        {
            var file = new ScopeFile { FilePath = PathOf("capture.scope"), Brand = "Test", Settings = new ScopeSettings { SampleTime = 4 } };
            file.Channels.Add(new ChannelRecord { Id = 7, ChannelNumber = 1 });
            // There are two records with two values each, and the asserts check the second one, so
            // a save that kept only the first record or reordered them fails.
            file.SetData(new[]
            {
                new ScopeDataRecord { Time = TimeSpan.FromMilliseconds(1), Values = new[] { 1.5, -2.0 } },
                new ScopeDataRecord { Time = TimeSpan.FromMilliseconds(2), Values = new[] { 3.25, 4.0 } }
            });

            _files.SaveScopeFileToPath(file);
            ScopeFile read = _files.OpenScopeFileFromPath(file.FilePath);
            ScopeDataRecord[] data = read.GetData();

            Assert.Equal(4u, read.Settings.SampleTime);
            Assert.Equal(7, Assert.Single(read.Channels).Id);
            Assert.Equal(2, data.Length);
            Assert.Equal(TimeSpan.FromMilliseconds(2), data[1].Time);
            Assert.Equal(new[] { 3.25, 4.0 }, data[1].Values);
        }

        [Fact]
        public void ScopeSettingsSavedAndOpened()
        {
            var file = new ScopeConfigSettingsFile { FilePath = PathOf("preset.settings"), DriveIdCode = 0x0A01, Settings = new ScopeSettings { TriggerLevel = 12.5 } };
            file.WatchParameters.Add("P1-03");

            _files.SaveScopeSettingsToPath(file);
            ScopeConfigSettingsFile read = _files.OpenScopeSettingsFileFromPath(file.FilePath);

            Assert.Equal(0x0A01, read.DriveIdCode);
            Assert.Equal(12.5, read.Settings.TriggerLevel);
            Assert.Equal("P1-03", Assert.Single(read.WatchParameters));
        }

        [Fact]
        public void DamagedOrMissingFilesOpenAsNull()
        {
            // Truncated XML and plain text act as damaged files. The third path is never written,
            // so it covers a missing file.
            File.WriteAllText(PathOf("damaged.par"), "<ParamFile><Drive>");
            File.WriteAllText(PathOf("damaged.scope"), "not a scope file");

            Assert.Null(_files.OpenParameterFileFromPath(PathOf("damaged.par")));
            Assert.Null(_files.OpenScopeFileFromPath(PathOf("damaged.scope")));
            Assert.Null(_files.OpenLegacyScopeFileFromPath(PathOf("missing.osp")));
        }
    }
}

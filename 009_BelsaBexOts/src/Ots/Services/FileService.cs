/*
 * Reads and writes the program's user files, and turns any failure to open into a logged null.
 * Each Open method hands its reader to the generic Open helper, which catches the exception, logs
 * it and returns null. On success the caller sets FilePath on the result, so a later Save writes
 * back to where the file was read from. Most kinds are whole-file XML going through
 * XmlDataProcessor. Scope files go through a zip archive whose two fixed entries are handled by
 * ReadEntry and WriteEntry. Save methods let their exceptions reach the caller.
 */
using System;
using System.IO;
using System.IO.Compression;
using BelsaBex.DriveInstance;
using BelsaBex.FileUtilities;
using BelsaBex.Logging;
using BelsaBex.ScopeInstance;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Services
{
    /// <summary>
    /// Parameter, scope-settings and legacy files are XML documents. A scope file also holds its
    /// sample data, which the XML leaves out, so it is a zip archive of the XML and the data.
    /// </summary>
    public class FileService : IFileService
    {
        /// <summary>
        /// These two entry names are the zip layout shared by OpenScopeFileFromPath and
        /// SaveScopeFileToPath; changing either one stops scope files already saved from opening.
        /// </summary>
        private const string ScopeXmlEntry = "ScopeFile.xml";
        private const string ScopeDataEntry = "ChannelData.bin";

        private static readonly ILogger Log = LogFactoryManager.CreateLogger<FileService>();

        private readonly XmlDataProcessor _xml = new XmlDataProcessor();

        #region Open

        public ParameterFile OpenParameterFileFromPath(string filePath)
        {
            var file = Open(filePath, path => _xml.DeserialiseXmlData<ParameterFile>(File.ReadAllBytes(path)));
            if (file != null)
            {
                // Set after reading, whatever the XML held, so a later save writes back to the
                // file just opened.
                file.FilePath = filePath;
            }
            return file;
        }

        public ParamProgram OpenLegacyParameterFileFromPath(string filePath)
        {
            var file = Open(filePath, path => _xml.DeserialiseXmlData<ParamProgram>(File.ReadAllBytes(path)));
            if (file != null)
            {
                file.FilePath = filePath;
            }
            return file;
        }

        public ScopeFile OpenScopeFileFromPath(string filePath)
        {
            var file = Open(filePath, path =>
            {
                // Both entries are read before the archive is disposed. A missing entry throws
                // InvalidDataException, which Open turns into null.
                using (ZipArchive zip = ZipFile.OpenRead(path))
                {
                    var scopeFile = _xml.DeserialiseXmlData<ScopeFile>(ReadEntry(zip, ScopeXmlEntry));
                    // The sample data is not part of the XML, so it is attached afterwards from
                    // the second entry.
                    scopeFile.ChannelData = ReadEntry(zip, ScopeDataEntry);
                    return scopeFile;
                }
            });
            if (file != null)
            {
                file.FilePath = filePath;
            }
            return file;
        }

        public ScopeProgram OpenLegacyScopeFileFromPath(string filePath)
        {
            var file = Open(filePath, path => _xml.DeserialiseXmlData<ScopeProgram>(File.ReadAllBytes(path)));
            if (file != null)
            {
                file.FilePath = filePath;
            }
            return file;
        }

        public ScopeConfigSettingsFile OpenScopeSettingsFileFromPath(string filePath)
        {
            var file = Open(filePath, path => _xml.DeserialiseXmlData<ScopeConfigSettingsFile>(File.ReadAllBytes(path)));
            if (file != null)
            {
                file.FilePath = filePath;
            }
            return file;
        }

        /// <summary>
        /// Catches every exception, such as a missing file, bad XML or a broken archive, so callers
        /// only test for null.
        /// </summary>
        private static T Open<T>(string filePath, Func<string, T> read) where T : class
        {
            try
            {
                return read(filePath);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Could not open {file} as {type}", filePath, typeof(T).Name);
                return null;
            }
        }

        private static byte[] ReadEntry(ZipArchive zip, string name)
        {
            // A missing entry throws rather than giving null, so a partial archive never yields a
            // half-filled ScopeFile.
            ZipArchiveEntry entry = zip.GetEntry(name) ?? throw new InvalidDataException($"{name} is missing");
            using (Stream stream = entry.Open())
            using (var memory = new MemoryStream())
            {
                stream.CopyTo(memory);
                return memory.ToArray();
            }
        }

        #endregion

        #region Save

        /// <summary>
        /// Save methods do not catch, so a null FilePath or a failed write reaches the caller.
        /// </summary>
        public void SaveParameterFileToPath(ParameterFile file) => File.WriteAllBytes(file.FilePath, _xml.SerializeXmlData(file, true));

        public void SaveParameterFileToPath(ParamProgram file) => File.WriteAllBytes(file.FilePath, _xml.SerializeXmlData(file, true));

        public void SaveScopeSettingsToPath(ScopeConfigSettingsFile file) => File.WriteAllBytes(file.FilePath, _xml.SerializeXmlData(file, true));

        public void SaveScopeFileToPath(ScopeFile file)
        {
            // FileMode.Create truncates an existing file, so the whole archive is rebuilt on each
            // save.
            using (var stream = new FileStream(file.FilePath, FileMode.Create))
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create))
            {
                WriteEntry(zip, ScopeXmlEntry, _xml.SerializeXmlData(file, true));
                // Null sample data is written as an empty entry, so the archive always has both
                // entries that ReadEntry requires.
                WriteEntry(zip, ScopeDataEntry, file.ChannelData ?? Array.Empty<byte>());
            }
        }

        private static void WriteEntry(ZipArchive zip, string name, byte[] data)
        {
            using (Stream stream = zip.CreateEntry(name).Open())
            {
                stream.Write(data, 0, data.Length);
            }
        }

        #endregion

        public string GetTempFilePath(string appName)
        {
            string folder = Path.Combine(Path.GetTempPath(), appName);
            // CreateDirectory does nothing when the folder already exists. GetRandomFileName only
            // makes up a name, so no file exists yet at the returned path.
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, Path.GetRandomFileName());
        }
    }
}

/*
 * Loads every OptiDriveDefinition XML file under the databases folder and its subfolders on a task
 * started by the constructor, then raises FinishedInitialising. Definitions waits for that task if
 * the list is not set yet. The lookups work on that list: the newest definition for a drive code
 * whose version does not pass the requested one, a rating by code, and a units text by id.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using BelsaBex.Logging;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Reads every OptiDriveDefinition XML file (*.xml) of the databases folder in the background;
    /// a file that does not read as one is logged and skipped.
    /// </summary>
    public class DriveDefinitionRepro : IDriveDefinitionRepro
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<DriveDefinitionRepro>();

        /// <summary>
        /// Unit texts by the units id drives report with a value.
        /// </summary>
        private static readonly string[] UnitStrings = { "", "%", "Hz", "rpm", "A", "V", "kW", "HP", "s", "ms", "°C", "Nm", "bar", "h" };

        private readonly Task _loading;
        /// <summary>
        /// Written once by the loading task and read by any caller; volatile so a caller sees the
        /// list the task set.
        /// </summary>
        private volatile IReadOnlyList<OptiDriveDefinition> _definitions;
        #endregion

        public event EventHandler FinishedInitialising;

        #region Constructor
        public DriveDefinitionRepro(string databasePath)
        {
            DatabasePath = databasePath;
            // The definitions are in place before the event, so its handlers can look them up.
            _loading = Task.Run(() =>
            {
                _definitions = Load(databasePath);
                FinishedInitialising?.Invoke(this, EventArgs.Empty);
            });
        }
        #endregion

        #region Properties and lookups
        public string DatabasePath { get; }

        public IReadOnlyList<OptiDriveDefinition> Definitions
        {
            get
            {
                // A fault in the loading task is rethrown here by Wait, wrapped in an
                // AggregateException.
                if (_definitions == null)
                    _loading.Wait();
                return _definitions;
            }
        }

        public OptiDriveDefinition GetDefinition(ushort driveIdCode, IdlVersion databaseVersion)
        {
            // With definitions for the code at versions A < B < C and a request between B and C, B
            // is returned; with none at or below the request, null.
            return Definitions
                .Where(d => d.DriveIdCode == driveIdCode && d.DriveInformationDefinition.DatabaseVersion.IdlVersion.Version <= databaseVersion.Version)
                .OrderByDescending(d => d.DriveInformationDefinition.DatabaseVersion.IdlVersion.Version)
                .FirstOrDefault();
        }

        public Rating GetRating(OptiDriveDefinition definition, ushort ratingCode)
        {
            // Searches the ratings of all drive infos in the definition; null when no rating has
            // the code.
            return definition.DriveInformationDefinition.DriveInfos
                .SelectMany(i => i.DriveRatingInformation)
                .FirstOrDefault(r => r.Code == ratingCode);
        }

        /// <summary>
        /// The text of a units id; empty for an id it does not know.
        /// </summary>
        public static string GetUnitString(int unitsId)
        {
            // Ids below zero or at least the table's length (14) give an empty text rather than an
            // exception.
            return unitsId >= 0 && unitsId < UnitStrings.Length ? UnitStrings[unitsId] : string.Empty;
        }
        #endregion

        #region Loading
        private static IReadOnlyList<OptiDriveDefinition> Load(string databasePath)
        {
            var definitions = new List<OptiDriveDefinition>();
            // A missing folder gives an empty list, so Definitions returns an empty list rather
            // than null.
            if (!Directory.Exists(databasePath))
            {
                Log.LogWarning("Databases folder {Path} does not exist", databasePath);
                return definitions;
            }

            // One serializer serves all files.
            var serializer = new XmlSerializer(typeof(OptiDriveDefinition));
            foreach (var file in Directory.GetFiles(databasePath, "*.xml", SearchOption.AllDirectories))
            {
                try
                {
                    using var stream = File.OpenRead(file);
                    var definition = (OptiDriveDefinition)serializer.Deserialize(stream);
                    definition.FilePath = file;
                    definitions.Add(definition);
                }
                catch (InvalidOperationException e)
                {
                    Log.LogError(e, "Could not read the drive definition {File}", file);
                }
            }
            Log.LogInformation("{Count} drive definitions read from {Path}", definitions.Count, databasePath);
            return definitions;
        }
        #endregion
    }
}

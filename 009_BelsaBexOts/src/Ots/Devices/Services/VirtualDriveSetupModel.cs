/*
 * Answers the virtual drive set-up's questions straight from the definitions in the repository,
 * re-reading them on every call. Each choice narrows the next: the type and database version pick
 * the definitions, then only the available ratings of that type in the wanted power unit are kept.
 * Voltage, power and size then filter those ratings in turn, until GetSelectedDriveRating takes
 * the first one that matches them all.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BelsaBex.Ots.Models;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// The virtual drive choices, read from the drive definitions: the ratings that are available
    /// of each drive type at each database version.
    /// </summary>
    public class VirtualDriveSetupModel : IVirtualDriveSetupModel
    {
        private readonly IDriveDefinitionRepro _repro;

        public VirtualDriveSetupModel(IDriveDefinitionRepro repro)
        {
            _repro = repro;
        }

        /// <summary>
        /// Each drive type that has an available rating once, in the order the orderBy names.
        /// </summary>
        public IEnumerable<DriveTypeInformation> DriveTypes(OrderBy orderBy)
        {
            // Types are ordered by the creation time of their definition files. A type with no
            // available rating is left out, and Distinct lists a type found in several files once.
            return _repro.Definitions
                .OrderBy(d => File.GetCreationTimeUtc(d.FilePath))
                .SelectMany(d => d.DriveInformationDefinition.DriveInfos)
                .Where(i => i.DriveRatingInformation.Any(r => r.IsAvailable))
                .Select(i => i.DriveTypeName)
                .Distinct()
                .Select(name => new DriveTypeInformation { TypeName = name })
                .ToList();
        }

        public IEnumerable<IdlVersion> GetAvailableVersions(DriveTypeInformation driveType)
        {
            // One entry per definition that names the type, highest Version first.
            return GetDefinitions(driveType)
                .Select(d => d.DriveInformationDefinition.DatabaseVersion.IdlVersion)
                .OrderByDescending(v => v.Version)
                .ToList();
        }

        public IEnumerable<VoltageInformation> GetVoltages(DriveTypeInformation driveType, IdlVersion version, bool isKw)
        {
            // A voltage is listed once per phase kind, so 230 single-phase and 230 three-phase are
            // two separate entries.
            return GetRatings(driveType, version, isKw)
                .Select(r => (r.Voltage, IsSinglePhase: r.InputPhases == 1))
                .Distinct()
                .OrderBy(v => v.Voltage)
                .Select(v => new VoltageInformation { Voltage = v.Voltage, IsSinglePhase = v.IsSinglePhase })
                .ToList();
        }

        public IEnumerable<PowerInformation> GetPowers(DriveTypeInformation driveType, IdlVersion version, bool isKw, VoltageInformation voltage)
        {
            return GetRatings(driveType, version, isKw)
                .Where(r => Matches(r, voltage))
                .Select(r => (r.Power, r.PowerUnit))
                .Distinct()
                .OrderBy(p => p.Power)
                .Select(p => new PowerInformation { Power = p.Power, PowerUnit = p.PowerUnit })
                .ToList();
        }

        public IEnumerable<int> GetSizes(DriveTypeInformation driveType, IdlVersion version, VoltageInformation voltage, PowerInformation power)
        {
            // The power unit of the chosen power decides whether kW ratings are used, so no isKw
            // is passed.
            return GetRatings(driveType, version, power.PowerUnit == PowerUnitXml.Kw)
                .Where(r => Matches(r, voltage) && r.Power == power.Power)
                .Select(r => r.Size)
                .Distinct()
                .OrderBy(s => s)
                .ToList();
        }

        public Rating GetSelectedDriveRating(DriveTypeInformation driveType, IdlVersion version, bool isKw, VoltageInformation voltage, PowerInformation power, int size)
        {
            // The first rating that matches all the choices, or null.
            return GetRatings(driveType, version, isKw)
                .FirstOrDefault(r => Matches(r, voltage) && r.Power == power.Power && r.Size == size);
        }

        public OptiDriveDefinition GetDefinition(DriveTypeInformation driveType, IdlVersion version)
        {
            // Matched on Version alone; the legacy test separates generation 3 definitions from
            // generation 1/2 ones.
            return GetDefinitions(driveType).FirstOrDefault(d => IsVersion(d, version) && !DriveFactory.IsLegacy(d));
        }

        public OptiDriveDefinition GetLegacyDefinition(DriveTypeInformation driveType, IdlVersion version)
        {
            return GetDefinitions(driveType).FirstOrDefault(d => IsVersion(d, version) && DriveFactory.IsLegacy(d));
        }

        #region Helpers
        private IEnumerable<OptiDriveDefinition> GetDefinitions(DriveTypeInformation driveType)
        {
            // The type name must match exactly.
            return _repro.Definitions.Where(d => d.DriveInformationDefinition.DriveInfos.Any(i => i.DriveTypeName == driveType.TypeName));
        }

        private static bool IsVersion(OptiDriveDefinition definition, IdlVersion version)
        {
            return definition.DriveInformationDefinition.DatabaseVersion.IdlVersion.Version == version.Version;
        }

        private IEnumerable<Rating> GetRatings(DriveTypeInformation driveType, IdlVersion version, bool isKw)
        {
            // A definition can hold several drive types, so the type name is checked again inside
            // it. Any power unit other than Kw counts as not kW.
            return GetDefinitions(driveType)
                .Where(d => IsVersion(d, version))
                .SelectMany(d => d.DriveInformationDefinition.DriveInfos)
                .Where(i => i.DriveTypeName == driveType.TypeName)
                .SelectMany(i => i.DriveRatingInformation)
                .Where(r => r.IsAvailable && (r.PowerUnit == PowerUnitXml.Kw) == isKw);
        }

        private static bool Matches(Rating rating, VoltageInformation voltage)
        {
            // InputPhases of 1 means single-phase; any other count matches a voltage that is not
            // marked single-phase.
            return rating.Voltage == voltage.Voltage && (rating.InputPhases == 1) == voltage.IsSinglePhase;
        }
        #endregion
    }
}

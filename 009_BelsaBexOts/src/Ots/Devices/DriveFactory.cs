/*
 * Builds offline drives from a file's drive record, a legacy parameter program, a legacy scope
 * program or the virtual drive set-up. Each path looks up the definition for the drive code and
 * version and the rating for the rating code in the definition repository. It then chooses
 * OptiDrive or OptiDriveLegacy and copies identity fields onto the new drive. Legacy parameter
 * programs also copy values into the drive's parameters through SetValues. When no definition
 * fits, the result is null.
 */
using System;
using System.Linq;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using BelsaBex.DriveInstance;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.ScopeInstance;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Makes the offline drives: from the drive record of a parameter or scope file, from a legacy
    /// parameter or scope program, and from the choices of the virtual drive set-up. A drive whose
    /// type and database version the definitions do not hold is not made: the result is null.
    /// </summary>
    public class DriveFactory
    {
        #region From files
        public static IDrive CreateFromFile(IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaService luaService, DriveRecord record)
        {
            // The newest definition at or below the record's version is taken, so a record from a
            // newer database can open with an older definition.
            var definition = repro.GetDefinition(record.IdCode, record.DatabaseVersion);
            if (definition == null)
            {
                return null;
            }

            // The rating may be null for an unknown code; the drive is still made with a null
            // rating.
            var rating = repro.GetRating(definition, record.RatingCode);
            var typeName = GetDriveTypeName(definition, record.RatingCode);
            // Only generation 3 gives an OptiDrive; any other value gives a legacy drive carrying
            // that generation number.
            DriveBase drive = record.Generation == 3
                ? new OptiDrive(definition, rating, typeName, luaService, favourites, DriveSource.File)
                : new OptiDriveLegacy(definition, rating, typeName, luaService, favourites, DriveSource.File, record.Generation);
            drive.Name = record.Name ?? string.Empty;
            drive.SerialNumber = record.SerialNumber ?? string.Empty;
            drive.ProductModelCode = record.ProductModelCode ?? string.Empty;
            // A version missing from the record keeps the drive's own default: an empty version,
            // or the definition's database version for the actual database version.
            drive.IoVersion = record.IoVersion ?? drive.IoVersion;
            drive.PowerVersion = record.PowerVersion ?? drive.PowerVersion;
            drive.DrivesActualDatabaseVersion = record.DrivesActualDatabaseVersion ?? drive.DrivesActualDatabaseVersion;
            drive.Address = record.Address;
            drive.PowerUnit = record.PowerUnit;
            return drive;
        }

        /// <summary>
        /// A legacy parameter program: the drive it names, with the values it holds; the user
        /// values are the user defaults where the program marks them valid.
        /// </summary>
        public static IDrive CreateFromFile(IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaService luaService, ParamProgram program)
        {
            var store = program.driveParameterSet;
            // The drive sub code serves as the rating code.
            var drive = CreateLegacy(repro, favourites, luaService, store.DriveCode, store.DriveSubCode, store.DriveVersion, store.DriveName, store.DrivePowerUnits);
            if (drive == null)
            {
                return null;
            }

            // Set before the values so the flag matches the user values copied below.
            drive.HasUserDefaults = store.UserParamValid;
            // A null item list leaves the values as the definition gave them; item kinds other
            // than the three below are ignored.
            foreach (var item in store.Items ?? Array.Empty<object>())
            {
                switch (item)
                {
                    case RangeParam range:
                        // A missing current value becomes an empty array, which SetValues treats
                        // as no value.
                        SetValues(drive, range.groupNum, range.paramNum, range.currentValue ?? Array.Empty<int>(), range.userValue, store.UserParamValid);
                        if (drive.ParameterManager.GetParameter(new IdlParameterObject(range.groupNum, range.paramNum)) is Parameter parameter)
                        {
                            // Only the first boundary and symbol entries are used, 0 when absent.
                            parameter.Boundary = range.boundary?.FirstOrDefault() ?? 0;
                            parameter.Symbol = range.symbol?.FirstOrDefault() ?? 0;
                        }
                        break;
                    case ListParam list:
                        // List and composite items hold a single value, so it is wrapped in a
                        // one-element array.
                        SetValues(drive, list.groupNum, list.paramNum, new[] { list.currentValue }, list.userValue, store.UserParamValid);
                        break;
                    case CompositeParam composite:
                        SetValues(drive, composite.groupNum, composite.paramNum, new[] { composite.currentValue }, composite.userValue, store.UserParamValid);
                        break;
                }
            }
            return drive;
        }

        /// <summary>
        /// The drive a legacy scope program was recorded from.
        /// </summary>
        public static IDrive CreateFromFile(IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaService luaService, ScopeProgram program)
        {
            var store = program.driveScopeData;
            var drive = CreateLegacy(repro, favourites, luaService, store.DriveCode, store.DriveSubCode, store.DriveVersion, store.DriveName, store.DrivePowerUnits);
            if (drive != null)
            {
                // The legacy scope program is the only path here that copies an address onto a
                // legacy-built drive.
                drive.Address = store.DriveAddress;
            }
            return drive;
        }
        #endregion

        #region Virtual drives
        /// <summary>
        /// A drive made from a definition and rating chosen by the user; a generation 1/2 drive type
        /// gives a legacy drive.
        /// </summary>
        public static IDrive CreateFromVirtualDrive(IParameterFavouritesService favourites, ILuaService luaService, OptiDriveDefinition definition, string typeName, Rating rating, string name)
        {
            // The drive is chosen by the drive code, not by a generation number, since the set-up
            // has no record.
            DriveBase drive = IsLegacy(definition)
                ? new OptiDriveLegacy(definition, rating, typeName, luaService, favourites, DriveSource.Virtual)
                : new OptiDrive(definition, rating, typeName, luaService, favourites, DriveSource.Virtual);
            drive.Name = name ?? string.Empty;
            // The rating must not be null here, as its power unit is read.
            drive.PowerUnit = rating.PowerUnit;
            return drive;
        }

        /// <summary>
        /// Generation 1/2 drive codes are those the legacy protocol knows a drive type for.
        /// </summary>
        internal static bool IsLegacy(OptiDriveDefinition definition)
        {
            // A code the legacy protocol maps to a known drive type counts as generation 1 or 2.
            return LegacyOptidriveManager.GetDriveTypeFromDriveCode(definition.DriveIdCode) != OptiDriveType.Unknown;
        }
        #endregion

        #region Helpers
        private static OptiDriveLegacy CreateLegacy(IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaService luaService,
            int driveCode, int ratingCode, decimal databaseVersion, string name, string powerUnits)
        {
            // The legacy program's int codes are narrowed to ushort and its decimal version turned
            // into an IdlVersion.
            var definition = repro.GetDefinition((ushort)driveCode, new IdlVersion(databaseVersion));
            if (definition == null)
            {
                return null;
            }

            var rating = repro.GetRating(definition, (ushort)ratingCode);
            return new OptiDriveLegacy(definition, rating, GetDriveTypeName(definition, (ushort)ratingCode), luaService, favourites, DriveSource.File)
            {
                Name = name ?? string.Empty,
                PowerUnit = string.Equals(powerUnits, "HP", StringComparison.OrdinalIgnoreCase) ? PowerUnitXml.Hp : PowerUnitXml.Kw
            };
        }

        /// <summary>
        /// The type name of the definition's drive that has the rating, else of its first drive.
        /// </summary>
        internal static string GetDriveTypeName(OptiDriveDefinition definition, ushort ratingCode)
        {
            var infos = definition.DriveInformationDefinition.DriveInfos;
            // If rating code 5 belongs to the second drive info, its name is used; if no info has
            // code 5, the first info's name; with no infos, an empty text.
            return (infos.FirstOrDefault(i => i.DriveRatingInformation.Any(r => r.Code == ratingCode)) ?? infos.FirstOrDefault())?.DriveTypeName ?? string.Empty;
        }

        private static void SetValues(OptiDriveLegacy drive, int group, int number, int[] values, int userValue, bool userValueValid)
        {
            // An unknown parameter, one that is not a Parameter, or no values leaves the drive
            // unchanged.
            if (drive.ParameterManager.GetParameter(new IdlParameterObject(group, number)) is not Parameter parameter || values.Length == 0)
            {
                return;
            }

            if (parameter is LogParameter log)
            {
                // Sub-values are filled up to the shorter length: 3 values for 5 sub-values set
                // the first 3 and leave the rest.
                for (var i = 0; i < Math.Min(values.Length, log.SubValues.Length); i++)
                {
                    log.SubValues[i] = new ValueWithStatus(values[i]);
                }
            }
            // The first value is the parameter's value even for a log parameter.
            parameter.ValueRaw = new ValueWithStatus(values[0]);
            // Without valid user values the parameter keeps the user default it already had.
            if (userValueValid)
            {
                parameter.UserDefaultRaw = new ValueWithStatus(userValue);
            }
        }
        #endregion
    }
}

/*
 * Copies a drive's identity and parameter values into two file models: a ParameterFile through
 * ToStorable, and a legacy ParamProgram through ToLegacy. Each Save assigns the file's drive
 * fields and parameter list outright, so whatever the file held before is replaced rather than
 * merged. Only the drive's ParameterManager entries that are Parameter instances are written,
 * since OfType drops every other IParameter.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaBex.DriveInstance;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Extensions
{
    /// <summary>
    /// The drive halves of the parameter files: a drive's identity and parameter values written
    /// into a parameter file, or into a legacy parameter program.
    /// </summary>
    public static class ParameterFileExtensions
    {
        /// <summary>
        /// The watch, chart and note sequences are copied with ToList and ToArray, so the file
        /// keeps a snapshot and later changes to the caller's collections do not reach it.
        /// </summary>
        public static void Save(this ParameterFile file, IDrive drive, string company, IEnumerable<string> watchParameters, IEnumerable<string> chartParameters, IEnumerable<byte> userNotes)
        {
            file.Brand = company;
            file.Drive = drive.GetDriveRecord();
            file.WatchParameters = watchParameters.ToList();
            file.WatchChartParameters = chartParameters.ToList();
            file.UserNotes = userNotes.ToArray();
            // Every Parameter is written, including those without a parameter number, unlike the
            // legacy Save, which keeps only ParameterNumber >= 0.
            file.Parameters.Items = drive.ParameterManager.Parameters.OfType<Parameter>().Select(ToStorable).ToList();
        }

        /// <summary>
        /// Writes the parameters that have a group and number; the user values are the user
        /// defaults.
        /// </summary>
        public static void Save(this ParamProgram program, OptiDriveLegacy drive, string company)
        {
            // The whole parameter set is replaced. DriveSubCode falls back to 0 when the drive has
            // no rating, and any power unit other than Hp is written as "kW".
            program.driveParameterSet = new DriveParamStore
            {
                DriveType = drive.DriveTypeName,
                DriveVersion = drive.DatabaseVersion.IdlVersion.GetLegacyVersionNumber(),
                DriveCode = drive.IdCode,
                DriveSubCode = drive.Rating?.Code ?? 0,
                DriveName = drive.Name,
                DrivePowerUnits = drive.PowerUnit == PowerUnitXml.Hp ? "HP" : "kW",
                DriveCompanyName = company,
                UserParamValid = drive.HasUserDefaults,
                Items = drive.ParameterManager.Parameters.OfType<Parameter>().Where(p => p.ParameterNumber >= 0).Select(ToLegacy).ToArray()
            };
        }

        /// <summary>
        /// A LogParameter is matched before the general case because it is stored differently. It
        /// becomes a LogParam with one LogSubParam per sub-value, and each sub-value repeats the
        /// parameter's own min and max as ints.
        /// </summary>
        private static StorableParameter ToStorable(Parameter parameter)
        {
            if (parameter is LogParameter log)
            {
                return new LogParam
                {
                    Id = log.ParameterId,
                    UserDescription = log.UserDescription ?? string.Empty,
                    IsVisibleByUser = log.IsVisible,
                    SubParams = log.SubValues.Select(v => new LogSubParam { Value = v.AsInt, Min = log.MinRaw.AsInt, Max = log.MaxRaw.AsInt }).ToList()
                };
            }
            // Every other parameter keeps decimal value, limits and user default. A null
            // UserDescription is stored as an empty string here and in the log case.
            return new Param
            {
                Id = parameter.ParameterId,
                UserDescription = parameter.UserDescription ?? string.Empty,
                IsVisibleByUser = parameter.IsVisible,
                Value = parameter.ValueRaw.AsDecimal,
                Min = parameter.MinRaw.AsDecimal,
                Max = parameter.MaxRaw.AsDecimal,
                Boundary = parameter.Boundary,
                Symbol = parameter.Symbol,
                UserDefault = parameter.UserDefaultRaw.AsDecimal
            };
        }

        /// <summary>
        /// Returns object because the result is either a ListParam or a RangeParam, and the legacy
        /// Items array holds both.
        /// </summary>
        private static object ToLegacy(Parameter parameter)
        {
            // A list parameter keeps only its number, value, visibility and user value; it has no
            // limits or units.
            if (parameter is ListParameter list)
            {
                return new ListParam
                {
                    groupNum = list.GroupNumber,
                    paramNum = list.ParameterNumber,
                    currentValue = list.ValueRaw.AsInt,
                    visible = list.IsVisible,
                    userValue = list.UserDefaultRaw.AsInt
                };
            }
            // Limits, boundary and symbol are wrapped in one-element arrays. currentValue holds
            // every sub-value of a LogParameter (three sub-values give three entries) and one
            // value otherwise. Decimal places come only from a RangeParameter and are 0 for
            // anything else.
            return new RangeParam
            {
                groupNum = parameter.GroupNumber,
                paramNum = parameter.ParameterNumber,
                currentValue = parameter is LogParameter log ? log.SubValues.Select(v => v.AsInt).ToArray() : new[] { parameter.ValueRaw.AsInt },
                units = parameter.Units,
                max = new[] { parameter.MaxRaw.AsInt },
                min = new[] { parameter.MinRaw.AsInt },
                boundary = new[] { (byte)parameter.Boundary },
                symbol = new[] { (byte)parameter.Symbol },
                visible = parameter.IsVisible,
                @decimal = parameter is RangeParameter range ? range.DecimalPlaces : 0,
                userValue = parameter.UserDefaultRaw.AsInt
            };
        }
    }
}

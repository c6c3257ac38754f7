/*
 * Represents an Optistick reached over a connection. It uses Smart storage for BLE and BLE-dongle
 * links and the classic storage for any other link. Instances come only from CreateOptiStick,
 * which reads the stick's information before returning it. Each storage job goes through Run,
 * which starts the connection, runs the job, and stops the connection even when the job throws.
 * Stored drive sets live in family slots (E for E2 and E3, Eco, and P for any other type).
 * Parameters map to words with OptiDriveLegacy.SetIndex, so a stick set and a drive set share one
 * layout.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using BelsaBex.Ots.Devices.Services;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// An Optistick, classic or Smart: it copies a generation 2 drive's parameter set (one per
    /// drive family: E, P, Eco) and a PLC program. A Smart stick locks the drives behind it.
    /// </summary>
    public class OptiStickLegacy : Device, IOption
    {
        #region Fields
        /// <summary>
        /// Chosen once in the constructor from the link type, and never replaced afterwards.
        /// </summary>
        private readonly OptistickStorageGen2 _stick;
        #endregion

        #region Constructor
        private OptiStickLegacy(CommsConnection connection, ILuaService luaService)
        {
            // The connection is handed to ConnectionManager, so Run, the lock calls and the
            // monitor all use the same link as the storage object.
            ConnectionManager.UpdateConnection(connection);
            LuaService = luaService;
            // A BLE or BLE-dongle link means a Smart stick; any other link gets the classic
            // storage.
            _stick = connection.Settings.IsBle || connection.Settings.IsBleDongle ? new OptistickSmart(connection) : new Optistick2(connection);
        }

        /// <summary>
        /// The stick on a link, with what it tells of itself.
        /// </summary>
        public static async Task<OptiStickLegacy> CreateOptiStick(CommsConnection connection, ILuaService luaService, CancellationToken token)
        {
            var optistick = new OptiStickLegacy(connection, luaService);
            await optistick.InitialiseValues(token).ConfigureAwait(false);
            return optistick;
        }
        #endregion

        #region Properties
        public ILuaService LuaService { get; }

        /// <summary>
        /// Set by InitialiseValues, and null until that completes.
        /// </summary>
        public OptistickInformation OptistickInformation { get; private set; }

        /// <summary>
        /// The name a Smart stick advertises.
        /// </summary>
        public string Name { get; set; } = string.Empty;

        /// <summary>
        /// Read from the connection on each access rather than kept here.
        /// </summary>
        public OptistickSmartStatus Status => ConnectionManager.Connection.OptistickStatus;

        /// <summary>
        /// Follows the connection type of the address. A null address, or any type not listed,
        /// counts as Analog.
        /// </summary>
        public OptionType OptionType => ConnectionAddress?.Type switch
        {
            ConnectionType.BluetoothLowEnergy or ConnectionType.BluetoothLowEnergyDongle => OptionType.OptistickSmart,
            ConnectionType.BluetoothClassic => OptionType.BluetoothClassic,
            _ => OptionType.Analog
        };

        /// <summary>
        /// Empty until the stick's information has been read.
        /// </summary>
        public string DeviceName => OptistickInformation?.OptistickType.ToString() ?? string.Empty;

        /// <summary>
        /// The invariant culture keeps the version text the same under any UI culture.
        /// </summary>
        public string Version => OptistickInformation?.AppVersion.ToString(CultureInfo.InvariantCulture) ?? string.Empty;

        /// <summary>
        /// A stick reports no trips.
        /// </summary>
        public IEnumerable<Trip> Trips => Enumerable.Empty<Trip>();
        #endregion

        #region Methods
        public Task InitialiseValues() => InitialiseValues(CancellationToken.None);

        private async Task InitialiseValues(CancellationToken token)
        {
            // Only a Smart stick has a display name; a classic stick leaves Name as it was.
            OptistickInformation = await Run(() => _stick.ReadOptistickInformationAsync(token)).ConfigureAwait(false);
            if (_stick is OptistickSmart smart)
            {
                Name = smart.GetDisplayDeviceName;
            }
        }

        /// <summary>
        /// A new legacy manager is made on the current connection for each call.
        /// </summary>
        public IParameterMonitor GetParameterMonitor(string name) => new LegacyOptidriveManager(ConnectionManager.Connection).GetParameterMonitor(DeviceAddress, name);

        public Task<byte[]> ReadPlc(IProgress<ProgressModel> progress) => Run(() => _stick.ReadPlc(progress, CancellationToken.None));

        public Task WritePlc(IProgress<ProgressModel> progress, string filePath) => Run(() => _stick.WritePlc(progress, filePath, CancellationToken.None));

        /// <summary>
        /// Whether the stick itself is locked: only a Smart stick locks, and tells it over its link.
        /// </summary>
        public async Task<LockedStatus> GetLockedStatus()
            => await ConnectionManager.GetWriteLockedState().ConfigureAwait(false) == LockedStatus.Unlocked ? LockedStatus.NotLocked : LockedStatus.Locked;

        public Task UnLock() => ConnectionManager.Unlock();

        public Task UpdateOptistickName()
        {
            // A classic stick has no advertised name, so this throws before the link is opened.
            if (_stick is not OptistickSmart smart)
            {
                throw new NotSupportedException("Only an Optistick Smart has a name");
            }
            // Sends the current value of the Name property as the advertised name.
            return Run(() => smart.ChangeAdvertisedNameAsync(Name, CancellationToken.None));
        }

        /// <summary>
        /// The drive the stick holds for a drive family, made from its definition; null when the
        /// stick holds none or no definition knows it.
        /// </summary>
        public async Task<IDrive> ReadSingleStoredDriveInfo(IProgress<ProgressModel> progress, IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaService luaService, OptiDriveType type)
        {
            // Reads the slot for the family; the progress reporter is passed through to the read.
            var stored = await ReadStoredAsync(progress, type).ConfigureAwait(false);
            // A null stored set, a missing DriveInfo, or no definition for the stored id code and
            // IO firmware version all give null.
            var definition = stored?.DriveInfo == null ? null : repro.GetDefinition((ushort)stored.DriveInfo.IdCode, new IdlVersion(stored.DriveInfo.IoFirmwareVersion));
            if (definition == null)
            {
                return null;
            }

            var info = stored.DriveInfo;
            // The stored rating code selects both the rating and the type name. The drive is
            // marked as coming from an Optistick.
            var drive = new OptiDriveLegacy(definition, repro.GetRating(definition, (ushort)info.RatingCode), DriveFactory.GetDriveTypeName(definition, (ushort)info.RatingCode),
                luaService, favourites, DriveSource.Optistick)
            {
                Name = info.DriveName ?? string.Empty,
                SerialNumber = info.SerialNumber ?? string.Empty,
                IoVersion = new IdlVersionXml(new IdlVersion(info.IoFirmwareVersion))
            };
            // Group 0 parameters are skipped, since SetIndex gives a negative word for them.
            foreach (var parameter in drive.ParameterManager.Parameters.OfType<Parameter>().Where(p => p.GroupNumber > 0))
            {
                var index = OptiDriveLegacy.SetIndex(parameter);
                // An index past the stored set leaves the parameter without a value from the
                // stick.
                if (index < stored.ParameterValues.Length)
                {
                    parameter.ValueRaw = new ValueWithStatus(stored.ParameterValues[index].ParameterValue);
                }
                // User default values are optional in a stored set. When they are absent,
                // HasUserDefaults is set false below.
                if (stored.UserDefaultValues != null && index < stored.UserDefaultValues.Length)
                {
                    parameter.UserDefaultRaw = new ValueWithStatus(stored.UserDefaultValues[index].ParameterValue);
                }
            }
            drive.HasUserDefaults = stored.UserDefaultValues != null;
            return drive;
        }

        /// <summary>
        /// Stores a drive's parameter values in the stick's slot for its family (E, P or Eco), over
        /// the set that slot holds.
        /// </summary>
        public async Task WriteSingleDriveToStorage(IProgress<ProgressModel> progress, OptiDriveLegacy drive)
        {
            var type = drive.DriveType;
            // The slot is read first, so words with no matching parameter, and each word's
            // visibility flag, keep what the stick held.
            var stored = await ReadStoredAsync(null, type).ConfigureAwait(false);
            foreach (var parameter in drive.ParameterManager.Parameters.OfType<Parameter>().Where(p => p.GroupNumber > 0 && OptiDriveLegacy.SetIndex(p) < stored.ParameterValues.Length))
            {
                var index = OptiDriveLegacy.SetIndex(parameter);
                stored.ParameterValues[index] = new ParameterSetValue(parameter.ValueRaw.AsInt, stored.ParameterValues[index].IsVisible);
            }
            stored.DriveInfo.IdCode = drive.IdCode;
            // Without a rating on the drive, the stick's stored rating code is kept.
            stored.DriveInfo.RatingCode = drive.Rating?.Code ?? stored.DriveInfo.RatingCode;
            stored.DriveInfo.DriveName = drive.Name ?? string.Empty;
            stored.DriveInfo.DriveType = type;
            // A drive with no firmware version known (a virtual drive) is stored at its database's version, so it reads back.
            stored.DriveInfo.IoFirmwareVersion = Math.Max(drive.IoVersion.IdlVersion.GetLegacyVersionNumber(), drive.DatabaseVersion.IdlVersion.GetLegacyVersionNumber());
            // E2 and E3 go to the E slot, Eco to its own slot, and any other type to the P slot.
            // This matches ReadStoredAsync, so a write lands where a later read looks.
            await Run(() => type switch
            {
                OptiDriveType.E2 or OptiDriveType.E3 => _stick.WriteParametersE(stored, progress, CancellationToken.None),
                OptiDriveType.Eco => _stick.WriteParametersEco(stored, progress, CancellationToken.None),
                _ => _stick.WriteParametersP(stored, progress, CancellationToken.None)
            }).ConfigureAwait(false);
        }

        /// <summary>
        /// The set the stick holds in the slot of a drive family.
        /// </summary>
        private Task<OptistickDriveInfo> ReadStoredAsync(IProgress<ProgressModel> progress, OptiDriveType type) => Run(() => type switch
        {
            OptiDriveType.E2 or OptiDriveType.E3 => _stick.ReadParametersE(progress, CancellationToken.None),
            OptiDriveType.Eco => _stick.ReadParametersEco(progress, CancellationToken.None),
            _ => _stick.ReadParametersP(progress, CancellationToken.None)
        });

        /// <summary>
        /// Each job holds the link open for its length.
        /// </summary>
        private async Task<T> Run<T>(Func<Task<T>> job)
        {
            // If Start throws, the job does not run and Stop is not called. Once Start succeeds,
            // Stop(false) runs in the finally block whether the job returns or throws.
            await ConnectionManager.Connection.Start().ConfigureAwait(false);
            try
            {
                return await job().ConfigureAwait(false);
            }
            finally
            {
                await ConnectionManager.Connection.Stop(false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Wraps a job without a result in one that returns true, so that a single Run body handles
        /// both kinds of job.
        /// </summary>
        private Task Run(Func<Task> job) => Run(async () => { await job().ConfigureAwait(false); return true; });

        /// <summary>
        /// With no address the friendly name part is empty text.
        /// </summary>
        public override string ToString() => $"Optistick {ConnectionAddress?.FriendlyName}";
        #endregion
    }
}

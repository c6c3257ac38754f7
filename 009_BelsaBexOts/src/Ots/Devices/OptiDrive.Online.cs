/*
 * Connects a generation 3 drive's base-class operations to an OptidriveManager, which is built
 * when first used and dropped on ResetProtocol so that the next use builds a new one. A status
 * poll reads only the trip-code and PowerSource parameters in one request, and pings the drive
 * instead when the definition has neither. Parameter reads and writes go by object id, and a read
 * value is kept only when its status is Ok. Start, stop and speed reference throw
 * NotSupportedException. After a firmware update the versions are read back from the drive.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 3 drive on its link, through the drive manager: parameters by their object ids,
    /// the trip from the parameter shown as a trip code, the power source from PowerSource.
    /// </summary>
    public partial class OptiDrive
    {
        /// <summary>
        /// Null until Manager is first read, and again after ResetProtocol.
        /// </summary>
        private OptidriveManager _manager;

        /// <summary>
        /// Without a link (a drive from a file) the manager talks to no drive, and its scope poll
        /// delay reads 0.
        /// </summary>
        internal OptidriveManager Manager => _manager ??= ConnectionManager.IsCommuncationsSetup ? new OptidriveManager(ConnectionManager.Connection) : new OptidriveManager();

        /// <summary>
        /// The flags of the drive's state, e.g. whether it waits for firmware.
        /// </summary>
        public DriveStatus Status { get; internal set; }

        /// <summary>
        /// The next Manager read builds a fresh manager, taking whatever link the ConnectionManager
        /// holds at that moment.
        /// </summary>
        protected override void ResetProtocol() => _manager = null;

        protected override Task PingDriveAsync(DeviceAddress address, CancellationToken token) => Manager.PingAsync(address, token);

        /// <summary>
        /// Reads just the two values a poll needs, in a single request, rather than the whole
        /// parameter set.
        /// </summary>
        protected override async Task ReadStatusAsync(CancellationToken token)
        {
            // The trip parameter is found by its display format, not by its name, and the first
            // match wins.
            var trip = ParameterManager.Parameters.FirstOrDefault(p => p.DisplayFormat == ParameterDisplayFormat.TripCode);
            var power = ParameterManager.GetParameter("PowerSource");
            // Null entries are dropped, so ids holds 0, 1 or 2 object ids, with trip before power.
            var ids = new[] { trip, power }.Where(p => p != null).Select(p => p.ObjectId).ToArray();
            // With neither parameter defined there is nothing to read, but the drive is still
            // pinged so that the poll still talks to it.
            if (ids.Length == 0)
            {
                await Manager.PingAsync(DeviceAddress, token).ConfigureAwait(false);
                return;
            }

            var values = await Manager.ReadParametersAsync(DeviceAddress, ids, null, token).ConfigureAwait(false);
            // values[0] is the trip value only when trip is non-null. If only power is defined,
            // values[0] is the power value, and this branch is skipped by the trip != null check.
            if (trip != null && values[0].IsStatusOk)
            {
                SetTripCode(values[0].AsInt);
            }
            // values[^1] is the last entry, which is the power value in both layouts: ids [trip,
            // power] gives values[1], and ids [power] gives values[0].
            if (power != null && values[^1].IsStatusOk)
            {
                // The raw integer is taken directly as the PowerSource enum value.
                CurrentPowerSource = (PowerSource)values[^1].AsInt;
            }
        }

        #region Parameters
        /// <summary>
        /// Every parameter of the definition is read in one call, and values[i] answers
        /// parameters[i].
        /// </summary>
        protected override async Task ReadParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token)
        {
            var parameters = ParameterManager.Parameters.ToArray();
            var values = await Manager.ReadParametersAsync(DeviceAddress, parameters.Select(p => p.ObjectId).ToArray(), progress, token).ConfigureAwait(false);
            // The loop stops at the shorter array, so a short reply leaves the remaining
            // parameters untouched.
            for (var i = 0; i < parameters.Length && i < values.Length; i++)
            {
                // A value whose status is not Ok leaves the parameter's previous value in place.
                if (values[i].IsStatusOk)
                {
                    parameters[i].ValueRaw = values[i];
                }
            }
        }

        protected override Task WriteParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token)
        {
            // Only writable parameters are sent, each as its object id paired with its current raw
            // value.
            var values = WritableParameters.Select(p => new ObjectIdWithValue(p.ObjectId, p.ValueRaw)).ToArray();
            return Manager.WriteParameterSetAsync(DeviceAddress, values, token, progress);
        }

        protected override async Task<string> WriteParameterValueAsync(Parameter parameter)
        {
            var status = await Manager.WriteSingleParameterAsync(DeviceAddress, parameter.ObjectId, parameter.ValueRaw).ConfigureAwait(false);
            // Null means success. Any other status is returned as its name, which serves as the
            // error text.
            return status == ValueStatus.Ok ? null : status.ToString();
        }

        protected override Task<bool> UserDefaultAsync(bool includeFieldbusSettings) => Manager.UserDefaultAsync(DeviceAddress, includeFieldbusSettings);

        protected override Task<bool> FactoryDefaultAsync() => Manager.FactoryDefaultAsync(DeviceAddress);

        public override IParameterMonitor GetParameterMonitor(string name) => new DriveParameterMonitor(Manager.GetParameterMonitor(DeviceAddress, name));

        /// <summary>
        /// A generation 3 drive supports neither a PLC read nor a name write, so these calls throw
        /// instead of doing nothing.
        /// </summary>
        public override Task ReadPlcFromDrive(IProgress<ProgressModel> progress, CancellationToken token)
            => throw new NotSupportedException("A generation 3 drive keeps no PLC program");

        public override Task WriteNameToDrive() => throw new NotSupportedException("A generation 3 drive keeps no name");

        protected override Task WinkAsync() => Manager.WinkAsync(DeviceAddress);
        #endregion

        #region Drive control
        /// <summary>
        /// Start, stop and speed reference are refused here. Of the control calls, only reset
        /// reaches the drive.
        /// </summary>
        internal override Task StartDriveAsync() => throw new NotSupportedException("A generation 3 drive is started by its own control source");

        internal override Task StopDriveAsync() => throw new NotSupportedException("A generation 3 drive is stopped by its own control source");

        internal override Task ResetDriveAsync() => Manager.ResetAsync(DeviceAddress);

        internal override Task SetSpeedReferenceAsync(int speed) => throw new NotSupportedException("A generation 3 drive takes its speed from its own control source");

        /// <summary>
        /// Shows the active trip code while one is set, and otherwise the status flags.
        /// </summary>
        internal override string StatusText => CurrentTrip == null ? Status.ToString() : CurrentTrip.Code.ToString();
        #endregion

        #region Firmware
        /// <summary>
        /// The file extensions this generation's IO and DSP firmware images carry.
        /// </summary>
        public override string IoFirmwareExtension => "iofw";

        public override string DspFirmwareExtension => "upgx";

        public override FirmwareFileInformation GetFileinformation(string filePath) => Manager.GetFileInformation(filePath);

        public override Task<FirmwareFileInformation[]> GetUpdateCandidatesAsync(string folderPath, IProgress<ProgressModel> progress, CancellationToken token)
            => Manager.CheckFolderForCompatibleFirmwareFilesAsync(DeviceAddress, folderPath, progress, token);

        /// <summary>
        /// After the update the drive's model information is read again, so IoVersion and
        /// PowerVersion hold what the drive reports rather than what was requested.
        /// </summary>
        protected override async Task UpdateFirmwareAsync(string ioFirmwarePath, string powerFirmwarePath, IProgress<ProgressModel> progress, CancellationToken token)
        {
            await Manager.UpdateDriveFirmwareAsync(DeviceAddress, ioFirmwarePath, powerFirmwarePath, progress, token).ConfigureAwait(false);
            var info = await Manager.ReadDriveModelInfoAsync(DeviceAddress).ConfigureAwait(false);
            IoVersion = new IdlVersionXml(new IdlVersion(info.IoVersion, string.Empty));
            PowerVersion = new IdlVersionXml(new IdlVersion(info.PsVersion, string.Empty));
        }
        #endregion
    }
}

/*
 * Connects a generation 1 or 2 drive's base-class operations to a LegacyOptidriveManager, which is
 * built when first used and dropped on ResetProtocol. A status poll reads a status block, applies
 * its trip code, and raises a status change only when the status value differs from the previous
 * poll. Parameter values travel as a whole set addressed through SetIndex, and group 0 comes from
 * a separate read-only list. Writing reads the drive's set first and overwrites only the words of
 * writable parameters. PLC presence is checked on going online and again after the values are
 * read.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A generation 1 or 2 drive on its link, through the legacy drive manager. Its parameter set
    /// holds parameter Pg-nn at word (g - 1) * 50 + nn - 1; group 0 is read from the read-only
    /// parameters at index nn.
    /// </summary>
    public partial class OptiDriveLegacy
    {
        /// <summary>
        /// Null until Manager is first read, and again after ResetProtocol. The next read builds a
        /// manager on the connection current at that time.
        /// </summary>
        private LegacyOptidriveManager _manager;

        internal LegacyOptidriveManager Manager => _manager ??= new LegacyOptidriveManager(ConnectionManager.Connection);

        /// <summary>
        /// The state the drive last reported.
        /// </summary>
        public DriveStatusData StatusData { get; private set; } = new DriveStatusData();

        public LegacyDriveStatus Status => StatusData.Status;

        protected override void ResetProtocol() => _manager = null;

        protected override Task PingDriveAsync(DeviceAddress address, CancellationToken token) => Manager.PingAsync(address, token);

        /// <summary>
        /// Only P2 and Eco drives are asked for PLC information. For any other type the &amp;&amp;
        /// short-circuits, and HasPlcProgram becomes false without a read. A download count above
        /// zero counts as a program being present.
        /// </summary>
        protected override async Task OnGoingOnlineAsync(CancellationToken token)
        {
            HasPlcProgram = DriveType is OptiDriveType.P2 or OptiDriveType.Eco
                            && (await Manager.ReadPlcInformationAsync(DeviceAddress, token).ConfigureAwait(false)).DownloadCount > 0;
        }

        protected override async Task ReadStatusAsync(CancellationToken token)
        {
            var status = await Manager.ReadDriveStatusAsync(DeviceAddress, token).ConfigureAwait(false);
            // The comparison runs before StatusData is replaced, so the new status is compared
            // with the previous poll's.
            var changed = status.Status != StatusData.Status;
            StatusData = status;
            // The trip code is applied on every poll, whether or not the status changed.
            SetTripCode(status.TripCode);
            if (changed)
            {
                RaiseStatusChanged();
            }
        }

        /// <summary>
        /// Group g, number nn maps to word (g - 1) * 50 + nn - 1: P1-01 is word 0, and P2-05 is
        /// word 54. Group 0 gives nn - 51, which is negative for nn up to 50, so every caller
        /// handles group 0 apart or filters it out.
        /// </summary>
        internal static int SetIndex(Parameter parameter) => (parameter.GroupNumber - 1) * 50 + parameter.ParameterNumber - 1;

        #region Parameters
        protected override async Task ReadParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token)
        {
            // Reads the drive's whole parameter set, reporting progress as it goes.
            var set = await Manager.ReadParameterSetAsync(DeviceAddress, progress, token).ConfigureAwait(false);
            // 003 reads the read-only parameters of the E3 and the P2 family only
            var readOnly = DriveType is OptiDriveType.E3 or OptiDriveType.P2 or OptiDriveType.Eco
                ? await Manager.ReadReadOnlyParametersAsync(DeviceAddress, null, token).ConfigureAwait(false)
                : [];
            // Only Parameter instances are mapped. Any other entries keep their values.
            foreach (var parameter in ParameterManager.Parameters.OfType<Parameter>())
            {
                // Group 0 looks up readOnly by parameter number, and other groups look up the set
                // word at SetIndex. An index past the end of either array gives null, and the
                // parameter keeps its old value. For example, P1-10 reads set word 9, and group 0
                // number 3 reads readOnly[3]. Types other than E3, P2 and Eco get an empty
                // readOnly, so their group 0 parameters are never updated.
                int? value = parameter.GroupNumber == 0
                    ? parameter.ParameterNumber < readOnly.Length ? readOnly[parameter.ParameterNumber] : null
                    : SetIndex(parameter) < set.ParameterValues.Length ? set.ParameterValues[SetIndex(parameter)].ParameterValue : null;
                if (value != null)
                {
                    parameter.ValueRaw = new ValueWithStatus(value.Value);
                }
            }
            // read with the values, since a clone asks it next (only the P2 family keeps a PLC program)
            HasPlcProgram = DriveType is OptiDriveType.P2 or OptiDriveType.Eco
                            && (await Manager.ReadPlcInformationAsync(DeviceAddress, token).ConfigureAwait(false)).DownloadCount > 0;
            // A blank drive name leaves Name unchanged; any other name is stored trimmed.
            if (!string.IsNullOrWhiteSpace(set.DriveName))
            {
                Name = set.DriveName.Trim();
            }
        }

        /// <summary>
        /// The drive's own set, with the value of each parameter put in its word.
        /// </summary>
        protected override async Task WriteParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token)
        {
            // The set is read back first, so words with no writable parameter keep the values the
            // drive already holds.
            var set = await Manager.ReadParameterSetAsync(DeviceAddress, null, token).ConfigureAwait(false);
            foreach (var parameter in WritableParameters.Where(p => p.GroupNumber > 0 && SetIndex(p) < set.ParameterValues.Length))
            {
                var index = SetIndex(parameter);
                // Only the value is replaced. The word's IsVisible flag is kept from the drive's
                // own set.
                set.ParameterValues[index] = new ParameterSetValue(parameter.ValueRaw.AsInt, set.ParameterValues[index].IsVisible);
            }
            // A null Name is sent as an empty string.
            set.DriveName = Name ?? string.Empty;
            // The id code and rating code are sent with the set, and a missing rating sends 0.
            await Manager.WriteParameterSetAsync(DeviceAddress, set, IdCode, Rating?.Code ?? 0, progress, token).ConfigureAwait(false);
        }

        protected override async Task<string> WriteParameterValueAsync(Parameter parameter)
        {
            await Manager.WriteSingleParameterAsync(DeviceAddress, parameter.GroupNumber, parameter.ParameterNumber, parameter.SubIndex, parameter.ValueRaw.AsInt).ConfigureAwait(false);
            // Null means success. A failure can only show up as an exception from the manager call
            // above.
            return null;
        }

        protected override async Task<bool> UserDefaultAsync(bool includeFieldbusSettings)
        {
            await Manager.UserDefaultDriveAsync(DeviceAddress).ConfigureAwait(false);
            // True once the call completes, since failure can only show up as an exception.
            return true;
        }

        protected override async Task<bool> FactoryDefaultAsync()
        {
            await Manager.FactoryDefaultDriveAsync(DeviceAddress).ConfigureAwait(false);
            return true;
        }

        public override IParameterMonitor GetParameterMonitor(string name) => new DriveParameterMonitor(Manager.GetParameterMonitor(DeviceAddress, name));

        /// <summary>
        /// Runs the read through OnLinkAsync and keeps the program it returns in PlcProgram.
        /// </summary>
        public override Task ReadPlcFromDrive(IProgress<ProgressModel> progress, CancellationToken token)
            => OnLinkAsync(async () => PlcProgram = await Manager.ReadPlcProgramInDriveAsync(DeviceAddress, progress, token).ConfigureAwait(false));

        protected override Task WritePlcAsync(byte[] program, IProgress<ProgressModel> progress, CancellationToken token)
            => Manager.WritePlcProgramInDriveAsync(DeviceAddress, program, progress, token);

        public override Task WriteNameToDrive() => Manager.WriteDriveNameAsync(DeviceAddress, Name ?? string.Empty);

        protected override Task WinkAsync() => Manager.WinkAsync(DeviceAddress);
        #endregion

        #region Drive control
        internal override Task StartDriveAsync() => Manager.StartDriveAsync(DeviceAddress);

        internal override Task StopDriveAsync() => Manager.StopDriveAsync(DeviceAddress);

        internal override Task ResetDriveAsync() => Manager.ResetDriveAsync(DeviceAddress);

        internal override Task SetSpeedReferenceAsync(int speed) => Manager.SetSpeedReferenceAsync(DeviceAddress, speed);

        /// <summary>
        /// Always the status value, even while the drive is tripped.
        /// </summary>
        internal override string StatusText => StatusData.Status.ToString();
        #endregion

        #region Firmware
        /// <summary>
        /// The file extensions this generation's IO and DSP firmware images carry.
        /// </summary>
        public override string IoFirmwareExtension => "upghs";

        public override string DspFirmwareExtension => "upgxs";

        public override FirmwareFileInformation GetFileinformation(string filePath) => Manager.GetFileInformation(filePath);

        /// <summary>
        /// Compatible files are looked for in automatic update mode.
        /// </summary>
        public override Task<FirmwareFileInformation[]> GetUpdateCandidatesAsync(string folderPath, IProgress<ProgressModel> progress, CancellationToken token)
            => Manager.CheckFolderForCompatibleFirmwareFilesAsync(DeviceAddress, DriveUpdateMode.Automatic, folderPath, progress, token);

        protected override async Task UpdateFirmwareAsync(string ioFirmwarePath, string powerFirmwarePath, IProgress<ProgressModel> progress, CancellationToken token)
        {
            await Manager.UpgradeDriveFirmwareAsync(DeviceAddress, DriveUpdateMode.Automatic, ioFirmwarePath, powerFirmwarePath, true, progress, token).ConfigureAwait(false);
            // After the upgrade the drive is discovered again, and the IO and power firmware
            // versions it reports replace the stored ones.
            var info = await Manager.DiscoverDriveAsync(DeviceAddress, token).ConfigureAwait(false);
            IoVersion = new IdlVersionXml(new IdlVersion(info.IoFirmwareVersion));
            PowerVersion = new IdlVersionXml(new IdlVersion(info.PsFirmwareVersion));
        }
        #endregion
    }
}

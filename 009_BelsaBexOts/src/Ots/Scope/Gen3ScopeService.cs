/*
 * Runs a generation 3 drive's scope through the OptidriveManager at a device address, both fetched
 * through delegates on every call. Channels are drive parameters with subindex 0 and a positive
 * scope index. ConfigureAsync packs the current operation's settings and channel indexes into a
 * config file sent to the drive. Arming sets a local flag that ReadMonitorInfoAsync combines with
 * the drive's own armed state to detect a finished triggered capture; ReadTriggerData and
 * StopAsync clear that flag again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Scope;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// The scope of a generation 3 drive: its configuration and header are files in the drive, it
    /// is armed by a parameter, and it records any parameter.
    /// </summary>
    public class Gen3ScopeService : ScopeService
    {
        #region Fields
        /// <summary>
        /// Both are invoked on each use, so a replaced manager or changed address is picked up
        /// without rebuilding the service.
        /// </summary>
        private readonly Func<OptidriveManager> _manager;
        private readonly Func<DeviceAddress> _address;
        /// <summary>
        /// Set after the drive accepts the arm request, cleared on stop or once trigger data is
        /// read.
        /// </summary>
        private bool _isTriggerArmed;
        #endregion

        public Gen3ScopeService(Func<OptidriveManager> manager, Func<DeviceAddress> address, Func<bool> isOnline, IParameterManager parameters, IEnumerable<Trip> trips)
            : base(isOnline, parameters, trips)
        {
            _manager = manager;
            _address = address;
        }

        #region Properties
        public override int ScopeGeneration => 3;

        public override int NumberOfSupportedScopeChannels => 8;

        public override int ScopePollDelay
        {
            get => _manager().ScopePollDelay;
            set => _manager().ScopePollDelay = value;
        }

        protected override IEnumerable<TriggerOption.Option> Options => new[] { TriggerOption.Option.Channel, TriggerOption.Option.DigitalInput, TriggerOption.Option.Parameter };
        #endregion

        #region Configuration
        /// <summary>
        /// Every parameter of the drive; those the drive keeps hidden are offered apart.
        /// </summary>
        protected override IEnumerable<IScopeChannel> CreateChannels()
        {
            // Index 0 means "off", so only positive indexes qualify; hidden parameters become
            // RomanScopeChannel instead of ScopeParameter.
            return Parameters.Parameters.Where(p => p.SubIndex == 0 && ScopeParameter.GetIndex(p) > 0)
                .Select(p => p.IsVisible ? new ScopeParameter(p) : new RomanScopeChannel(p));
        }

        public override void UpdateOperationsLists(ScopeOperation operation)
        {
            // The same filter as CreateChannels, so the trigger parameter list matches the
            // recordable channels.
            operation.AvailableParameters = Parameters.Parameters.Where(p => p.SubIndex == 0 && ScopeParameter.GetIndex(p) > 0).ToList();
            base.UpdateOperationsLists(operation);
        }

        protected override Task ConfigureAsync()
        {
            // Reads Operation once so every field below comes from the same operation.
            var operation = Operation;
            return _manager().ConfigureScopeInDriveAsync(_address(), new ScopeConfigFile
            {
                SamplePeriod = operation.SampleTime * 1000u,
                CaptureMode = (byte)(operation.IsContinuousCapture ? 1 : 0),
                PreTriggerPerCent = operation.PreTrigger,
                TriggerSource = (ScopeConfigFile.DriveTriggerSource)(operation.SelectedTriggerOption?.OptionValue ?? 0),
                TriggerDigitalInput = operation.SelectedDigitalInput,
                TriggerChannelNumber = operation.SelectedChannel,
                TriggerParameterId = operation.SelectedParameter != null ? ScopeParameter.GetIndex(operation.SelectedParameter) : operation.TriggerParameterId,
                TriggerLevel = (uint)operation.TriggerLevel,
                TriggerSlope = (byte)(operation.IsRisingEdge ? 1 : 0),
                TriggerTripCode = operation.SelectedTrip,
                ChannelSources = Channels.Select(c => (ObjectIdentifier)new IdlParameterObject(c.Index / 100, c.Index % 100)).ToArray()
            });
        }

        public override async Task<List<IScopeChannel>> ReadCurrentScopeConfig(ScopeOperation operation)
        {
            var info = await _manager().ReadCurrentScopeConfigAsync(_address()).ConfigureAwait(false);
            // The lists are refreshed first so ReadScopeInfo matches the drive's configuration
            // against the current available channels.
            UpdateOperationsLists(operation);
            Channels = operation.ReadScopeInfo(GetAvailableScopeChannels(), info, null);
            Operation = operation;
            return Channels;
        }
        #endregion

        #region Capture
        public override async Task ArmTrigger()
        {
            // The flag is set only after the call completes, so a failed arm leaves it false.
            await _manager().ArmScopeAsync(_address(), true).ConfigureAwait(false);
            _isTriggerArmed = true;
        }

        protected override Task RunAsync(Action<ScopeDataStream> dataAction, CancellationToken token)
            => _manager().StartScopeAsync(_address(), dataAction, token);

        protected override Task StopAsync(bool wasRunning)
        {
            _isTriggerArmed = false;
            // A running capture is stopped, while an idle one only has its pending trigger
            // disarmed.
            return wasRunning ? _manager().StopScopeAsync(_address()) : _manager().ArmScopeAsync(_address(), false);
        }

        public override async Task ReadTriggerData(IProgress<ProgressModel> progress, CancellationToken token, Action<ScopeDataStream> dataAction)
        {
            var data = await _manager().ReadScopeTriggerDataAsync(_address(), progress, token).ConfigureAwait(false);
            // Cleared so the same capture is not reported as available again.
            _isTriggerArmed = false;
            dataAction(data);
        }

        /// <summary>
        /// The drive disarms once a triggered capture is complete.
        /// </summary>
        protected override async Task<ScopeMonitorInfo> ReadMonitorInfoAsync(CancellationToken token)
        {
            var isArmed = await _manager().IsScopeArmedAsync(_address()).ConfigureAwait(false);
            var isContinuous = IsScopeRunning || Operation.IsContinuousCapture;
            // For example, armed here but no longer armed in the drive means data is available,
            // with status NotAvailable; an armed drive reports Capturing when continuous,
            // otherwise Idle.
            return new ScopeMonitorInfo
            {
                IsContinuousCapture = isContinuous,
                IsTriggerDataAvailable = _isTriggerArmed && !isArmed,
                Status = !isArmed ? ScopeStatus.NotAvailable : isContinuous ? ScopeStatus.Capturing : ScopeStatus.Idle
            };
        }
        #endregion
    }
}

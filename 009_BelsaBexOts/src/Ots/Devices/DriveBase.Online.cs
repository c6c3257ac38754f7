using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using Nito.AsyncEx;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// What the drives of every generation do on their link: going online, polling the drive's
    /// state while online (a drive that stops answering goes to ReConnect, and offline once it has
    /// missed ReconnectAttempts polls), moving parameters to and from the drive, and firmware. The
    /// protocol of each generation is in its own class.
    /// </summary>
    public abstract partial class DriveBase
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<DriveBase>();
        private CancellationTokenSource _pollCancel;
        private Task _poll;
        private readonly AsyncLock _writeLock = new AsyncLock();
        private IDriveControlService _driveControl;
        private IAsyncRelayCommand _winkCommand;
        private Trip _currentTrip;
        private PowerSource _currentPowerSource;
        #endregion

        #region Events
        public event EventHandler<CommunicationsAddressEventArgs> OnCommunicationsUpdated;
        public event EventHandler StatusChanged;
        public event EventHandler TripChanged;
        public event EventHandler PowerSourceChanged;
        public event EventHandler<FirmwareUpdatedEventArgs> FirmwareUpdated;
        #endregion

        #region Settings
        /// <summary>
        /// How often the drive's state is read while online.
        /// </summary>
        public static TimeSpan StatusPollInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        /// <summary>
        /// How many polls in a row may go unanswered before the drive is taken offline.
        /// </summary>
        public static int ReconnectAttempts { get; set; } = 3;
        #endregion

        #region Connection
        public void UpdateComms(CommsConnection connection)
        {
            ConnectionManager.UpdateConnection(connection);
            ResetProtocol();
            OnCommunicationsUpdated?.Invoke(this, new CommunicationsAddressEventArgs(ConnectionAddress));
        }

        public async Task<bool> IsAddressAvailableOnNetwork(int address)
        {
            if (address == DeviceAddress.SlaveId)
            {
                return true;
            }
            try
            {
                await PingDriveAsync(DeviceAddress.AddressDrive((byte)address), CancellationToken.None).ConfigureAwait(false);
                return false;
            }
            catch (NoResponseException)
            {
                return true;
            }
        }

        /// <summary>
        /// Drops the protocol objects made for the old link.
        /// </summary>
        protected abstract void ResetProtocol();

        protected abstract Task PingDriveAsync(DeviceAddress address, CancellationToken token);
        #endregion

        #region Online state
        public bool IsFirmwareUpdating { get; private set; }

        public async Task GoOnLine()
        {
            if (OnlineMode == OnlineMode.Online)
            {
                return;
            }
            if (!ConnectionManager.IsCommuncationsSetup)
            {
                throw new DriveOfflineException($"{this} has no link");
            }

            OnlineMode = OnlineMode.Connecting;
            try
            {
                await ConnectionManager.Connection.Start().ConfigureAwait(false);
                await PingAsync().ConfigureAwait(false);
                await OnGoingOnlineAsync(CancellationToken.None).ConfigureAwait(false);
            }
            catch
            {
                await ConnectionManager.Connection.Stop(false).ConfigureAwait(false);
                OnlineMode = OnlineMode.Offline;
                throw;
            }
            OnlineMode = OnlineMode.Online;
            StartPolling();
        }

        public async Task GoOffLine()
        {
            var poll = StopPolling();
            if (OnlineMode != OnlineMode.Offline && ConnectionManager.IsCommuncationsSetup)
            {
                await ConnectionManager.Connection.Stop(false).ConfigureAwait(false);
            }
            // a status read still in flight ends first, so that it cannot leave the drive in ReConnect
            await (poll ?? Task.CompletedTask).ConfigureAwait(false);
            OnlineMode = OnlineMode.Offline;
        }

        public Task PingAsync() => OnLinkAsync(() => PingDriveAsync(DeviceAddress, CancellationToken.None));

        public void ShutDown()
        {
            _ = GoOffLine();
        }

        /// <summary>
        /// Reads what the drive tells only online, e.g. whether it holds a PLC program.
        /// </summary>
        protected virtual Task OnGoingOnlineAsync(CancellationToken token) => Task.CompletedTask;

        /// <summary>
        /// Reads the drive's state: its trip, status and power source.
        /// </summary>
        protected abstract Task ReadStatusAsync(CancellationToken token);

        private void StartPolling()
        {
            StopPolling();
            _pollCancel = new CancellationTokenSource();
            var token = _pollCancel.Token;
            _poll = Task.Run(() => PollAsync(token));
        }

        private Task StopPolling()
        {
            _pollCancel?.Cancel();
            _pollCancel = null;
            return Interlocked.Exchange(ref _poll, null);
        }

        /// <summary>
        /// Runs a job on the drive's link, started for it; the link counts its users, so an online
        /// drive keeps its link afterwards.
        /// </summary>
        protected async Task OnLinkAsync(Func<Task> job)
        {
            await ConnectionManager.Connection.Start().ConfigureAwait(false);
            try
            {
                await job().ConfigureAwait(false);
            }
            finally
            {
                await ConnectionManager.Connection.Stop(false).ConfigureAwait(false);
            }
        }

        private async Task PollAsync(CancellationToken token)
        {
            var missed = 0;
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await Task.Delay(StatusPollInterval, token).ConfigureAwait(false);
                    if (IsFirmwareUpdating)
                    {
                        continue;
                    }
                    await ReadStatusAsync(token).ConfigureAwait(false);
                    missed = 0;
                    if (OnlineMode == OnlineMode.ReConnect)
                    {
                        OnlineMode = OnlineMode.Online;
                    }
                }
                catch (Exception) when (token.IsCancellationRequested)
                {
                    return;
                }
                catch (Exception ex)
                {
                    Log.LogWarning(ex, "{Drive} did not answer", this);
                    if (++missed > ReconnectAttempts)
                    {
                        Log.LogError("{Drive} lost, going offline", this);
                        // not awaited: going offline waits for this poll to end
                        _ = GoOffLine();
                        return;
                    }
                    OnlineMode = OnlineMode.ReConnect;
                }
            }
        }

        protected void RaiseStatusChanged() => StatusChanged?.Invoke(this, EventArgs.Empty);
        #endregion

        #region State
        public Trip CurrentTrip => _currentTrip;

        public PowerSource CurrentPowerSource
        {
            get => _currentPowerSource;
            protected set
            {
                if (_currentPowerSource == value)
                {
                    return;
                }
                _currentPowerSource = value;
                PowerSourceChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Sets the trip the drive reports; code 0 is no trip.
        /// </summary>
        protected void SetTripCode(int code)
        {
            if ((_currentTrip?.Code ?? 0) == code)
            {
                return;
            }
            _currentTrip = code == 0 ? null : Trips.FirstOrDefault(t => t.Code == code) ?? new Trip { Code = code };
            TripChanged?.Invoke(this, EventArgs.Empty);
        }

        public IDriveControlService DriveControl => _driveControl ??= new DriveControlService(this);

        /// <summary>
        /// Does nothing while the drive is not online.
        /// </summary>
        public IAsyncRelayCommand WinkCommand => _winkCommand ??= new AsyncRelayCommand(() => OnlineMode == OnlineMode.Online ? WinkAsync() : Task.CompletedTask);

        protected abstract Task WinkAsync();

        public abstract Task WriteNameToDrive();
        #endregion

        #region Drive control
        internal abstract Task StartDriveAsync();

        internal abstract Task StopDriveAsync();

        internal abstract Task ResetDriveAsync();

        internal abstract Task SetSpeedReferenceAsync(int speed);

        /// <summary>
        /// The drive's state as the status line shows it.
        /// </summary>
        internal abstract string StatusText { get; }
        #endregion

        #region Options
        public ObservableCollection<IOption> ConnectedOptions { get; } = new ObservableCollection<IOption>();

        public IOption GetOptionByType(OptionType type) => ConnectedOptions.FirstOrDefault(o => o.OptionType == type);
        #endregion

        #region Parameters
        public virtual bool SupportsUserDefaults => true;

        public bool HasPlcProgram { get; protected set; }

        /// <summary>
        /// The PLC program last read from the drive.
        /// </summary>
        public byte[] PlcProgram { get; protected set; }

        protected IEnumerable<Parameter> WritableParameters => ParameterManager.Parameters.OfType<Parameter>().Where(p => !p.IsReadOnly);

        public async Task ReadParametersFromDrive(IProgress<ProgressModel> progress = null, CancellationToken token = default)
        {
            await OnLinkAsync(() => ReadParameterValuesAsync(progress, token)).ConfigureAwait(false);
            foreach (var parameter in ParameterManager.Parameters)
            {
                parameter.WriteRequired = false;
            }
        }

        public async Task WriteParametersToDrive(IProgress<ProgressModel> progress = null, CancellationToken token = default)
        {
            await WriteParameterValuesAsync(progress, token).ConfigureAwait(false);
            foreach (var parameter in ParameterManager.Parameters)
            {
                parameter.WriteRequired = false;
            }
        }

        /// <summary>
        /// Writes the parameters changed since the last read or write, one by one; a refused write
        /// is reported by OnParameterWriteFailed and stays marked. Online, a parameter is written
        /// so as soon as it is changed; one write of the changes runs at a time, and a value changed
        /// again while it was written stays marked for the write that change queued.
        /// </summary>
        public async Task WriteParametersWhichRequireIt()
        {
            using var writing = await _writeLock.LockAsync().ConfigureAwait(false);
            foreach (var parameter in WritableParameters.Where(p => p.WriteRequired).ToList())
            {
                try
                {
                    var written = parameter.ValueRaw.AsDecimal;
                    var refusal = await WriteParameterValueAsync(parameter).ConfigureAwait(false);
                    if (refusal == null)
                    {
                        if (parameter.ValueRaw.AsDecimal == written)
                        {
                            parameter.WriteRequired = false;
                        }
                        continue;
                    }
                    OnParameterWriteFailed?.Invoke(this, new ParameterWriteFailedEventArgs(parameter, parameter.DisplayValue, refusal));
                }
                catch (Exception ex) when (ex is not DriveOfflineException)
                {
                    Log.LogError(ex, "Failed to write {Parameter}", parameter.ParameterId);
                    OnParameterWriteFailed?.Invoke(this, new ParameterWriteFailedEventArgs(parameter, parameter.DisplayValue, ex.Message, ex));
                }
            }
        }

        public async Task<bool> UserDefaultDrive(bool includeFieldbusSettings)
        {
            var done = await UserDefaultAsync(includeFieldbusSettings).ConfigureAwait(false);
            await ReadParametersFromDrive().ConfigureAwait(false);
            return done;
        }

        public async Task<bool> FactoryDefaultDrive()
        {
            var done = await FactoryDefaultAsync().ConfigureAwait(false);
            await ReadParametersFromDrive().ConfigureAwait(false);
            return done;
        }

        /// <summary>
        /// Takes over the other drive's parameter values and writes them, with the drive's name and
        /// the PLC program read from the other drive, to the drive on its link; a drive without a
        /// link (a file's or a virtual drive) only keeps them.
        /// </summary>
        public async Task<DriveCloneStatus> CloneAsync(IProgress<ProgressModel> progress, IDrive source, CancellationToken token = default)
        {
            var status = CheckForCompatiblity(source);
            if (status != DriveCloneStatus.Ok)
            {
                return status;
            }
            // the changes are written below, not one by one as they are marked
            using var writing = await _writeLock.LockAsync(token).ConfigureAwait(false);

            foreach (var parameter in WritableParameters)
            {
                var from = source.ParameterManager.GetParameter(parameter.ObjectId);
                if (from != null && from.ValueRaw.AsDecimal != parameter.ValueRaw.AsDecimal)
                {
                    parameter.ValueRaw = from.ValueRaw;
                    parameter.WriteRequired = true;
                }
            }

            if (!ConnectionManager.IsCommuncationsSetup)
            {
                return DriveCloneStatus.Ok;
            }
            try
            {
                await OnLinkAsync(async () =>
                {
                    await WriteParametersToDrive(progress, token).ConfigureAwait(false);
                    if ((source as DriveBase)?.PlcProgram is { } plc)
                    {
                        await WritePlcAsync(plc, progress, token).ConfigureAwait(false);
                    }
                }).ConfigureAwait(false);
                return DriveCloneStatus.Ok;
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                Log.LogError(ex, "Failed to clone {Source} to {Drive}", source, this);
                return DriveCloneStatus.TransferFailed;
            }
        }

        protected abstract Task ReadParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token);

        protected abstract Task WriteParameterValuesAsync(IProgress<ProgressModel> progress, CancellationToken token);

        /// <summary>
        /// Writes a PLC program read from another drive, where the drive keeps one.
        /// </summary>
        protected virtual Task WritePlcAsync(byte[] program, IProgress<ProgressModel> progress, CancellationToken token) => Task.CompletedTask;

        /// <summary>
        /// Writes one value; the drive's refusal, or null when it took it.
        /// </summary>
        protected abstract Task<string> WriteParameterValueAsync(Parameter parameter);

        protected abstract Task<bool> UserDefaultAsync(bool includeFieldbusSettings);

        protected abstract Task<bool> FactoryDefaultAsync();

        public abstract IParameterMonitor GetParameterMonitor(string name);

        public abstract Task ReadPlcFromDrive(IProgress<ProgressModel> progress, CancellationToken token);
        #endregion

        #region Firmware
        public abstract string IoFirmwareExtension { get; }

        public abstract string DspFirmwareExtension { get; }

        public virtual bool SupportsFirmwareUpgrade => true;

        public abstract FirmwareFileInformation GetFileinformation(string filePath);

        public abstract Task<FirmwareFileInformation[]> GetUpdateCandidatesAsync(string folderPath, IProgress<ProgressModel> progress, CancellationToken token);

        /// <summary>
        /// Programs the drive over its link, started for the update (the drive is offline then);
        /// the state is not polled meanwhile.
        /// </summary>
        public async Task Update(IDriveDefinitionRepro repro, string ioFirmwarePath, string powerFirmwarePath, IProgress<ProgressModel> progress, CancellationToken token)
        {
            IsFirmwareUpdating = true;
            try
            {
                await OnLinkAsync(() => UpdateFirmwareAsync(ioFirmwarePath, powerFirmwarePath, progress, token)).ConfigureAwait(false);
            }
            finally
            {
                IsFirmwareUpdating = false;
            }
            FirmwareUpdated?.Invoke(this, new FirmwareUpdatedEventArgs(ioFirmwarePath, powerFirmwarePath));
        }

        /// <summary>
        /// Programs the drive, then reads the versions it now has.
        /// </summary>
        protected abstract Task UpdateFirmwareAsync(string ioFirmwarePath, string powerFirmwarePath, IProgress<ProgressModel> progress, CancellationToken token);
        #endregion
    }
}

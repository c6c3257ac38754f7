/*
 * Holds the state shared by every scope generation and runs the background work, leaving the drive
 * protocol to derived classes. ConfigureScope or ReadCurrentScopeConfig store the channels and the
 * operation, which the derived class then uses to arm, run and read. StartScope runs RunAsync on a
 * background task and raises ScopeStopped when it ends. StartMonitoringInfo starts a separate loop
 * that raises MonitorInfoUpdated with each reading. Each loop is stopped through its own
 * cancellation source, and both events are raised on thread-pool threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Scope;
using BelsaBex.Logging;
using BelsaBex.Ots.Parameters;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// What the scopes of every generation share: the choices of an operation, the continuous run
    /// and the watching of the scope's state. The protocol of each generation is in its own class.
    /// </summary>
    public abstract class ScopeService : IScopeService
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<ScopeService>();
        private readonly Func<bool> _isOnline;
        /// <summary>
        /// Linked to the caller's token in StartScope, so either that token or StopScope ends the
        /// run.
        /// </summary>
        private CancellationTokenSource _runCancel;
        /// <summary>
        /// Replaced on each StartMonitoringInfo after the old one is cancelled.
        /// </summary>
        private CancellationTokenSource _monitorCancel;
        /// <summary>
        /// Filled on the first GetAvailableScopeChannels and kept for the life of the service.
        /// </summary>
        private IScopeChannel[] _channels;
        #endregion

        #region Events
        public event EventHandler<ScopeMonitorInfoEventArgs> MonitorInfoUpdated;
        public event EventHandler<ScopeStoppedEventArgs> ScopeStopped;
        #endregion

        #region Constructor
        protected ScopeService(Func<bool> isOnline, IParameterManager parameters, IEnumerable<Trip> trips)
        {
            _isOnline = isOnline;
            Parameters = parameters;
            Trips = trips;
        }
        #endregion

        #region Properties
        /// <summary>
        /// How often the scope's state is read while watched.
        /// </summary>
        public static TimeSpan MonitorInterval { get; set; } = TimeSpan.FromMilliseconds(500);

        public abstract int ScopeGeneration { get; }

        public abstract int NumberOfSupportedScopeChannels { get; }

        public virtual bool HasE3Limitation => false;

        public bool TalleVexsScopeFunction => true;

        public bool IsScopeRunning { get; private set; }

        public abstract int ScopePollDelay { get; set; }

        protected IParameterManager Parameters { get; }

        protected IEnumerable<Trip> Trips { get; }

        protected abstract IEnumerable<TriggerOption.Option> Options { get; }

        /// <summary>
        /// The channels the scope records, in trace order, as last configured or read.
        /// </summary>
        protected List<IScopeChannel> Channels { get; set; } = new List<IScopeChannel>();

        /// <summary>
        /// The operation last configured or read.
        /// </summary>
        protected ScopeOperation Operation { get; set; } = new ScopeOperation();
        #endregion

        #region Configuration
        /// <summary>
        /// The same array and channel objects are returned each time, so a change a caller makes to
        /// a channel's units or decimal places stays on that channel.
        /// </summary>
        public IScopeChannel[] GetAvailableScopeChannels() => _channels ??= CreateChannels().ToArray();

        protected abstract IEnumerable<IScopeChannel> CreateChannels();

        public virtual void UpdateOperationsLists(ScopeOperation operation)
        {
            operation.ScopeGeneration = ScopeGeneration;
            // New option instances are made on each call, and the selection is then matched by
            // value through TriggerOption.Equals.
            operation.TriggerOptions = Options.Select(o => new TriggerOption(o)).ToList();
            // Trace numbers start from 1, so four channels give 1, 2, 3, 4.
            operation.ChannelTrigger = Enumerable.Range(1, NumberOfSupportedScopeChannels).Select(i => (byte)i).ToList();
            operation.AvailableTrips = Trips?.ToList() ?? new List<Trip>();
            // Five digital inputs are offered whatever the generation.
            operation.AvailableDigitalInputs = Enumerable.Range(1, 5).Select(i => (byte)i).ToList();
            // Keeps the current option when the list has an equal one, else picks the first. An
            // empty Options list would make First throw.
            operation.SelectedTriggerOption = operation.TriggerOptions.FirstOrDefault(o => o.Equals(operation.SelectedTriggerOption)) ?? operation.TriggerOptions.First();
            // The id is resolved only when no parameter is set and AvailableParameters already
            // holds a match; this method does not fill that list.
            if (operation.SelectedParameter == null && operation.TriggerParameterId > 0)
            {
                operation.SelectedParameter = operation.AvailableParameters.FirstOrDefault(p => ScopeParameter.GetIndex(p) == operation.TriggerParameterId);
            }
        }

        public Task ConfigureScope(List<IScopeChannel> channels, ScopeOperation operation)
        {
            // Copied, so later changes to the caller's list do not reach the service.
            Channels = channels.ToList();
            Operation = operation;
            return ConfigureAsync();
        }

        protected abstract Task ConfigureAsync();

        public abstract Task<List<IScopeChannel>> ReadCurrentScopeConfig(ScopeOperation operation);
        #endregion

        #region Capture
        public abstract Task ArmTrigger();

        public Task<StartScopeStatus> CanStartScope()
        {
            if (!_isOnline())
            {
                return Task.FromResult(StartScopeStatus.InvalidOperation);
            }
            // The check does not ask the drive; it uses only the online func and the local flag.
            return Task.FromResult(IsScopeRunning ? StartScopeStatus.AlreadyOnline : StartScopeStatus.Ok);
        }

        public void StartScope(CancellationToken token, Action<ScopeDataStream> dataAction)
        {
            if (IsScopeRunning)
            {
                throw new InvalidOperationException("The scope already runs");
            }
            // Set before the task starts, so a second StartScope right after the first throws
            // instead of starting a second loop.
            IsScopeRunning = true;
            _runCancel = CancellationTokenSource.CreateLinkedTokenSource(token);
            var cancel = _runCancel.Token;
            // Not awaited, so the caller learns that the run ended only through ScopeStopped.
            _ = Task.Run(async () =>
            {
                // A run that ends by cancellation or by RunAsync returning counts as Complete; any
                // other exception counts as Error.
                var status = ScopeTransferStatus.Complete;
                try
                {
                    await RunAsync(dataAction, cancel).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception e)
                {
                    Log.LogError(e, "The scope stopped on an error");
                    status = ScopeTransferStatus.Error;
                }
                // Cleared before the event, so handlers that check IsScopeRunning or call
                // StartScope see the scope as stopped.
                IsScopeRunning = false;
                ScopeStopped?.Invoke(this, new ScopeStoppedEventArgs(status));
            });
        }

        /// <summary>
        /// Reads the running scope until the token is cancelled.
        /// </summary>
        protected abstract Task RunAsync(Action<ScopeDataStream> dataAction, CancellationToken token);

        public Task StopScope()
        {
            // Read before cancelling, because the run task clears the flag once it sees the
            // cancellation.
            var wasRunning = IsScopeRunning;
            _runCancel?.Cancel();
            return StopAsync(wasRunning);
        }

        protected abstract Task StopAsync(bool wasRunning);

        public abstract Task ReadTriggerData(IProgress<ProgressModel> progress, CancellationToken token, Action<ScopeDataStream> dataAction);
        #endregion

        #region Monitoring
        public void StartMonitoringInfo()
        {
            // Cancels any earlier loop, so only one loop raises MonitorInfoUpdated.
            StopMonitoringInfo();
            _monitorCancel = new CancellationTokenSource();
            var token = _monitorCancel.Token;
            _ = Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    try
                    {
                        // While offline the loop skips the read but keeps waiting and checking, so
                        // it resumes when the drive is back online.
                        if (_isOnline())
                        {
                            var info = await ReadMonitorInfoAsync(token).ConfigureAwait(false);
                            info.LastRead = DateTime.UtcNow;
                            MonitorInfoUpdated?.Invoke(this, new ScopeMonitorInfoEventArgs(info));
                        }
                        // Cancelling during this delay throws; the exception is caught below, and
                        // the loop condition then ends the loop.
                        await Task.Delay(MonitorInterval, token).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                    catch (Exception e)
                    {
                        Log.LogWarning(e, "Failed to read the scope's state");
                        // Waits without the token, so a stop during this pause takes effect only
                        // after the interval.
                        await Task.Delay(MonitorInterval).ConfigureAwait(false);
                    }
                }
            });
        }

        /// <summary>
        /// Leaves the source in place; the next StartMonitoringInfo cancels it again and replaces
        /// it.
        /// </summary>
        public void StopMonitoringInfo() => _monitorCancel?.Cancel();

        protected abstract Task<ScopeMonitorInfo> ReadMonitorInfoAsync(CancellationToken token);
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Scope;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// A drive's scope: its channels, how it captures, continuous runs and triggered captures, and
    /// the state the drive reports while it is watched.
    /// </summary>
    public interface IScopeService
    {
        #region Properties
        int ScopeGeneration { get; }

        int NumberOfSupportedScopeChannels { get; }

        /// <summary>
        /// The first trace can only record the drive's own scope channels.
        /// </summary>
        bool HasE3Limitation { get; }

        /// <summary>
        /// Whether the drive has a scope to offer.
        /// </summary>
        bool TalleVexsScopeFunction { get; }

        bool IsScopeRunning { get; }

        /// <summary>
        /// The pause (ms) between two reads of the running scope.
        /// </summary>
        int ScopePollDelay { get; set; }
        #endregion

        #region Events
        event EventHandler<ScopeMonitorInfoEventArgs> MonitorInfoUpdated;

        event EventHandler<ScopeStoppedEventArgs> ScopeStopped;
        #endregion

        #region Configuration
        IScopeChannel[] GetAvailableScopeChannels();

        /// <summary>
        /// Fills the operation's choices from the drive, and matches its selections to them.
        /// </summary>
        void UpdateOperationsLists(ScopeOperation operation);

        Task ConfigureScope(List<IScopeChannel> channels, ScopeOperation operation);

        /// <summary>
        /// Reads the drive's scope set-up into the operation, and gives the channels it records.
        /// </summary>
        Task<List<IScopeChannel>> ReadCurrentScopeConfig(ScopeOperation operation);
        #endregion

        #region Capture
        Task ArmTrigger();

        Task<StartScopeStatus> CanStartScope();

        /// <summary>
        /// Runs the scope continuously, handing on its samples, until stopped or cancelled.
        /// </summary>
        void StartScope(CancellationToken token, Action<ScopeDataStream> dataAction);

        Task StopScope();

        Task ReadTriggerData(IProgress<ProgressModel> progress, CancellationToken token, Action<ScopeDataStream> dataAction);

        void StartMonitoringInfo();

        void StopMonitoringInfo();
        #endregion
    }
}

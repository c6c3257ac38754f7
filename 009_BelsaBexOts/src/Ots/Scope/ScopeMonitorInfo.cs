/*
 * Carries one reading of the scope's state, plus the event arguments the scope service raises when
 * it reads that state and when a continuous run ends.
 */
using System;
using BelsaBex.Communications.Scope;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// The scope's state as last read from the drive.
    /// </summary>
    public class ScopeMonitorInfo
    {
        public ScopeStatus Status { get; set; } = ScopeStatus.NotAvailable;

        public bool IsTriggerDataAvailable { get; set; }

        public bool IsContinuousCapture { get; set; }

        /// <summary>
        /// Set in UTC by the watch loop just before the event is raised.
        /// </summary>
        public DateTime LastRead { get; set; }
    }

    public class ScopeMonitorInfoEventArgs : EventArgs
    {
        public ScopeMonitorInfoEventArgs(ScopeMonitorInfo info)
        {
            Info = info;
        }

        public ScopeMonitorInfo Info { get; }
    }

    public class ScopeStoppedEventArgs : EventArgs
    {
        public ScopeStoppedEventArgs(ScopeTransferStatus transferStatus)
        {
            TransferStatus = transferStatus;
        }

        public ScopeTransferStatus TransferStatus { get; }
    }
}

using System;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// An Ethernet module's process data stream has ended, by the user or by the link.
    /// </summary>
    public class ProcessDataStreamEndedEventArgs : EventArgs
    {
        public ProcessDataStreamEndedEventArgs(bool isStoppedByUserAction, Exception exception = null)
        {
            IsStoppedByUserAction = isStoppedByUserAction;
            Exception = exception;
        }

        public bool IsStoppedByUserAction { get; }

        public Exception Exception { get; }
    }
}

using System;
using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// A parameter value was not taken by the drive: either the drive answered with a status, or
    /// the write failed with an exception.
    /// </summary>
    public class ParameterWriteFailedEventArgs : EventArgs
    {
        public ParameterWriteFailedEventArgs(IParameter parameter, string displayValueOfFailedWrite, string statusReturned, Exception exception = null)
        {
            Parameter = parameter;
            DisplayValueOfFailedWrite = displayValueOfFailedWrite;
            StatusReturned = statusReturned;
            Exception = exception;
        }

        public IParameter Parameter { get; }

        public string DisplayValueOfFailedWrite { get; }

        public string StatusReturned { get; }

        /// <summary>
        /// Null when the drive answered with a status.
        /// </summary>
        public Exception Exception { get; }
    }
}

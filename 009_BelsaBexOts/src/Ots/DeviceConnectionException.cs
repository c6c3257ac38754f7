using System;
using System.Collections.Generic;

namespace BelsaBex.Ots
{
    /// <summary>
    /// Going online failed; <see cref="Reason"/> says why and <see cref="Data"/> carries the
    /// details the message to the user needs (for a serial number mismatch: "Expected" and "Found").
    /// </summary>
    public class DeviceConnectionException : Exception
    {
        public enum ExceptionReason
        {
            Unknown,
            SerialNumberMissMatch
        }

        public DeviceConnectionException(ExceptionReason reason, string message) : base(message)
        {
            Reason = reason;
        }

        public DeviceConnectionException(ExceptionReason reason, string message, Exception innerException) : base(message, innerException)
        {
            Reason = reason;
        }

        public ExceptionReason Reason { get; }

        /// <summary>
        /// Typed details; hides <see cref="Exception.Data"/>, which holds untyped entries.
        /// </summary>
        public new Dictionary<string, string> Data { get; } = new Dictionary<string, string>();
    }
}

using System;
using System.Collections.Generic;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// Writes the samples of a running scope to a file, each interval or as they come.
    /// </summary>
    public interface IScopeLoggingService : IDisposable
    {
        LoggingState State { get; }

        /// <summary>
        /// Logs the latest sample each interval (ms), until numberOfSamples are written.
        /// </summary>
        void StartLogging(string filePath, IEnumerable<IScopeChannel> channels, double interval, double numberOfSamples);

        /// <summary>
        /// Logs every sample, until numberOfSamples are written.
        /// </summary>
        void StartStreaming(string filePath, IEnumerable<IScopeChannel> channels, double numberOfSamples);

        void Stop();
    }
}

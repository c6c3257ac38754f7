using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Ots.ControlAndMonitor;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// Runs a drive from the program: start, stop, reset, the speed reference within the drive's
    /// limits, and the values a dashboard monitors.
    /// </summary>
    public interface IDriveControlService
    {
        event EventHandler CultureChanged;

        event EventHandler<decimal> SpeedReferenceChanged;

        event EventHandler<decimal> MinimumSpeedChanged;

        event EventHandler<decimal> MaximumSpeedChanged;

        decimal SpeedReference { get; }

        decimal MinSpeed { get; }

        decimal MaxSpeed { get; }

        /// <summary>
        /// Whether the program has started the drive or set its speed since control was released.
        /// </summary>
        bool IsControllingTheDrive { get; }

        IEnumerable<MonitorValue> MonitorValuesCollection { get; }

        Task StartDriveAsync();

        Task StopDriveAsync();

        Task ResetDriveAsync();

        Task SetSpeedRefAsync(decimal speed);

        Task TurnOnFanAsync();

        Task TurnOffFanAsync();

        void StartMonitoring(CancellationToken token);

        void StopMonitoring();

        void ReleaseControl();

        string GetStatusString();
    }
}

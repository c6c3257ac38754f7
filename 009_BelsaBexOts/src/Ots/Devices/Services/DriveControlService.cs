/*
 * Lets the program start, stop and reset one drive, set its speed reference and keep the
 * dashboard's monitored values current. The speed reference is clamped to the drive's MinSpeed and
 * MaxSpeed parameters when they exist. Those limits are looked up once, at construction, and
 * changes to their raw values are raised as MinimumSpeedChanged and MaximumSpeedChanged.
 * StartMonitoring adds a monitor of the drive that writes each good value back into the matching
 * parameter; StopMonitoring, or cancelling its token, ends the monitor. IsControllingTheDrive is
 * set by a start or a speed write and cleared only by ReleaseControl.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.Parameters;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// The control of one drive, through the drive's own protocol. The speed limits are the
    /// drive's MinSpeed and MaxSpeed parameters; the monitored values are those its
    /// definition names, fed by a parameter monitor of the drive while monitoring runs.
    /// </summary>
    public class DriveControlService : IDriveControlService
    {
        #region Fields
        private readonly DriveBase _drive;
        /// <summary>
        /// Null when the drive has no parameter of that name. MinSpeed then reads 0, and the clamp
        /// falls back on -MaxSpeed.
        /// </summary>
        private readonly IParameter _minSpeed;
        private readonly IParameter _maxSpeed;
        /// <summary>
        /// Non-null only while monitoring runs; StopMonitoring swaps it out atomically.
        /// </summary>
        private IParameterMonitor _monitor;
        private List<MonitorValue> _monitorValues;
        #endregion

        #region Events
        public event EventHandler CultureChanged;
        public event EventHandler<decimal> SpeedReferenceChanged;
        public event EventHandler<decimal> MinimumSpeedChanged;
        public event EventHandler<decimal> MaximumSpeedChanged;
        #endregion

        #region Constructor
        public DriveControlService(DriveBase drive)
        {
            _drive = drive;
            _minSpeed = drive.ParameterManager.GetParameter("MinSpeed");
            _maxSpeed = drive.ParameterManager.GetParameter("MaxSpeed");
            if (_minSpeed != null)
            {
                // Only changes of ValueRaw are raised.
                _minSpeed.PropertyChanged += (_, e) => { if (IsValueChange(e)) MinimumSpeedChanged?.Invoke(this, MinSpeed); };
            }
            if (_maxSpeed != null)
            {
                _maxSpeed.PropertyChanged += (_, e) => { if (IsValueChange(e)) MaximumSpeedChanged?.Invoke(this, MaxSpeed); };
            }
        }
        #endregion

        #region Properties
        public decimal SpeedReference { get; private set; }

        public decimal MinSpeed => _minSpeed?.ValueRaw.AsDecimal ?? 0;

        public decimal MaxSpeed => _maxSpeed?.ValueRaw.AsDecimal ?? 0;

        public bool IsControllingTheDrive { get; private set; }

        /// <summary>
        /// Built on first read and cached, so the dashboard and StartMonitoring use the same
        /// MonitorValue objects.
        /// </summary>
        public IEnumerable<MonitorValue> MonitorValuesCollection =>
            _monitorValues ??= MonitorValue.Create(_drive.Definition.MonitorDefinition, _drive.ParameterManager);
        #endregion

        #region Control
        public async Task StartDriveAsync()
        {
            // Set only after the drive has taken the command, so a failed start leaves the flag as
            // it was.
            await _drive.StartDriveAsync().ConfigureAwait(false);
            IsControllingTheDrive = true;
        }

        public Task StopDriveAsync() => _drive.StopDriveAsync();

        public Task ResetDriveAsync() => _drive.ResetDriveAsync();

        /// <summary>
        /// Sets the speed reference, held within the drive's limits where it has them.
        /// </summary>
        public async Task SetSpeedRefAsync(decimal speed)
        {
            if (_maxSpeed != null)
            {
                // With MaxSpeed 50 and MinSpeed 0, 60 becomes 50 and -10 becomes 0. With no
                // MinSpeed parameter the lower bound is -50. Without a MaxSpeed parameter the
                // value is not clamped.
                speed = Math.Max(Math.Min(speed, MaxSpeed), _minSpeed != null ? MinSpeed : -MaxSpeed);
            }
            // The drive gets the whole-number part, so 12.7 goes as 12, while SpeedReference keeps
            // the clamped decimal.
            await _drive.SetSpeedReferenceAsync((int)speed).ConfigureAwait(false);
            IsControllingTheDrive = true;
            // Raised only when the clamped value differs from the last one set.
            if (SpeedReference != speed)
            {
                SpeedReference = speed;
                SpeedReferenceChanged?.Invoke(this, speed);
            }
        }

        public Task TurnOnFanAsync() => throw new NotSupportedException("The drive has no fan command");

        public Task TurnOffFanAsync() => throw new NotSupportedException("The drive has no fan command");

        public void ReleaseControl()
        {
            IsControllingTheDrive = false;
        }

        /// <summary>
        /// Online gives the drive's own status text; any other mode gives the mode's name.
        /// </summary>
        public string GetStatusString() => _drive.OnlineMode == OnlineMode.Online ? _drive.StatusText : _drive.OnlineMode.ToString();

        /// <summary>
        /// Raised by the drive once its parameters have taken a new language.
        /// </summary>
        internal void OnCultureChanged() => CultureChanged?.Invoke(this, EventArgs.Empty);
        #endregion

        #region Monitoring
        public void StartMonitoring(CancellationToken token)
        {
            // A second call while monitoring runs does nothing, and its token is not registered.
            if (_monitor != null)
            {
                return;
            }
            _monitor = _drive.GetParameterMonitor($"Drive control {_drive.Name}");
            _monitor.ParameterValueChanged += Monitor_ParameterValueChanged;
            // Started first: the monitor's loop drops what is added while it is stopped.
            _monitor.Start();
            foreach (var value in MonitorValuesCollection)
            {
                _monitor.AddParameter(value.Parameter.ObjectId);
            }
            // Cancelling the token stops monitoring.
            token.Register(StopMonitoring);
        }

        public void StopMonitoring()
        {
            // The exchange lets only one caller stop the monitor, for example when the token
            // callback and a direct call race.
            var monitor = Interlocked.Exchange(ref _monitor, null);
            if (monitor == null)
            {
                return;
            }
            monitor.Stop();
            monitor.ParameterValueChanged -= Monitor_ParameterValueChanged;
        }

        private void Monitor_ParameterValueChanged(object sender, ParameterChangedEventArgs e)
        {
            var parameter = _drive.ParameterManager.GetParameter(e.Parameter);
            // Values with a bad status are dropped, so the parameter keeps its last good value.
            // Ids the drive's parameter manager does not know are ignored.
            if (parameter != null && e.Value.IsStatusOk)
            {
                parameter.ValueRaw = e.Value;
            }
        }

        private static bool IsValueChange(PropertyChangedEventArgs e) => e.PropertyName == nameof(IParameter.ValueRaw);
        #endregion
    }
}

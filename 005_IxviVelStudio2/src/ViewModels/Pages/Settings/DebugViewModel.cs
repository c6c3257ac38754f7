/*
 * Backs a diagnostics settings page that shows accelerometer readings, the active power plan and
 * hardware-acceleration support. It also offers commands to force garbage collection, open the
 * control panel, log a test error, show the crash dialog or throw an unhandled exception. The
 * constructor starts a one-second DispatcherTimer that polls the power manager and raises a change
 * notification for CurrentPowerPlan on the first tick and whenever the plan changes. Accelerometer
 * samples arrive through the service's event and are passed through the dispatcher service before
 * they update AccelData.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using IxviVelStudio2.Windows;

namespace IxviVelStudio2.ViewModels.Pages.Settings
{
    /// <summary>
    /// Provides functionality for helping debugging and diagnosing problems.
    /// </summary>
    public partial class DebugViewModel : ObservableObject
    {
        #region Lifecycle
        /// <summary>
        /// Initailizes a new instance of the <see cref="DebugViewModel"/> class.
        /// </summary>
        /// <param name="powerManager">Provides power management functionality.</param>
        /// <param name="dispatcherService">Provides UI dispatcher functionality.</param>
        public DebugViewModel(IWindowsPowerManager powerManager, IDispatcherService dispatcherService)
        {
            _powerManager = powerManager;
            _dispatcherService = dispatcherService;

            SetupPowerSettingRefresh();

            // When no sensor is available, the handler is never attached, so AccelData keeps the
            // fixed message set below.
            if (AccelerometerService.IsAvailable)
            {
                AccelerometerService.ReadingAvailable += AccelerometerService_ReadingAvailable;
                AccelerometerService.Start();
            }
            else
            {
                AccelData = "Accelerometer is not available";
            }
        }
        #endregion

        #region Fields
        private readonly IDispatcherService _dispatcherService;
        private readonly IWindowsPowerManager _powerManager;
        [ObservableProperty]
        private string _accelData;
        /// <summary>
        /// Last plan seen by OnTick, null until the first successful tick, so the first tick always
        /// raises a notification.
        /// </summary>
        private PowerPlan? _lastPlan;
        private static readonly Microsoft.Extensions.Logging.ILogger Log = BelsaBex.Logging.LogFactoryManager.CreateLogger("DebugViewModel");
        #endregion

        #region Properties
        /// <summary>
        /// Property initializers run before the constructor body, so this service already exists
        /// when the constructor checks IsAvailable; the OS version helper is resolved from the
        /// application host at that point.
        /// </summary>
        private IAccelerometerService AccelerometerService { get; } = new AccelerometerService(AppHost.Instance.GetRequiredService<IOSVersionHelper>());

        /// <summary>
        /// Gets the current power plan.
        /// </summary>
        public string CurrentPowerPlanName => _powerManager.GetCurrentPlan().Name;

        /// <summary>
        /// Gets a textual description of the current power plan.
        /// </summary>
        public string CurrentPowerPlan
        {
            get
            {
                // Each read queries the power manager again through CurrentPowerPlanName and
                // inserts the name into the localized template.
                return string.Format(AppStrings.CurrentPowerPlan, CurrentPowerPlanName);
            }
        }

        /// <summary>
        /// Does this machine support hardware acceleration.
        /// </summary>
        public bool SupportsHardwareAcceleration => SciChart.Charting.VisualXcceleratorEngine.SupportsHardwareAcceleration;
        #endregion

        #region Methods
        private void AccelerometerService_ReadingAvailable(object? sender, AccelerometerSample e)
        {
            // Invoking through the dispatcher service applies the update there rather than on
            // whichever thread raised the reading event.
            _dispatcherService.Invoke(() =>
            {
                AccelData = $"X = {e.AxisX}, Y = {e.AxisY}, Z = {e.AxisZ}, D = {e.MagnitudeDelta}";
            });
        }
        #endregion


        #region Commands
        /// <summary>
        /// Forces garbage collection.
        /// </summary>
        [RelayCommand]
        private void ForceGarbageCollection()
        {
            // A forced full collection, a wait for pending finalizers and a second collection also
            // reclaim objects whose finalizers just ran.
            GC.Collect(GC.MaxGeneration, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect();
            GC.WaitForFullGCApproach();
        }

        /// <summary>
        /// Opens the control panel.
        /// </summary>
        [RelayCommand]
        private void OpenControlPanel()
        {
            _powerManager.OpenControlPanel();
        }

        /// <summary>
        /// Causes the application to crash.
        /// </summary>
        [RelayCommand]
        private void Crash()
        {
            Log.LogCritical("User pressed the crash button on the settings screen");
            // Not caught here, so the exception propagates out of the command after the critical
            // entry is written.
            throw new Exception("Test crash");
        }

        /// <summary>
        /// Logs a test error.
        /// </summary>
        [RelayCommand]
        private void ReportTestError()
        {
            try
            {
                // Throwing and catching at once gives the logged exception a real stack trace.
                throw new InvalidOperationException("This is a test");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Test exception");
            }
        }

        /// <summary>
        /// Causes the crash dialog to be shown.
        /// </summary>
        [RelayCommand]
        private void ShowCrashDialog()
        {
            var shareService = AppHost.Instance.GetRequiredService<IShareService>();
            // The outer exception wraps an inner one, so the dialog has a nested exception to
            // display; owning it by the main window ties the modal dialog to that window until it
            // closes.
            var win = new UnHandledErrorWindow(new NullReferenceException("blah blah", new AccessViolationException("something something")), shareService);
            win.Owner = Application.Current.MainWindow;
            win.ShowDialog();
        }
        #endregion


        #region Private
        private void SetupPowerSettingRefresh()
        {
            var timer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            timer.Tick += OnTick;
            timer.Start();
        }

        private void OnTick(object? s, EventArgs e)
        {
            try
            {
                var plan = _powerManager.GetCurrentPlan();
                // Uses PowerPlan's Equals, so an unchanged plan produces no notification on the
                // second and later ticks.
                if (_lastPlan is not null && _lastPlan.Equals(plan))
                {
                    return;
                }

                OnPropertyChanged("CurrentPowerPlan");
                _lastPlan = plan;
            }
            catch
            {
                Log.LogCritical("Power plan monitor failed");
            }
        }
        #endregion
    }
}

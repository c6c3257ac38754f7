/*
 * A tool panel that watches one drive and lets the user start, stop and reset it, set its speed
 * reference and switch its fan. The constructor copies the drive's current status, trip and online
 * mode into bindable properties, then follows the drive's events to keep them current. The online
 * mode decides three things: whether the control service monitors the drive, how opaque the panel
 * is, and whether the drive commands are enabled. The speed reference moves both ways: service
 * changes update the stepper, and stepper changes set ModbusSpeedRef, which SetSpeedRef sends.
 * Closing runs SaveWorkAsync, then TidyUp, then the view closer; TidyUp undoes the constructor's
 * subscriptions.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Logging;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Models;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Models;
using IxviVelStudio2.Project;
using IMessageService = BelsaBex.Ots.Services.IMessageService;
using IxviVelStudio2.Resources.Strings;
using System.Windows.Input;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels;

public partial class DriveControlViewModel : ObservableObject, ITool
{
    /// <summary>
    /// Read once from the drive view; ControlService fetches _drive.DriveControl again on every
    /// access.
    /// </summary>
    private readonly IDrive _drive;
    private readonly IDriveView _driveView;
    private readonly IMessageService _messageService;
    private readonly IViewCloser _viewCloser;
    /// <summary>
    /// Built on the first read of CloseCommand, so bindings get the same instance each time.
    /// </summary>
    private AsyncRelayCommand? _closeCommand;

    private static readonly ILogger Log = LogFactoryManager.CreateLogger<DriveControlViewModel>();

    public string Title { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    /// <summary>
    /// Implement ICommand CloseCommand from the interface. Wrap Close() method to allow data bindings
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);
    public ToolLocation DefaultLocation => ToolLocation.Right;

    public DoubleStepperControlModel SpeedRefStepperModel { get; }

    public DriveControlViewModel(IDriveView driveview, IViewCloser viewCloser, IMessageService messageService)
    {
        _driveView = driveview;
        _drive = driveview.Drive;
        _messageService = messageService;
        _viewCloser = viewCloser;

        // An OptiDrive gets fixed bounds of -32768 to 32767. Other drives take the service's
        // minimum and maximum and follow later changes through the two events subscribed below.
        if (driveview.Drive is OptiDrive)
        {
            // The stepper starts at the service's current speed reference and steps by 1.
            SpeedRefStepperModel = new DoubleStepperControlModel(
                (double)ControlService.SpeedReference,
                1,
                short.MinValue,
                short.MaxValue
            );
        }
        else
        {
            SpeedRefStepperModel = new DoubleStepperControlModel(
                (double)ControlService.SpeedReference,
                1,
                (double)ControlService.MinSpeed,
                (double)ControlService.MaxSpeed
            );

            ControlService.MinimumSpeedChanged += ControlService_MinimumSpeedChanged;
            ControlService.MaximumSpeedChanged += ControlService_MaximumSpeedChanged;
        }

        // The stepper is the only shown source of ModbusSpeedRef, the value that SetSpeedRef later
        // sends to the drive.
        SpeedRefStepperModel.ValueChanged += SpeedRefStepperModel_ValueChanged;
        ControlService.SpeedReferenceChanged += ControlService_SpeedReferenceChanged;

        // The generated OnlineMode setter only notifies when the value differs. If the drive
        // already reports the enum's default mode, OnOnlineModeChanged does not run here, but
        // monitoring is still started or stopped.
        UpdateOnlineModeStatus(_drive.OnlineMode);

        UpdateCurrentStatus();
        UpdateCurrentTrip();

        _drive.OnlineModeChanged += Drive_OnlineModeChanged;
        _drive.TripChanged += Drive_TripChanged;
        _drive.StatusChanged += Drive_StatusChanged;
    }

    private void ControlService_MinimumSpeedChanged(object? sender, decimal e)
    {
        SpeedRefStepperModel.MinValue = (double)e;
    }

    private void ControlService_MaximumSpeedChanged(object? sender, decimal e)
    {
        SpeedRefStepperModel.MaxValue = (double)e;
    }

    private void ControlService_SpeedReferenceChanged(object? sender, decimal e)
    {
        SpeedRefStepperModel.Value = (double)e;
    }

    private void SpeedRefStepperModel_ValueChanged(object? sender, EventArgs e)
    {
        // The decimal cast takes the stepper's double, so the value sent is whatever the stepper
        // holds within its current bounds.
        ModbusSpeedRef = (decimal)SpeedRefStepperModel.Value;
    }

    public IDriveControlService ControlService => _drive.DriveControl;

    /// <summary>
    /// A trip code of 0 counts as no trip, so the trip panel is hidden for both null and code 0.
    /// </summary>
    public bool ShowTripInfo => CurrentTripInfo != null && CurrentTripInfo.Code != 0;
    /// <summary>
    /// ShowTripInfo is computed, so bindings only refresh it because of this notification when
    /// CurrentTripInfo changes.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(ShowTripInfo))]
    [ObservableProperty]
    private Trip? _currentTripInfo;

    [ObservableProperty] private bool _isCommsControlMode;

    [ObservableProperty] private decimal _modbusSpeedRef;

    [ObservableProperty] private string _speedUnits;
    public bool IsOnline => OnlineMode == OnlineMode.Online;
    /// <summary>
    /// IsOnline is derived from this field; the attribute raises its change notification with every
    /// mode change.
    /// </summary>
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    [ObservableProperty]
    private OnlineMode _onlineMode;

    /// <summary>
    /// Returns Cancelled only when this tool holds control and the user answers anything but Yes.
    /// Otherwise it releases control and reports NothingToSave.
    /// </summary>
    public async Task<SaveResult> SaveWorkAsync()
    {
        if (ControlService.IsControllingTheDrive)
        {
            if (await _messageService.ShowYesNoAsync(AppStrings.CloseControlToolQuestion, AppStrings.Warning) != MessageResult.Yes)
            {
                return SaveResult.Cancelled;
            }
        }

        // This runs even when the tool is not controlling the drive.
        ControlService.ReleaseControl();
        return SaveResult.NothingToSave;
    }
    /// <summary>
    /// Call this when the tool closes. Drive and service events keep references to these handlers,
    /// so skipping it leaves the view model reacting to a drive it no longer shows.
    /// </summary>
    public void TidyUp()
    {
        _drive.OnlineModeChanged -= Drive_OnlineModeChanged;
        _drive.TripChanged -= Drive_TripChanged;
        _drive.StatusChanged -= Drive_StatusChanged;
        ControlService.SpeedReferenceChanged -= ControlService_SpeedReferenceChanged;
        ControlService.MinimumSpeedChanged -= ControlService_MinimumSpeedChanged;
        ControlService.MaximumSpeedChanged -= ControlService_MaximumSpeedChanged;
        ControlService.StopMonitoring();
    }

    /// <summary>
    /// 1 while online and 0.5 while offline, set in UpdateOnlineModeStatus.
    /// </summary>
    [ObservableProperty] private double _opacity = 1;
    [ObservableProperty] private string _status = string.Empty;
    [ObservableProperty] private decimal _currentSpeed;

    private void Drive_StatusChanged(object? sender, EventArgs e)
    {
        UpdateCurrentStatus();
    }

    private void UpdateCurrentStatus()
    {
        Status = _drive.DriveControl.GetStatusString();
    }

    private void Drive_TripChanged(object? sender, EventArgs e)
    {
        UpdateCurrentTrip();
    }

    private void UpdateCurrentTrip()
    {
        CurrentTripInfo = _drive.CurrentTrip;
    }

    private void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args)
    {
        UpdateOnlineModeStatus(args.Status);
    }

    /// <summary>
    /// Monitoring starts with CancellationToken.None, so it ends only through StopMonitoring,
    /// either in the offline branch here or in TidyUp.
    /// </summary>
    private void UpdateOnlineModeStatus(OnlineMode mode)
    {
        OnlineMode = mode;

        if (IsOnline)
        {
            Opacity = 1;
            ControlService.StartMonitoring(CancellationToken.None);
        }
        else
        {
            Opacity = 0.5;
            ControlService.StopMonitoring();
        }
    }

    /// <summary>
    /// The drive commands ask IsOnline again when the mode changes, on the UI thread where their
    /// buttons read them (the drive reports its mode from its own threads).
    /// </summary>
    partial void OnOnlineModeChanged(OnlineMode value)
    {
        // The call is not awaited. Without a current WPF Application the refresh is skipped.
        System.Windows.Application.Current?.Dispatcher.InvokeAsync(() =>
        {
            StartDriveCommand.NotifyCanExecuteChanged();
            StopDriveCommand.NotifyCanExecuteChanged();
            SetSpeedRefCommand.NotifyCanExecuteChanged();
            ResetDriveCommand.NotifyCanExecuteChanged();
            ToggleFanCommand.NotifyCanExecuteChanged();
        });
    }

    /// <summary>
    /// Enabled only while IsOnline is true; OnOnlineModeChanged asks for that state again.
    /// </summary>
    [RelayCommand(CanExecute = nameof(IsOnline))]
    private async Task StartDrive()
    {
        try
        {
            // If the drive view refuses the operation, the command ends without any message. After
            // ConfigureAwait(false) the rest may run off the UI thread, and it only touches
            // logging.
            if (await _driveView.CheckOperationIsAllowed())
            {
                await ControlService.StartDriveAsync().ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            // Device errors are logged as warnings with their error text, and anything else is
            // logged as an error. Nothing is rethrown, so the command's task completes normally.
            if (e is IDeviceException deviceException)
            {
                HandleErrorResponse(deviceException);
            }
            else
            {
                Log.LogError(e, "Failed to start the drive");
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private async Task StopDrive()
    {
        try
        {
            if (await _driveView.CheckOperationIsAllowed())
            {
                await ControlService.StopDriveAsync().ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            if (e is IDeviceException deviceException)
            {
                HandleErrorResponse(deviceException);
            }
            else
            {
                Log.LogError(e, "Failed to stop the drive");
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private async Task SetSpeedRef()
    {
        try
        {
            if (await _driveView.CheckOperationIsAllowed())
            {
                // Sends the last stepper value, not whatever the service currently reports.
                await ControlService.SetSpeedRefAsync(ModbusSpeedRef).ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            if (e is IDeviceException deviceException)
            {
                HandleErrorResponse(deviceException);
            }
            else
            {
                Log.LogError(e, "Failed to set the speed reference");
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private async Task ResetDrive()
    {
        try
        {
            if (await _driveView.CheckOperationIsAllowed())
            {
                await ControlService.ResetDriveAsync().ConfigureAwait(false);
            }
        }
        catch (Exception e)
        {
            if (e is IDeviceException deviceException)
            {
                HandleErrorResponse(deviceException);
            }
            else
            {
                Log.LogError(e, "Failed to reset the drive");
            }
        }
    }

    [RelayCommand(CanExecute = nameof(IsOnline))]
    private async Task ToggleFan(bool isChecked)
    {
        try
        {
            if (await _driveView.CheckOperationIsAllowed())
            {
                // isChecked is the command parameter, the toggle's checked state: true turns the
                // fan on and false turns it off.
                if (isChecked)
                {
                    await ControlService.TurnOnFanAsync();
                }
                else
                {
                    await ControlService.TurnOffFanAsync();
                }
            }
        }
        catch (Exception e)
        {
            if (e is IDeviceException deviceException)
            {
                HandleErrorResponse(deviceException);
            }
            else
            {
                Log.LogError(e, "Failed to switch the fan");
            }
        }
    }

    private void HandleErrorResponse(IDeviceException deviceException)
    {
        // Only the three Gen error types carry error text. Any other device exception logs an
        // empty string.
        var error = deviceException switch
        {
            Gen1ErrorException gen1 => gen1.Error.ToString(),
            Gen2ErrorException gen2 => gen2.Error.ToString(),
            Gen3ErrorException gen3 => gen3.Error.ToString(),
            _ => string.Empty
        };
        Log.LogWarning("Drive returned error {err}", error);
    }

    private async Task Close()
    {
        var result = await SaveWorkAsync();
        // SaveWorkAsync here yields only NothingToSave or Cancelled. On Cancelled the tool stays
        // open with monitoring and subscriptions intact.
        if (result is SaveResult.NothingToSave or SaveResult.Saved or SaveResult.SavedAs)
        {
            TidyUp();

            //Tell any ViewCloser objects to close the view that is showing this tool
            _viewCloser?.Close(this);
        }
    }
}

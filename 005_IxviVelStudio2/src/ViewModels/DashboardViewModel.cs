/*
 * Backs a per-drive dashboard tab. The constructor reads the connection details, then fills the
 * gauge and monitor lists, the trip and status text and the tool tiles from the drive. It then
 * subscribes to drive events so these stay current. The online mode decides what runs: going
 * online starts a parameter monitor, the custom-layout monitor and control monitoring, and going
 * offline stops all three. The parameter monitor watches a single "UpdateEnable" parameter, whose
 * value decides whether the firmware update command may run. TidyUp reverses the constructor's
 * subscriptions and stops monitoring, and Close calls it before handing the tab to the closer.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.ControlAndMonitor;
using BelsaBex.Ots.CustomLayout;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels;

public partial class DashboardViewModel : ObservableObject, ITabItem
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("DashboardViewModel");
    private readonly IBranding _branding;
    private readonly IClipboardService _clipboardService;
    private readonly IViewCloser _closer;
    private readonly IDispatcherService _dispatcher;
    private readonly CustomLayoutManager _driveWithScreenManager;
    private readonly IMessageService _messageService;
    /// <summary>
    /// True when the drive has no UpdateEnable parameter. Otherwise it starts false and changes
    /// only when the monitor reports a value for that parameter with a good status.
    /// </summary>
    private bool _canUpdate;
    private ICommand? _closeCommand;
    [ObservableProperty]
    private ConnectionAddress? connectionAddress;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowTripInfo))]
    private Trip? currentTripInfo;
    [ObservableProperty]
    private byte driveAddress;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private string filePath = string.Empty;
    /// <summary>
    /// Set by the first Attach call, so the canvas and layout file are handled once per view model.
    /// </summary>
    private bool isAttached;
    [ObservableProperty]
    private bool isDriveImageAvailable;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    private OnlineMode onlineMode;
    /// <summary>
    /// Non-null only between StartUpdatingParameters and StopUpdatingParameters.
    /// </summary>
    private IParameterMonitor? parameterMonitor;
    [ObservableProperty]
    private string status = string.Empty;
    /// <summary>
    /// Null when the drive has no parameter manager or no UpdateEnable parameter; in that case
    /// nothing is watched and updating stays allowed.
    /// </summary>
    private ObjectIdentifier? updateEnable;

    /// <summary>
    /// Leaves DriveView and the injected services unset.
    /// </summary>
    public DashboardViewModel()
    {
    }

    public DashboardViewModel(
        IBranding branding,
        IDispatcherService dispatcher,
        IViewCloser closer,
        IDriveView driveView,
        IClipboardService clipboardService,
        IMessageService messageService,
        CustomLayoutManager customLayout)
    {
        _closer = closer;
        _clipboardService = clipboardService;
        _messageService = messageService;
        _dispatcher = dispatcher;
        _branding = branding;
        DriveView = driveView;
        // DriveView must be assigned first, because Drive reads through it.
        ConnectionAddress = Drive.ConnectionAddress;
        DriveAddress = Drive.DeviceAddress.SlaveId;
        _driveWithScreenManager = customLayout;
        // Must run before UpdateOnlineMode, so that updateEnable is known when going online adds
        // it to the parameter monitor.
        GetParameters();
        LoadDashboardDetails();
        UpdateOnlineMode(Drive.OnlineMode);
        // Every drive handler attached here is detached in TidyUp.
        Drive.OnlineModeChanged += Drive_OnlineModeChanged;
        Drive.StatusChanged += Drive_StatusChanged;
        Drive.TripChanged += Drive_TripChanged;
        Drive.DriveControl.CultureChanged += Instance_CultureChanged;
    }

    public IDriveControlService ControlService => Drive.DriveControl;
    public IDriveView DriveView { get; }
    public string DriveWithDisplayFilePath { get; set; } = string.Empty;
    public ObservableCollection<DriveTool> AvailableTools { get; } = new();
    public ObservableCollection<RangeMonitorValue> GaugeValues { get; } = new();
    public ObservableCollection<MonitorValue> MonitorValues { get; } = new();
    public string Description { get; set; } = string.Empty;
    public string Id { get; set; } = string.Empty;
    public IDrive Drive => DriveView.Drive;
    /// <summary>
    /// A trip code of 0 is treated as no trip, so the trip panel is hidden even when a Trip object
    /// exists.
    /// </summary>
    public bool ShowTripInfo => CurrentTripInfo is not null && CurrentTripInfo.Code != 0;

    public bool IsOnline => OnlineMode == OnlineMode.Online;

    public string GetTabTitle()
    {
        return this.CreateTabTitle();
    }

    public string Title => GetTabTitle();
    public bool IsDirty => false;

    /// <summary>
    /// Trim removes the stray space left when the name or another part is null or empty.
    /// </summary>
    public string ToolTip =>
        $"{Drive.Name} {Drive.DriveTypeName} {Drive.Rating.RatingString}".Trim();

    public Task<SaveResult> SaveWorkAsync()
    {
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        StopUpdatingParameters();
        _driveWithScreenManager.StopMonitor();
        Drive.OnlineModeChanged -= Drive_OnlineModeChanged;
        Drive.StatusChanged -= Drive_StatusChanged;
        Drive.TripChanged -= Drive_TripChanged;
        Drive.DriveControl.CultureChanged -= Instance_CultureChanged;
    }

    /// <summary>
    /// Created on first access and then reused, so bindings always see the same command instance.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

    /// <summary>
    /// Rebuilds every list and text, so captions and status strings coming from the drive control
    /// and AppStrings are read again under the new culture.
    /// </summary>
    private void Instance_CultureChanged(object? sender, EventArgs e)
    {
        LoadDashboardDetails();
    }

    private void LoadDashboardDetails()
    {
        GetMonitorValues();
        UpdateCurrentTripInfo();
        UpdateCurrentStatus();
        GetAvailableTools();
    }

    /// <summary>
    /// Rebuilds both collections from scratch. The first three RangeMonitorValue items become
    /// gauges, and everything else goes to the sorted list. For example, [RangeA, PlainB, RangeC,
    /// RangeD, RangeE] gives gauges A, C and D, with B and E listed.
    /// </summary>
    private void GetMonitorValues()
    {
        GaugeValues.Clear();
        MonitorValues.Clear();
        List<MonitorValue> values = [];
        foreach (MonitorValue value in Drive.DriveControl.MonitorValuesCollection)
        {
            if (GaugeValues.Count < 3)
            {
                if (value is RangeMonitorValue rangeValue)
                {
                    GaugeValues.Add(rangeValue);
                    continue;
                }
            }

            values.Add(value);
        }

        // False sorts before true, so values that are not user-configurable come first, each group
        // ordered by caption.
        foreach (MonitorValue value in
                 values.OrderBy(v => v.IsUserConfigurable)
                     .ThenBy(v => v.Caption))
        {
            MonitorValues.Add(value);
        }
    }

    private void UpdateCurrentTripInfo()
    {
        CurrentTripInfo = Drive.CurrentTrip;
    }

    private void UpdateCurrentStatus()
    {
        Status = Drive.DriveControl.GetStatusString();
    }

    /// <summary>
    /// The canvas is attached only when the manager has a CanvasWrapper. A layout file that fails
    /// to load leaves IsDriveImageAvailable false, and isAttached is still set, so later calls do
    /// not retry.
    /// </summary>
    public void Attach(object? canvas)
    {
        if (isAttached)
        {
            return;
        }

        _driveWithScreenManager.CanvasWrapper?.AttachCanvas(canvas);
        if (!string.IsNullOrEmpty(DriveWithDisplayFilePath))
        {
            try
            {
                _driveWithScreenManager.UpdateFromFile(DriveWithDisplayFilePath);
                IsDriveImageAvailable = true;
            }
            catch
            {
            }
        }

        isAttached = true;
    }

    [RelayCommand]
    private void CopyDriveDataToClipBoard()
    {
        // A null name becomes empty and is then filtered out along with any blank entry. Labelled
        // entries always contain at least "label: ", so they always appear.
        List<string> driveData =
        [
            Drive.Name ?? string.Empty,
            Drive.DriveTypeName,
            Drive.Rating.RatingString,
            GetDescWithValue(
                AppStrings.IOVersion,
                Drive.IoVersion.ToString()),
            GetDescWithValue(
                AppStrings.PowerVersion,
                Drive.PowerVersion.ToString()),
            GetDescWithValue(
                AppStrings.DatabaseVersion,
                Drive.DatabaseVersion.ToString()),
            GetDescWithValue(AppStrings.ProductCode, Drive.ProductModelCode),
            GetDescWithValue(
                AppStrings.SerialNumber,
                Drive.SerialNumber)
        ];

        string message = string.Join(
            Environment.NewLine,
            driveData.Where(info => !string.IsNullOrWhiteSpace(info)));
        _clipboardService.SetText(message);
    }

    /// <summary>
    /// Produces "desc: value", for example "Serial number: 1234".
    /// </summary>
    private string GetDescWithValue(string desc, string value)
    {
        StringBuilder builder = new();
        builder.Append(desc);
        builder.Append(':');
        builder.Append(' ');
        builder.Append(value);
        return builder.ToString();
    }

    private void GetParameters()
    {
        updateEnable = Drive.ParameterManager?
            .GetParameter("UpdateEnable")
            ?.ObjectId;
        _canUpdate = updateEnable is null;
    }

    /// <summary>
    /// Clears and re-adds the tiles, in the order shown, each gated by a branding flag.
    /// </summary>
    private void GetAvailableTools()
    {
        AvailableTools.Clear();
        if (_branding.SupportsParameterEditing)
        {
            AvailableTools.Add(new DriveTool
            {
                Title = AppStrings.Parameters,
                Description = AppStrings.ParametersDesc,
                Command = DriveView.Launcher.OpenParameterEditorCommand,
                Icon = "List20"
            });
        }

        // The scope tile also needs the drive's scope service to report support.
        if (_branding.SupportsScope && Drive.ScopeService.TalleVexsScopeFunction)
        {
            AvailableTools.Add(new DriveTool
            {
                Title = AppStrings.Scope,
                Description = AppStrings.ScopeDesc,
                Command = DriveView.Launcher.OpenScopeCommand,
                Icon = "DataTrending28"
            });
        }

        if (_branding.SupportsCustomLayout)
        {
            foreach (Tool tool in DriveView.Launcher.CustomTools)
            {
                // A custom tool is offered only when its minimum version is at or below the
                // running application's version. Its title and description come from the first
                // entry of each list, or null when the list is empty.
                if (tool.MinimumIxviVelVersion.IdlVersion.Version <= ApplicationExtensions.GetVersion())
                {
                    AvailableTools.Add(new DriveTool
                    {
                        Title = tool.Name.FirstOrDefault()?.Value,
                        Description = tool.Description.FirstOrDefault()?.Value,
                        Command = DriveView.Launcher.OpenCustomLayoutCommand,
                        CommandParameter = tool,
                        Icon = tool.Icon
                    });
                }
            }
        }

        if (_branding.SupportsDriveControl)
        {
            AvailableTools.Add(new DriveTool
            {
                Title = AppStrings.DriveControl,
                Description = AppStrings.DriveControlDesc,
                Command = DriveView.Launcher.OpenDriveControlCommand,
                Icon = "ControlButton24"
            });
        }

        if (_branding.SupportsTripInfo)
        {
            AvailableTools.Add(new DriveTool
            {
                Title = AppStrings.TripCodeViewer,
                Description = AppStrings.TripCodeViewerDesc,
                Command = DriveView.Launcher.OpenTripInfoCommand,
                Icon = "ErrorCircle24"
            });
        }

        if (_branding.SupportsBlockDiagrams)
        {
            AvailableTools.Add(new DriveTool
            {
                Title = "Block diagram",
                Description = "Block diagram",
                Command = DriveView.Launcher.OpenBlockDiagramCommand,
                Icon = "ErrorCircle24"
            });
        }
    }

    private void Drive_StatusChanged(object? sender, EventArgs e) => UpdateCurrentStatus();

    private void Drive_TripChanged(object? sender, EventArgs e) => UpdateCurrentTripInfo();

    private void Drive_OnlineModeChanged(
        object? sender,
        OnlineModeChangedEventArgs args)
    {
        UpdateOnlineMode(args.Status);
    }

    /// <summary>
    /// OnlineMode is set on the calling thread, while the start and stop work runs through the
    /// dispatcher. Only OnlineMode.Online counts as online here, so any other mode stops
    /// monitoring. An exception is logged and not rethrown, so steps completed before it stay in
    /// effect.
    /// </summary>
    private void UpdateOnlineMode(OnlineMode mode)
    {
        OnlineMode = mode;
        _dispatcher.Invoke(() =>
        {
            try
            {
                if (IsOnline)
                {
                    StartUpdatingParameters();
                    _driveWithScreenManager.StartMonitor();
                    ControlService.StartMonitoring(CancellationToken.None);
                }
                else
                {
                    StopUpdatingParameters();
                    _driveWithScreenManager.StopMonitor();
                    ControlService.StopMonitoring();
                }
            }
            catch (Exception exception)
            {
                string desc = IsOnline ? "go online" : "go offline";
                Log.LogError(exception, "Failed to {d}", desc);
            }
        });
    }

    /// <summary>
    /// Registering UpdateEnable after subscribing lets value reports for it reach the handler.
    /// </summary>
    private void StartUpdatingParameters()
    {
        parameterMonitor = DriveView.Drive.GetParameterMonitor("Dashboard");
        parameterMonitor.Start();
        parameterMonitor.ParameterValueChanged += ParameterMonitor_ParameterValueChanged;
        AddParametersToWatch();
    }

    /// <summary>
    /// Reports with a bad status are ignored, so _canUpdate keeps its last value. The check runs on
    /// the dispatcher, and any non-zero UpdateEnable value allows updating, while zero blocks it.
    /// </summary>
    private void ParameterMonitor_ParameterValueChanged(object? sender, ParameterChangedEventArgs e)
    {
        if (!e.Value.IsStatusOk)
        {
            return;
        }

        _dispatcher.Invoke(() =>
        {
            if (e.Parameter == updateEnable)
            {
                _canUpdate = e.Value != (ValueWithStatus)0;
            }
        });
    }

    private void AddParametersToWatch()
    {
        if (parameterMonitor is null)
        {
            return;
        }

        if (updateEnable is not null)
        {
            parameterMonitor.AddParameter(updateEnable, ParameterPriority.Low);
        }
    }

    /// <summary>
    /// Does nothing when no monitor exists, so TidyUp can call it after the drive has already gone
    /// offline.
    /// </summary>
    private void StopUpdatingParameters()
    {
        if (parameterMonitor is not null)
        {
            parameterMonitor.Stop();
            parameterMonitor.ParameterValueChanged -= ParameterMonitor_ParameterValueChanged;
            parameterMonitor = null;
        }
    }

    [RelayCommand]
    private void UpdateComms()
    {
        // Both Online and ForceOnline block changes. The error dialog is started without being
        // awaited, and the method returns at once.
        switch (Drive.OnlineMode)
        {
            case OnlineMode.Online or OnlineMode.ForceOnline:
                _messageService
                    .ShowErrorAsync(
                        "Connection settings can only be changed when offline",
                        AppStrings.ErrorCaption)
                    .ConfigureAwait(false);
                return;
        }

        DriveView.Launcher.OpenUpdateComms();
        // Re-reads the address and slave id after the launcher call, so the bound fields show what
        // the drive now holds.
        ConnectionAddress = Drive.ConnectionAddress;
        DriveAddress = Drive.DeviceAddress.SlaveId;
    }

    [RelayCommand]
    private async Task Update()
    {
        if (_canUpdate)
        {
            DriveView.Launcher.OpenFirmwareUpgradeCommand.Execute(null);
        }
        else
        {
            await _messageService
                .ShowErrorAsync(ErrorMessageStrings.UpdateDisabled, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
    }

    [RelayCommand]
    private void SetIsEnabledToTrue(MonitorValue value)
    {
        value.IsEnabled = true;
    }

    /// <summary>
    /// IsDirty is always false here, so the save step is skipped. TidyUp runs before the closer, so
    /// the drive event handlers and monitors are released before the tab goes away.
    /// </summary>
    private async Task Close()
    {
        if (IsDirty)
        {
            SaveResult result = await SaveWorkAsync().ConfigureAwait(false);
            if (result is SaveResult.Cancelled or SaveResult.Error)
            {
                return;
            }
        }

        TidyUp();
        _closer.Close(this);
    }

    /// <summary>
    /// One dashboard tile. Only custom tools set CommandParameter, which is passed to the shared
    /// custom-layout command to pick the tool.
    /// </summary>
    public class DriveTool
    {
        public IRelayCommand? Command { get; set; }
        public object? CommandParameter { get; set; }
        public object? Icon { get; set; }
        public string? Title { get; set; } = "";
        public string? Description { get; set; } = "";
    }
}

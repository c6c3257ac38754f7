/*
 * Runs a scope view for one drive: the user picks a source for each trace, the settings are
 * written to the drive, and samples are streamed live or read back from a trigger capture into a
 * SciChart-based chart manager. The constructors wire drive events. Going online reads the drive's
 * scope config and starts monitor-info polling, and each monitor update refreshes the status text
 * and can join a capture that is already running. Samples arrive through Drive_ScopeUpdated into
 * ChartManager.ScopeDataRecords. When the drive reports the scope stopped, those records are
 * packed into _scopeFile and reloaded for saving, sharing or CSV export. Changes to UI-bound state
 * go through _dispatcherService.Invoke, and Dispose or TidyUp unhooks the drive events.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Scope;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.IxviVel.DriveFiles;
using BelsaBex.Ots.IxviVel.UserFiles.OTP;
using BelsaBex.Ots.IxviVel.UserFiles.OTS;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Scope;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Models;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Scicharts;
using IxviVelStudio2.Services;
using IxviVelStudio2.Windows;
using SciChart.Charting.ChartModifiers;
using SciChart.Charting.Model.ChartSeries;
using SciChart.Core.Extensions;
using SciChart.Data.Model;
using Wpf.Ui.Controls;
#pragma warning disable CA1416 // Validate platform compatibility



#nullable enable
namespace IxviVelStudio2.ViewModels;

public sealed partial class ScopeViewModel : ObservableObject, IDisposable, ITabItem
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<ScopeViewModel>();

    private readonly IDispatcherService _dispatcherService;
    private readonly IDockLayoutManager _dockLayoutManager;
    private readonly IFileService _fileService;
    private readonly IScopeLoggingService _loggingService;
    private readonly IMessageService _messageService;
    private readonly IWindowsPowerManager _powerManager;
    private readonly IProgress<ProgressModel> _progress;
    private readonly IProgressService _progressService;
    private readonly IProjectManager _projectManager;
    private readonly IScopePresetService _scopePresets;
    private readonly IShareService _shareService;
    private readonly IViewCloser _viewCloser;
    /// <summary>
    /// Minimum gap between message-queue pumps in Drive_ScopeUpdated, so a fast stream of packets
    /// pumps the UI queue at most about twenty times a second.
    /// </summary>
    private readonly TimeSpan _pumpInterval = TimeSpan.FromMilliseconds(50);
    /// <summary>
    /// Measures how long the current capture has run. The 250 ms dispatcher timer only updates the
    /// runtime text, trace values and FIFO count while this is running.
    /// </summary>
    private readonly Stopwatch _scopeRunTimeStopwatch = new();
    /// <summary>
    /// Serialises ViewportManager_RangeChanged, so overlapping range events cannot interleave their
    /// writes to ZoomInterval.
    /// </summary>
    private readonly object _zoomLock = new();
    private AsyncRelayCommand? _closeCommand;
    [ObservableProperty] private string _connectionStatus = string.Empty;
    [ObservableProperty] private Trip _currentTripInfo = default!;
    [ObservableProperty] private ScopeOperationModel _driveScopeOperationModel = default!;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Drive))] private IDriveView _driveView = default!;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(Title))] private string _filePath = default!;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsDirty))]
    [NotifyPropertyChangedFor(nameof(Title))]
    private bool _hasUnsavedWork;

    /// <summary>
    /// Stays true until the end of the main constructor, so metadata-changed events raised while
    /// the traces are being built do not flag a metadata write.
    /// </summary>
    private bool _isInitialising = true;
    private bool _isMetaDataWriteRequired;
    /// <summary>
    /// Set while ReadTriggerData runs. UpdateOnlineMode checks it and skips its own settings read
    /// while a trigger read is in progress.
    /// </summary>
    private bool _isReadingTriggerData;
    /// <summary>
    /// True once a file with a non-empty path has been loaded. StartScope then returns at once, and
    /// the trace selectors stay locked.
    /// </summary>
    private bool _isScopeDataFromFile;
    [ObservableProperty] private bool _isScopeModeEnabled = true;

    /// <summary>
    /// Drives CanEdit, which gates the save, share and scope-settings commands.
    /// OnIsScopeRunningChanged also mirrors it into ViewSettings.CanEdit.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(CanEdit))]
    [NotifyCanExecuteChangedFor(nameof(SaveDataToFileCommand))]
    [NotifyCanExecuteChangedFor(nameof(ShareCommand))]
    private bool _isScopeRunning = false;

    /// <summary>
    /// Time of the last forced message-queue pump, compared against _pumpInterval on each incoming
    /// stream.
    /// </summary>
    private DateTime _lastMessageQueuePump = DateTime.UtcNow;
    /// <summary>
    /// The most recent monitor snapshot from the scope service. GetSettingsFromDrive also
    /// overwrites its capture mode and read time. StartScope and StopScope read its Status and
    /// IsTriggerDataAvailable to decide between overwrite prompts and trigger reads.
    /// </summary>
    private ScopeMonitorInfo _lastMonitorInfo = default!;
    /// <summary>
    /// Per-channel metadata read from the drive or rebuilt from the traces before a write. It is
    /// also passed to ReadScopeInfoFile when scope info arrives in a stream.
    /// </summary>
    private IxviVelScopeMetaData _metaDataFile = default!;
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(IsOnline))] private OnlineMode _onlineMode = default!;
    [ObservableProperty] private string _monitorMode = string.Empty;
    [ObservableProperty] private string _monitorStatus = string.Empty;
    [ObservableProperty] private string _monitorTriggerDataStatus = string.Empty;
    [ObservableProperty] private string _runtime = string.Empty;
    /// <summary>
    /// The file being captured into or shown. It is null until a capture starts or a file is
    /// loaded, and the save and export paths do nothing or return early while it is null.
    /// </summary>
    private ScopeFile? _scopeFile;
    [ObservableProperty] private ScopeTraceModel _selectedChannel = default!;
    [ObservableProperty] private bool _showAllYAxisChecked;
    [ObservableProperty] private bool _showAllZeroLinesChecked;
    [ObservableProperty] private bool _showReadTriggerDataButton;
    /// <summary>
    /// Token for the running stream. Each StartStreamingData call replaces it, and
    /// ReleaseUnmanagedResources cancels it.
    /// </summary>
    private CancellationTokenSource _scopeStartCancellationTokenSource = new();
    private DispatcherTimer? _dispatcherTimer;
    /// <summary>
    /// While true, selection changes on the traces do not reconfigure the chart.
    /// UpdateScopeFromFile sets it so that loading many traces from a file reconfigures only once.
    /// </summary>
    private bool _suspendChannelConfigUpdate;
    private string? _tempFilePath;
    [ObservableProperty] private ScopeViewSettings _viewSettings = default!;
    [ObservableProperty] private string _zoomInterval = string.Empty;

    public ObservableCollection<ScopeTraceModel> Channels { get; } = [];

    public ObservableCollection<ScopeConfigSettingsFile> ScopePresets { get; } = [];

    /// <summary>
    /// Order matters here. ViewSettings must exist before the viewport manager reads AutoScaleX.
    /// ChartManager must exist before the operation model and the traces, which use its brushes.
    /// Drive events are hooked only after the traces exist.
    /// </summary>
    public ScopeViewModel(IDriveView drive, IMessageService messageService, IDispatcherService dispatcherService, IFileService fileService, IProjectManager projectManager, IViewCloser viewCloser, IWindowsPowerManager powerManager, IShareService shareService, IDockLayoutManager dockLayoutManager, IProgressService progressService, IScopePresetService scopePresets)
    {
        _messageService = messageService;
        _dispatcherService = dispatcherService;
        _fileService = fileService;
        _projectManager = projectManager;
        _viewCloser = viewCloser;
        _powerManager = powerManager;
        _dockLayoutManager = dockLayoutManager;
        _progressService = progressService;
        _scopePresets = scopePresets;
        _progress = new Progress<ProgressModel>(Progress_ProgressChanged);

        DriveView = drive;

        // Saved view settings are loaded when present; otherwise the next line creates defaults.
        if (ScopeViewSettings.DoesSettingsExist()) ViewSettings = ScopeViewSettings.Open();

        ViewSettings ??= new ScopeViewSettings();
        // The poll-delay setting is shown for every drive type except OptiDriveLegacy.
        ViewSettings.ShowScopePollDelay = Drive is not OptiDriveLegacy;
        ViewSettings.PropertyChanged += ViewSettings_PropertyChanged;

        var vpManager = CreateViewportManager();
        ChartManager = new ScichartsManager(vpManager, messageService, dispatcherService);

        ChartManager.UpdateScalingTime((int)ViewSettings.ScrollingTime.TotalMilliseconds);
        ChartManager.UpdateAutoScaleX(ViewSettings.AutoScaleX);

        // The operation model gets delegates rather than the collection, so it always sees the
        // current trace count and selections.
        DriveScopeOperationModel = new ScopeOperationModel(
            GetNumberOfChannelsUsed,
            GetChannel,
            ChartManager,
            messageService);
        DriveScopeOperationModel.SampleTimeChanged += DriveScopeOperationModel_SampleTimeChanged;

        SetupAvailableChannels();

        Drive.ScopeService.ScopeStopped += Drive_ScopeStopped;
        Drive.ScopeService.MonitorInfoUpdated += ScopeService_MonitorInfoUpdated;

        Drive.OnlineModeChanged += Drive_OnlineModeChanged;
        Drive.TripChanged += Drive_TripChanged;

        // Applies the battery rule once at start-up. The handler hooked below reapplies it on
        // every power-source change.
        UpdatedScopeBasedOnPowerSource();

        Drive.PowerSourceChanged += Drive_PowerSourceChanged;

        CurrentTripInfo = Drive.CurrentTrip;
        DispatcherTimerSetup();

        // For a drive loaded from a file, the poll delay is taken from the scope service into the
        // settings. That change then flows back through ViewSettings_PropertyChanged.
        if (Drive.DriveSource == DriveSource.File) ViewSettings.ScopePollDelay = Drive.ScopeService.ScopePollDelay;

        _shareService = shareService;

        // The logging service reads the same record list the chart manager fills, so file logging
        // sees every sample added to the chart.
        _loggingService = new ScopeLoggingService(ChartManager.ScopeDataRecords);

        // From here on, metadata changes on the traces mark a metadata write as needed.
        _isInitialising = false;
        UpdatePresets();
    }

    /// <summary>
    /// Reloads the preset list for this drive's IdCode, clearing first so repeated calls do not
    /// duplicate entries.
    /// </summary>
    private void UpdatePresets()
    {
        var presets = _scopePresets.GetScopeConfigSettingsFiles(Drive.IdCode);
        ScopePresets.Clear();
        foreach (var preset in presets) ScopePresets.Add(preset);
    }

    /// <summary>
    /// Builds the normal view, then loads the saved file into it. FilePath is set before loading so
    /// that UpdateScopeFromFile sees a path and locks the trace selectors.
    /// </summary>
    public ScopeViewModel(ScopeFile scopeFile, IDriveView drive, IMessageService messageService, IDispatcherService dispatcherService, IFileService fileService, IProjectManager projectManager, IViewCloser viewCloser, IWindowsPowerManager powerManager, IShareService shareService, IDockLayoutManager dockLayoutManager, IProgressService progressService, IScopePresetService scopePresets)
        : this(drive, messageService, dispatcherService, fileService, projectManager, viewCloser, powerManager, shareService, dockLayoutManager, progressService, scopePresets)
    {
        FilePath = scopeFile.FilePath;
        UpdateScopeFromFile(scopeFile);
    }

    /// <summary>
    /// Same as the ScopeFile constructor but for the ScopeProgram format, which has its own loading
    /// overload.
    /// </summary>
    public ScopeViewModel(ScopeProgram scopeFile, IDriveView drive, IMessageService messageService, IDispatcherService dispatcherService, IFileService fileService, IProjectManager projectManager, IViewCloser viewCloser, IWindowsPowerManager powerManager, IShareService shareService, IDockLayoutManager dockLayoutManager, IProgressService progressService, IScopePresetService scopePresets)
        : this(drive, messageService, dispatcherService, fileService, projectManager, viewCloser, powerManager, shareService, dockLayoutManager, progressService, scopePresets)
    {
        FilePath = scopeFile.FilePath;
        UpdateScopeFromFile(scopeFile);
    }

    public Action<ShowTooltipOptions> UpdateToolTips
    {
        get => ViewSettings.UpdateToolTips;
        set => ViewSettings.UpdateToolTips = value;
    }


    public IDrive Drive => DriveView?.Drive!;

    public ScichartsManager ChartManager { get; }

    public bool CanEdit => !IsScopeRunning;

    /// <summary>
    /// Releases on the dispatcher because the timer, the chart and the channel collection belong to
    /// the UI thread. The logging service is then disposed on the calling thread.
    /// </summary>
    public void Dispose()
    {
        _dispatcherService.Invoke(ReleaseUnmanagedResources);
        _loggingService.Dispose();
        GC.SuppressFinalize(this);
    }

    public bool IsOnline => OnlineMode == OnlineMode.Online;

    public string GetTabTitle()
    {
        return this.CreateTabTitle();
    }

    public string Title => GetTabTitle();
    public required string Description { get; set; }
    public string? Id { get; set; }
    public bool IsDirty => HasUnsavedWork;
    public string ToolTip => $"{Drive.Name} {Drive.DriveTypeName} {Drive.Rating.RatingString}".Trim();

    /// <summary>
    /// Used by the tab host. It returns NothingToSave unless there is unsaved work and a scope
    /// file.
    /// </summary>
    public Task<SaveResult> SaveWorkAsync()
    {
        return AskToSaveIfNeeded();
    }

    /// <summary>
    /// Persists the view settings, then unhooks everything. Close calls this only after the save
    /// prompt has succeeded or been skipped.
    /// </summary>
    public void TidyUp()
    {
        ViewSettings.Save();
        _dispatcherService.Invoke(ReleaseUnmanagedResources);
    }

    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);

    /// <summary>
    /// Keeps the settings panel read-only while a capture runs.
    /// </summary>
    partial void OnIsScopeRunningChanged(bool value)
    {
        ViewSettings.CanEdit = !value;
    }

    private void Drive_PowerSourceChanged(object? sender, EventArgs e)
    {
        UpdatedScopeBasedOnPowerSource();
    }

    /// <summary>
    /// Only OptiDriveLegacy drives are affected. On battery, scope mode is disabled and any running
    /// scope is stopped without waiting. Any other power source enables it again.
    /// </summary>
    private void UpdatedScopeBasedOnPowerSource()
    {
        if (Drive is OptiDriveLegacy)
            if (Drive.CurrentPowerSource == PowerSource.Battery)
            {
                IsScopeModeEnabled = false;
                StopScope();
            }
            else
            {
                IsScopeModeEnabled = true;
            }
    }

    [RelayCommand]
    private void DeselectChannel()
    {
        SelectedChannel = null!;
    }

    private void Progress_ProgressChanged(ProgressModel obj)
    {
        _progressService.UpdateProgress(obj);
    }

    /// <summary>
    /// Converts a 1-based channel number into a trace. For example, with four traces, 0 and 5 give
    /// null and 3 gives Channels[2].SelectedChannel.
    /// </summary>
    private IScopeChannel? GetChannel(byte channelNumber)
    {
        return channelNumber == 0 || Channels.Count < channelNumber
            ? null
            : Channels[channelNumber - 1].SelectedChannel;
    }

    /// <summary>
    /// Counts traces whose selection has an Index above zero. Index 0 is the Off entry added first
    /// in SetupAvailableChannels.
    /// </summary>
    private int GetNumberOfChannelsUsed()
    {
        return Channels.Count(c => c.SelectedChannel is { Index: > 0 });
    }

    /// <summary>
    /// For sample times below 3, the poll delay is forced to 5 on a serial connection and to 1 on
    /// any other. A sample time of 3 or more leaves the delay as it is.
    /// </summary>
    private void DriveScopeOperationModel_SampleTimeChanged(object? sender, EventArgs e)
    {
        if (DriveScopeOperationModel.SampleTime < 3)
            ViewSettings.ScopePollDelay = Drive.ConnectionAddress?.Type == ConnectionType.Serial ? 5 : 1;
    }

    /// <summary>
    /// Trips are marked only while capturing and only for a code above zero. The mark goes on the
    /// chart at its latest time and is also stored as an annotation in the capture file.
    /// </summary>
    private void Drive_TripChanged(object? sender, EventArgs e)
    {
        CurrentTripInfo = Drive?.CurrentTrip;

        if (IsScopeRunning && CurrentTripInfo?.Code > 0)
        {
            var chartTime = ChartManager.GetLatestTime();
            ChartManager.AddTripToChart(chartTime, CurrentTripInfo);
            _scopeFile?.Annotations.Add(new TripAnnotation
            {
                Code = CurrentTripInfo.Code,
                TimeMs = chartTime.TotalMilliseconds
            });
            Log.LogInformation("Trip {trip} added to chart with time {chartTime}", CurrentTripInfo.Display, chartTime);
        }
    }

    /// <summary>
    /// The range-changed hook drives the zoom-interval text. The surface-attached hook refreshes
    /// the online mode once the chart is ready.
    /// </summary>
    private AutoRangeViewportManager CreateViewportManager()
    {
        var manager = new AutoRangeViewportManager
        {
            AutoScaleX = ViewSettings.AutoScaleX
        };

        manager.RangeChangedAction += ViewportManager_RangeChanged;
        manager.SurfaceAttached += ViewportManager_SurfaceAttached;

        return manager;
    }

    /// <summary>
    /// Builds one trace model per supported scope channel. Each trace gets its own copy of the
    /// list, whose first entry is always the Off parameter.
    /// </summary>
    private void SetupAvailableChannels()
    {
        var channels = new List<IScopeChannel>
        {
            new ScopeParameter(AppStrings.ScopeChannelOff)
        };

        channels.AddRange(Drive.ScopeService.GetAvailableScopeChannels());
        // When this limit applies, every trace from the third on (i >= 2) only offers channels
        // whose ValueSource is Scope, plus the Off entry.
        var onlyUseMonitorForTrace1 = Drive.ScopeService.HasE3Limitation;

        for (var i = 0; i < Drive.ScopeService.NumberOfSupportedScopeChannels; i++)
        {
            List<IScopeChannel> availableChannels;
            if (onlyUseMonitorForTrace1 && i >= 2)
                availableChannels = new List<IScopeChannel>(channels.Where(c =>
                    c is ScopeChannel { ValueSource: ScopeValueSource.Scope } or ScopeParameter { Index: 0 }));
            else
                availableChannels = new List<IScopeChannel>(channels);

            // Each trace takes the preset brush at its own index, so the brush list must have at
            // least as many entries as NumberOfSupportedScopeChannels.
            var channelModel = new ScopeTraceModel(_messageService, Drive)
            {
                Channels = new ObservableCollection<IScopeChannel>(availableChannels),
                ColourBrush = ChartManager.PresetBrushes[i],
                CanChangeChannel = true
            };

            channelModel.SelectedChannelChanged += Channel_SelectedChannelChanged;
            channelModel.MetaDataChanged += Channel_MetaDataChanged;

            Channels.Add(channelModel);
        }

        SelectedChannel = Channels.First();
    }

    /// <summary>
    /// Restores each trace to the preset brush at its position, matching the assignment made in
    /// SetupAvailableChannels.
    /// </summary>
    [RelayCommand]
    private void ResetColours()
    {
        for (var index = 0; index < Channels.Count; index++)
        {
            var colour = Channels[index];
            colour.ColourBrush = ChartManager.PresetBrushes[index];
        }
    }

    /// <summary>
    /// Only flags that a write is due. The metadata itself is built and written in WriteMetaData.
    /// </summary>
    private void Channel_MetaDataChanged(object? sender, EventArgs e)
    {
        if (_isInitialising) return;
        _isMetaDataWriteRequired = true;
    }

    /// <summary>
    /// Only runs for OptiDrive drives. The metadata is rebuilt from used traces on the UI thread,
    /// then written to the drive. A failed write is only logged, and the flag is cleared in every
    /// case.
    /// </summary>
    private async Task WriteMetaData()
    {
        if (Drive is OptiDrive d)
        {
            _dispatcherService.Invoke(() =>
            {
                _metaDataFile = new IxviVelScopeMetaData();
                foreach (var channel in Channels)
                    if (channel.IsUsed)
                    {
                        // Traces that return no metadata are skipped, so the file may hold fewer
                        // entries than there are used traces.
                        var meta = channel.GetMetaData();
                        if (meta is not null) _metaDataFile.Data.Add(meta);
                    }
            });
            try
            {
                await d.WriteFileAsync(_metaDataFile);
            }
            catch (Exception e)
            {
                Log.LogError(e, "Failed to write scope meta data");
            }
        }

        _isMetaDataWriteRequired = false;
    }

    /// <summary>
    /// Reconfigures the chart unless a bulk load suppresses it. The operation model is always told,
    /// so its channel-dependent values stay current.
    /// </summary>
    private void Channel_SelectedChannelChanged(object? sender, EventArgs e)
    {
        if (!_suspendChannelConfigUpdate)
            ConfigureSciCharts();
        DriveScopeOperationModel.InvokeChannelUpdate();
    }

    /// <summary>
    /// Once the chart surface exists, the drive's current online mode is applied, which may trigger
    /// a settings read and monitoring.
    /// </summary>
    private void ViewportManager_SurfaceAttached(object? sender, EventArgs e)
    {
        if (Drive is not null) UpdateOnlineMode(Drive!.OnlineMode);
    }

    /// <summary>
    /// Routes each changed view setting to its consumer. Properties not listed here only affect the
    /// settings object itself.
    /// </summary>
    private void ViewSettings_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(ScopeViewSettings.ShowDataPoints):
                Log.LogTrace("Show data points = {showDataPoints}", ViewSettings.ShowDataPoints.ToString());
                ChartManager.OnShowDataPointsChanged(ViewSettings.ShowDataPoints);
                break;
            case nameof(ScopeViewSettings.ScopePollDelay):
                Log.LogTrace("Scope poll delay = {poll}", ViewSettings.ScopePollDelay.ToString());
                OnScopePollDelayChanged(ViewSettings.ScopePollDelay);
                break;
            case nameof(ScopeViewSettings.ScrollingTime):
                ChartManager.UpdateScalingTime((int)ViewSettings.ScrollingTime.TotalMilliseconds);
                break;
            case nameof(ScopeViewSettings.AutoScaleX):
                ChartManager.UpdateAutoScaleX(ViewSettings.AutoScaleX);
                break;
            case nameof(ScopeViewSettings.MajorTickDelta):
                // MajorTickDelta is a number of seconds, so a value of 2 sets a 2-second tick
                // spacing.
                ChartManager.UpdateXMajorDelta(TimeSpan.FromSeconds(ViewSettings.MajorTickDelta));
                break;
        }
    }

    private void OnScopePollDelayChanged(int value)
    {
        Drive.ScopeService.ScopePollDelay = value;
    }

    /// <summary>
    /// Ignored while the chart already holds data, so captured data is not disturbed by a drop or
    /// return of the connection.
    /// </summary>
    private void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args)
    {
        if (!ChartManager.IsDataInSeries)
            _ = UpdateOnlineMode(args.Status);
    }

    /// <summary>
    /// Online means: read the drive's settings, unless a trigger read is doing that itself, then
    /// start monitor polling on the dispatcher. Offline stops the polling.
    /// </summary>
    private async Task UpdateOnlineMode(OnlineMode mode)
    {
        OnlineMode = mode;

        if (IsOnline)
        {
            if (!_isReadingTriggerData)
                await GetSettingsFromDrive().ConfigureAwait(false);

            _dispatcherService.Invoke(() =>
            {
                Drive?.ScopeService.StartMonitoringInfo();
            });
        }

        else
        {
            Drive?.ScopeService.StopMonitoringInfo();
        }
    }

    /// <summary>
    /// Caches the snapshot so the status text and StartScope/StopScope work from the latest value.
    /// </summary>
    private void ScopeService_MonitorInfoUpdated(object? sender, ScopeMonitorInfoEventArgs e)
    {
        _lastMonitorInfo = e.Info;
        ScopeStatusUpdated();
    }

    /// <summary>
    /// Turns the cached monitor snapshot into the three status strings. Each ScopeStatus value maps
    /// to its own display string, and any other value shows Unknown.
    /// </summary>
    private void ScopeStatusUpdated()
    {
        MonitorMode = _lastMonitorInfo.IsContinuousCapture
            ? AppStrings.ContinuousCapture
            : AppStrings.TriggerMode;

        // The read-trigger button is visible only while the drive reports trigger data waiting.
        ShowReadTriggerDataButton = _lastMonitorInfo.IsTriggerDataAvailable;

        MonitorTriggerDataStatus = _lastMonitorInfo.IsTriggerDataAvailable
            ? AppStrings.TriggerDataAvailable
            : string.Empty;

        switch (_lastMonitorInfo.Status)
        {
            case ScopeStatus.NotAvailable:
                MonitorStatus = AppStrings.Scope_Idle;
                break;
            case ScopeStatus.Idle:
                MonitorStatus = AppStrings.Scope_Armed;
                break;
            case ScopeStatus.Capturing:
                MonitorStatus = AppStrings.Scope_Capturing;
                break;
            case ScopeStatus.ReadError:
                MonitorStatus = AppStrings.Scope_Error;
                break;
            case ScopeStatus.Saving:
                MonitorStatus = AppStrings.Scope_Saving;
                break;
            case ScopeStatus.Unavailable:
                MonitorStatus = AppStrings.Scope_Unavailable;
                break;
            default:
                MonitorStatus = AppStrings.Unknown;
                break;
        }

        // When a continuous capture is already running on the drive but not in this session,
        // streaming starts here to join it. The call is not awaited.
        if (Drive.OnlineMode == OnlineMode.Online && !Drive.ScopeService.IsScopeRunning)
        {
            var status = _lastMonitorInfo;
            if (status.IsContinuousCapture && status.Status == ScopeStatus.Capturing)
            {
                Log.LogInformation("Joining already running scope session");
                StartStreamingData();
            }
        }
    }

    /// <summary>
    /// While a capture runs, the tick spacing is left alone; otherwise it is reset to one second
    /// when the view loads.
    /// </summary>
    [RelayCommand]
    private void Loaded()
    {
        if (IsScopeRunning) return;
        ChartManager.UpdateXMajorDelta(TimeSpan.FromSeconds(1));
    }

    [RelayCommand]
    private async Task GetSettingsFromDrive()
    {
        try
        {
            Log.LogInformation("Reading scope settings from drive");
            // The operation object taken from the model is passed to the read and then applied
            // back to the model on the UI thread.
            var currentOperaion = DriveScopeOperationModel.GetOperation();
            var channelsFromDrive = await Drive.ScopeService.ReadCurrentScopeConfig(currentOperaion).ConfigureAwait(false);

            // get the scope operation from the drive in terms of what is available in the combo boxes
            _dispatcherService.Invoke(() => { DriveScopeOperationModel.SetOperation(currentOperaion); });

            // The monitor snapshot takes the capture mode just read, and the status strings are
            // rebuilt at once rather than waiting for the next poll.
            _lastMonitorInfo.IsContinuousCapture =
                DriveScopeOperationModel.IsContinuousCapture; // set previous last monitor info capture mode
            _lastMonitorInfo.LastRead = DateTime.UtcNow;
            ScopeStatusUpdated();

            // A NotSupportedException from the metadata read is ignored, and any other failure is
            // only logged. In both cases the previous _metaDataFile is kept.
            try
            {
                var meta = await Drive.ReadFileAsync<IxviVelScopeMetaData>().ConfigureAwait(false);
                _metaDataFile = meta;
            }
            catch (NotSupportedException)
            {
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to read metadata file");
            }


            // Channel selections are updated before metadata is applied, because the metadata is
            // matched against the selections just set.
            _dispatcherService.Invoke(() =>
            {
                UpdateChannels(channelsFromDrive);

                if (_metaDataFile is not null) UpdateChannelsWithMetaData(_metaDataFile);
            });
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to get scope settings from drive");
        }
    }

    /// <summary>
    /// Matches each trace's selection to a metadata entry with the same Index and Bit, taking the
    /// first match. Traces without a selection or a match keep their metadata.
    /// </summary>
    private void UpdateChannelsWithMetaData(IxviVelScopeMetaData metaDataFile)
    {
        foreach (var channel in Channels)
            if (channel.SelectedChannel is not null)
            {
                var meta = metaDataFile.Data.Where(md => md.ChannelIndex == channel.SelectedChannel.Index)
                    .FirstOrDefault(md => md.Bit == channel.SelectedChannel.Bit);

                if (meta is not null) channel.SetMetaData(meta);
            }
    }

    /// <summary>
    /// Aligns the traces with the list read from the drive, position by position. A trace that
    /// already matches only refreshes its units. A trace that differs is reselected from its own
    /// options.
    /// </summary>
    private void UpdateChannels(List<IScopeChannel> channelsFromDrive)
    {
        for (var index = 0; index < channelsFromDrive.Count; index++)
        {
            int? channelFromDrive = channelsFromDrive[index].Index;
            if ((Channels[index].SelectedChannel?.Index == channelFromDrive) &&
                (Channels[index].SelectedChannel?.Bit == channelsFromDrive[index].Bit))
            {
                // On OptiDriveLegacy the matching trace is replaced with the drive's object only
                // when units differ. Other drives update units and decimal places in place.
                if (Drive is OptiDriveLegacy)
                {
                    if (Channels[index].SelectedChannel.Units != channelsFromDrive[index].Units)
                        Channels[index].SelectedChannel = channelsFromDrive[index];
                }
                else
                {
                    Channels[index].SelectedChannel.Units = channelsFromDrive[index].Units;
                    Channels[index].SelectedChannel.DecimalPlaces = channelsFromDrive[index].DecimalPlaces;
                }
            }
            else
            {
                // Clearing first means the new selection always raises a change, even when the
                // same option is picked again.
                Channels[index].SelectedChannel = null;
                // ScopeChannel entries match on Index and units. Anything else matches on Index
                // and Bit. If nothing matches, the trace is left with no selection.
                Channels[index].SelectedChannel = Channels[index].Channels.FirstOrDefault(c =>
                {
                    var driveChannel = channelsFromDrive[index];
                    if (c is ScopeChannel cl && driveChannel is ScopeChannel existing)
                        return cl.Index == existing.Index && cl.Channel.units == existing.Channel.units;
                    return c.Index == driveChannel.Index && c.Bit == driveChannel.Bit;
                });
            }

            Channels[index].RefreshProperties();

            // While idle every trace shows its controls. During a capture only used traces do.
            Channels[index].ShowChannelControl =
                !IsScopeRunning || Channels[index].IsUsed; // Empty channel view if not used
        }

        // need this when selected drive is OTI and user file has less channels than original drive file e.g. for E1
        // no continous so all channels should be off!!
        if (Drive is OptiDrive)
            for (var index = channelsFromDrive.Count; index < Channels.Count; index++)
            {
                // Traces beyond the drive's list are switched Off. For example, with two channels
                // read and four traces, traces 3 and 4 become Off.
                Channels[index].SelectedChannel =
                    new ScopeParameter(AppStrings.ScopeChannelOff); // set to channel off. Empty chart read off.
                Channels[index].RefreshProperties();
                Channels[index].ShowChannelControl =
                    !IsScopeRunning || Channels[index].IsUsed; // Empty channel view if not used
            }
    }

    /// <summary>
    /// A 250 ms UI-thread timer. It runs for the life of the view and only does work while the
    /// runtime stopwatch is running.
    /// </summary>
    private void DispatcherTimerSetup()
    {
        var dispatcherTimer = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(250)
        };

        dispatcherTimer.Tick += DispatcherTimer_Tick;
        dispatcherTimer.Start();
        _dispatcherTimer = dispatcherTimer;
    }

    /// <summary>
    /// Refreshes the runtime text, trace values and FIFO count during a capture. For example, an
    /// elapsed time of 1 h 2 min 3 s is passed as "00", "01", "02", "03".
    /// </summary>
    private void DispatcherTimer_Tick(object? sender, EventArgs e)
    {
        if (_scopeRunTimeStopwatch.IsRunning)
        {
            var elapsed = _scopeRunTimeStopwatch.Elapsed;
            Runtime = string.Format(AppStrings.ScopeRuntimeFormatter,
                elapsed.Days.ToString("D2"),
                elapsed.Hours.ToString("D2"),
                elapsed.Minutes.ToString("D2"),
                elapsed.Seconds.ToString("D2"));

            // Only chart series tagged with a real channel, Index above 0, update a trace value.
            // The tag's Number is used directly as the position in Channels.
            foreach (var item in ChartManager.ChartData)
                if (item.Key is ScichartsManager.ChannelTag { Channel.Index: > 0 } channelDataTag)
                    Channels[channelDataTag.Number].Value = $"{item.Value.LatestYValue}";

            // Shows the point count of the first series as the current FIFO fill, or 0 when no
            // series exist.
            ViewSettings.CurrentFiFoCount =
                ChartManager.ChartData.Count > 0 ? ChartManager.ChartData.First().Value.Count : 0;

            // Called on each tick of a capture, so the PC does not sleep while data is streaming.
            _powerManager.PreventPowerSave();
        }
    }

    /// <summary>
    /// Formats the visible time span for display. For example, a range of 1.5 s gives "00", "00",
    /// "00", "01", "500". An OverflowException from the subtraction clears the text instead.
    /// </summary>
    private void ViewportManager_RangeChanged(object? sender, RangeChangedEventArgs args)
    {
        lock (_zoomLock)
        {
            try
            {
                var range = args.NewRange;
                var intervalTimeSpan = range.Max - range.Min;
                ZoomInterval = string.Format(AppStrings.ScopeZoomInterval,
                    intervalTimeSpan.Days.ToString("D2"),
                    intervalTimeSpan.Hours.ToString("D2"),
                    intervalTimeSpan.Minutes.ToString("D2"),
                    intervalTimeSpan.Seconds.ToString("D2"),
                    intervalTimeSpan.Milliseconds.ToString("D3"));
            }
            catch (OverflowException)
            {
                ZoomInterval = string.Empty;
            }
        }
    }

    /// <summary>
    /// Cancels streaming, stops the timer and the chart, and unhooks every drive event. DriveView
    /// is cleared last, so Drive is null afterwards and a second call skips the drive section.
    /// </summary>
    private void ReleaseUnmanagedResources()
    {
        _scopeStartCancellationTokenSource?.Cancel();
        if (_dispatcherTimer is not null)
        {
            _dispatcherTimer.Stop();
            _dispatcherTimer.Tick -= DispatcherTimer_Tick;
        }
        ChartManager?.Release();
        if (Drive is not null)
        {
            Drive.ScopeService.StopMonitoringInfo();
            Drive.ScopeService.MonitorInfoUpdated -= ScopeService_MonitorInfoUpdated;
            Drive.ScopeService.ScopeStopped -= Drive_ScopeStopped;
            Drive.OnlineModeChanged -= Drive_OnlineModeChanged;
            Drive.TripChanged -= Drive_TripChanged;
            Drive.PowerSourceChanged -= Drive_PowerSourceChanged;
            Channels.Clear();
        }

        DriveView = null!;
    }

    /// <summary>
    /// Returns true when the caller should stop: either every trace is Off and an empty list was
    /// written, or configuring failed. False means channels were written. Metadata is written
    /// before the scope is configured.
    /// </summary>
    [RelayCommand]
    private async Task<bool> SetSettingsInDrive()
    {
        try
        {
            // Only traces not set to Off (Index 0) are sent. Their order follows the trace order.
            var channelList = Channels
                .Where(c => c.SelectedChannel.Index != 0)
                .Select(c => c.SelectedChannel)
                .ToList();

            await WriteMetaData();

            await Drive.ScopeService.ConfigureScope(channelList, DriveScopeOperationModel.GetOperation()).ConfigureAwait(false);

            if (channelList.IsEmpty())
            {
                Log.LogInformation("Writing empty channel list to scope");
                return true;
            }

            Log.LogInformation("Writing channel list to scope");
            return false;
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to configure scope");
            return true;
        }
    }

    /// <summary>
    /// Starts a live stream once the scope service allows it. The two refusal statuses reset the
    /// running state on the UI thread and show the status name as the error. Any other unknown
    /// status throws.
    /// </summary>
    private async Task StartStreamingData()
    {
        var startStatus = await Drive.ScopeService.CanStartScope();

        switch (startStatus)
        {
            case StartScopeStatus.InvalidOperation:
            case StartScopeStatus.AlreadyOnline:
                _dispatcherService.Invoke(() =>
                {
                    IsScopeRunning = false;
                    _scopeRunTimeStopwatch.Stop();
                    _ = _messageService.ShowErrorAsync(startStatus.ToString(),
                        ErrorMessageStrings.Caption_ScopeStartFailed);
                });
                return;
            case StartScopeStatus.Ok:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        // The chart is configured and the new file created before StartScope, so the first packets
        // land in empty series and a fresh record list.
        ConfigureSciCharts();
        _scopeRunTimeStopwatch.Restart();

        // A new token for each run. The one from the previous run is not reused.
        _scopeStartCancellationTokenSource = new CancellationTokenSource();

        CreateNewScopeFile();

        try
        {
            // Drive_ScopeUpdated receives every packet of this run. File logging starts right
            // after, using the same channel selection.
            Drive.ScopeService.StartScope(_scopeStartCancellationTokenSource.Token, Drive_ScopeUpdated);
            StartLogging();

            // During the capture the selectors are locked, only used traces stay visible, and the
            // zoom is reset so the view follows the incoming data.
            _dispatcherService.Invoke(() =>
            {
                IsScopeRunning = true;
                foreach (var value in Channels)
                {
                    value.CanChangeChannel = false;
                    value.ShowChannelControl = value.IsUsed;
                }

                ResetZoomState();
            });
        }

        catch (Exception ex)
        {
            Log.LogError( "Error starting scope with error: {exception}", ex);
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToStartScope,
                ErrorMessageStrings.Caption_ScopeStartFailed);
        }
    }

    /// <summary>
    /// Does nothing unless logging is enabled and a path is given. A zero logging interval selects
    /// streaming of every sample. Any other interval logs at that period in milliseconds. Both use
    /// the chosen sample limit.
    /// </summary>
    private void StartLogging()
    {
        if (!DriveScopeOperationModel.LogToFile) return;
        if (string.IsNullOrWhiteSpace(DriveScopeOperationModel.ScopeLogFilePath)) return;

        if (DriveScopeOperationModel.SelectedLoggingInterval.Key == TimeSpan.Zero)
            _loggingService.StartStreaming(
                DriveScopeOperationModel.ScopeLogFilePath,
                GetSelectedChannels(),
                DriveScopeOperationModel.SelectedSampleLimit.Value.Key);
        else
            _loggingService.StartLogging(
                DriveScopeOperationModel.ScopeLogFilePath,
                GetSelectedChannels(),
                DriveScopeOperationModel.SelectedLoggingInterval.Key.TotalMilliseconds,
                DriveScopeOperationModel.SelectedSampleLimit.Value.Key);
    }

    /// <summary>
    /// The same selection rule as GetNumberOfChannelsUsed, but returning the channels. The query is
    /// lazy and reads Channels when enumerated.
    /// </summary>
    private IEnumerable<IScopeChannel> GetSelectedChannels()
    {
        return Channels
            .Where(c => c.SelectedChannel is { Index: > 0 })
            .Select(model => model.SelectedChannel);
    }

    /// <summary>
    /// Rebuilds the chart series on the UI thread from the current traces, the y-axis mode and the
    /// FIFO capacity.
    /// </summary>
    private void ConfigureSciCharts()
    {
        _dispatcherService.Invoke(() =>
        {
            ChartManager.ConfigureSciCharts(Channels, ViewSettings.ShowOnOneYAxis, ViewSettings.FifoCapacity,
                ViewSettings.ShowOnOneYAxis);
        });
    }

    [RelayCommand]
    private void ResetZoomState()
    {
        ChartManager.ViewportManager.ResetZoomState();
    }

    /// <summary>
    /// Only works online. The chart is reset and reconfigured from the drive's settings, then the
    /// trigger buffer is read into a new capture file with progress shown.
    /// </summary>
    [RelayCommand]
    private async Task ReadTriggerData()
    {
        // must be online to read and stop scope afterwards
        if (IsOnline)
        {
            ChartManager.Reset();
            await GetSettingsFromDrive().ConfigureAwait(false);
            ConfigureSciCharts();
            // When no series exist after configuring, every trace is Off and nothing is read.
            if (!ChartManager.RenderableSeriesViewModels.IsEmpty())
                try
                {
                    // Setting this before the read stops UpdateOnlineMode from starting its own
                    // settings read during the transfer.
                    _isReadingTriggerData = true;
                    CreateNewScopeFile();
                    _progressService.ShowProgress = true;
                    _progressService.Message = AppStrings.ReadingTriggerData;
                    await Drive.ScopeService.ReadTriggerData(_progress,
                            CancellationToken.None,
                            Drive_ScopeUpdated)
                        .ConfigureAwait(false);
                    // After the trigger data has been read, a scope that is still running is
                    // stopped, which in turn runs Drive_ScopeStopped.
                    if (Drive.ScopeService.IsScopeRunning)
                        await StopScope().ConfigureAwait(false);
                }
                catch
                {
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.ReadTriggerFailed,
                            ErrorMessageStrings.Caption_ReadFailed)
                        .ConfigureAwait(false);
                }
                finally
                {
                    // Runs on success and failure, so the progress bar is always cleared and the
                    // chart redrawn.
                    _isReadingTriggerData = false;
                    _progressService.Reset();
                    ChartManager.ForceRedraw();
                }
        }
        else
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.ReadTriggerOffline,
                    ErrorMessageStrings.Caption_ReadFailed)
                .ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Clearing selections also clears chart data. When data is present the user must confirm, and
    /// answering No leaves both untouched.
    /// </summary>
    [RelayCommand]
    private async Task ResetAllChannelSelections()
    {
        if (ChartManager.IsDataInSeries)
        {
            if (await _messageService.ShowYesNoAsync(AppStrings.ClearScopeDataQuestion,
                        AppStrings.Clear) == MessageResult.No)
                return;

            ChartManager.Reset();
        }

        foreach (var channel in Channels) channel.ResetChannelSelectionCommand.Execute(null!);
    }

    [RelayCommand]
    private void ShowAllYAxis()
    {
        foreach (var channel in Channels)
            channel.ShowYAxis = ShowAllYAxisChecked;
    }

    [RelayCommand]
    private void ShowAllZeroLines()
    {
        foreach (var channel in Channels)
            channel.ShowZeroLine = ShowAllZeroLinesChecked;
    }

    [RelayCommand]
    private void EnableAllAutoScaling()
    {
        foreach (var channel in Channels)
            channel.AutoScaling = true;
    }

    /// <summary>
    /// Metadata is written even when the user later cancels the close. If the save is cancelled or
    /// fails, the tab stays open and nothing is released.
    /// </summary>
    private async Task Close()
    {
        await WriteMetaData().ConfigureAwait(false);

        if (IsDirty)
            switch (await SaveWorkAsync().ConfigureAwait(false))
            {
                case SaveResult.Cancelled:
                case SaveResult.SaveFailed:
                    return;
            }

        TidyUp();
        _viewCloser.Close(this);
    }

    /// <summary>
    /// Exports the current file and the selected channels. Any exception is logged and shown
    /// without rethrowing.
    /// </summary>
    [RelayCommand]
    private void ExportToCsv()
    {
        try
        {
            ChartManager.SaveScopeDataToCsv(_scopeFile, GetSelectedChannels());
        }
        catch (Exception ex)
        {
            _ = _messageService.ShowErrorAsync(ErrorMessageStrings.FileExportFailed_Csv,
                AppStrings.ErrorCaption);
            Log.LogError(ex, "Failed to save scope CSV");
        }
    }

    /// <summary>
    /// Lets the user pick a preset. Its operation settings, trace layout and watch lists are
    /// applied in that order, and only when the dialog is confirmed with a file selected.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task OpenScopeSettings()
    {
        var vm = new ScopePresetSelectionViewModel(ScopePresets, Drive.ScopeService.GetAvailableScopeChannels());

        var result = await new ScopePresetSelectionDialog(AppHost.Instance.GetRequiredService<IContentPresenter>().Presenter,
                vm)
            .ShowAsync();
        if (result == ContentDialogResult.Primary && vm.SelectedFile != null)
        {
            var file = vm.SelectedFile.File;

            // get scope operation from the file
            var settingsOperation = file.Settings?.GetOperation();

            // The operation lists are updated before the operation is set, so the model's options
            // contain the preset's values.
            if (settingsOperation is not null)
            {
                Drive.ScopeService.UpdateOperationsLists(settingsOperation);

                _dispatcherService.Invoke(() => { DriveScopeOperationModel.SetOperation(settingsOperation); });
            }

            GetChannelsFromRecords(file.Channels);
            OpenWatchChartWindow(file.WatchChartParameters);
            OpenWatchWindow(file.WatchParameters);
        }
    }

    /// <summary>
    /// Opens a chart tool for this drive only if the list is not empty and no tool with the same id
    /// already exists. Ids that the parameter manager cannot find are dropped by OfType.
    /// </summary>
    private void OpenWatchChartWindow(List<string> watchChartParameters)
    {
        if (watchChartParameters.Count > 0)
        {
            var id = "Chart_" + Drive.GuidString;
            if (_dockLayoutManager.CanAddTool(id))
            {
                var chart = new ParameterChartViewModel(_messageService, _dispatcherService,
                    _dockLayoutManager, Drive)
                {
                    Id = id,
                    Title = $"Chart ({Drive.DriveTypeName})"
                };

                _dockLayoutManager.AddTool(chart);
                foreach (var parameter in watchChartParameters
                             .Select(parameterId => Drive?.ParameterManager.FindDriveParameterById(parameterId))
                             .OfType<IParameter>())
                    chart?.WatchList.Add(parameter);
            }
        }
    }

    /// <summary>
    /// Asks Yes/No/Cancel. Ok and Yes save; Cancel keeps the view open; No counts as nothing to
    /// save. After saving, HasUnsavedWork still set means the save did not complete, for example
    /// because the dialog was dismissed, so it reports SaveFailed.
    /// </summary>
    private async Task<SaveResult> AskToSaveIfNeeded()
    {
        if (!HasUnsavedWork || _scopeFile is null) return SaveResult.NothingToSave;

        var driveName = $"{Drive.Name} {Drive.DriveTypeName} {Drive.Rating.RatingString}".Trim();

        switch (await _messageService.ShowYesNoCancelAsync(
                    string.Format(AppStrings.SaveScopeFileQuestion, driveName),
                    AppStrings.Caption_SaveScopeFile)
                .ConfigureAwait(false))
        {
            case MessageResult.Ok:
            case MessageResult.Yes:
                await SaveDataToFile();
                return HasUnsavedWork ? SaveResult.SaveFailed : SaveResult.Saved;
            case MessageResult.Cancel:
                return SaveResult.Cancelled;
            default:
                return SaveResult.NothingToSave;
        }
    }

    /// <summary>
    /// Saves first when the path is blank or the file does not exist. If the path is still unusable
    /// after that, sharing is abandoned without a message.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task Share()
    {
        if (IsProblemWithFilePath(FilePath)) await SaveDataToFile();
        if (IsProblemWithFilePath(FilePath)) return;

        try
        {
            await _shareService.ShareFileAsync(FilePath);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to share scope file @ {path}", FilePath);
            _ = _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToShareScope,
                ErrorMessageStrings.Caption_SharingFailed);
        }
    }

    /// <summary>
    /// Collects watch and chart parameter ids for this drive, the used traces and the operation
    /// settings into a preset. The preset is stored only when the name dialog is confirmed.
    /// </summary>
    [RelayCommand]
    private async Task SaveScopeSettings()
    {
        var settings = new ScopeConfigSettingsFile
        {
            Brand = BrandStrings.CompanyNameShort,
            DriveGeneration = Drive.Generation,
            DriveDatabaseVersion = Drive.DatabaseVersion,
            DriveIdCode = Drive.IdCode
        };

        // get all the parameters from the watch window
        if (_dockLayoutManager.Tools.FirstOrDefault(t =>
                t is ParameterWatchViewModel and not ParameterChartViewModel &&
                t.Id.Contains(DriveView.Drive.GuidString)) is ParameterWatchViewModel watchViewModel)
            foreach (var parameter in watchViewModel.WatchList)
                settings.WatchParameters.Add(parameter.ParameterId);

        // get all the parameters from the chart window
        if (_dockLayoutManager.Tools.FirstOrDefault(t =>
                t is ParameterChartViewModel && t.Id.Contains(DriveView.Drive.GuidString)) is
            ParameterChartViewModel chartViewModel)
            foreach (var parameter in chartViewModel.WatchList)
                settings.WatchChartParameters.Add(parameter.ParameterId);

        settings.Channels.AddRange(CreateChannelRecords());
        settings.Settings = DriveScopeOperationModel.GetOperation()
            .Create();

        var dialog = new PresetNameDialog(AppHost.Instance.GetRequiredService<IContentPresenter>().Presenter);

        var result = await dialog.ShowAsync();
        if (result == ContentDialogResult.Primary)
        {
            // The preset name is stored under the current UI language code, or "en" when there is
            // no current culture.
            settings.Names.Add(new Text
            {
                LanguageCode = TranslationSource.Instance.CurrentCulture?.TwoLetterISOLanguageName ?? "en",
                Value = dialog.NameTextBox.Text
            });
            _scopePresets.AddUserConfig(settings);
            UpdatePresets();
        }
    }

    /// <summary>
    /// Asks for a path when none is set, and offers to overwrite an existing file. HasUnsavedWork
    /// is cleared only after the file is written.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanEdit))]
    private async Task SaveDataToFile()
    {
        try
        {
            if (_scopeFile is null) return;

            if (string.IsNullOrWhiteSpace(FilePath))
            {
                // GetNewFileSavePath returns true when the user cancelled the dialog, so the save
                // stops and the work stays unsaved.
                if (GetNewFileSavePath()) return;
            }
            else if (File.Exists(FilePath))
            {
                if (await _messageService.ShowYesNoAsync($"A file with name {FilePath} already exists.\r\n Do you want to overwrite it?",
                            AppStrings.Warning) == MessageResult.No)
                {
                    if (GetNewFileSavePath()) return;
                }
            }

            SaveScopeFileToFilePath(FilePath);
            HasUnsavedWork = false;
        }
        catch (UnauthorizedAccessException uax)
        {
            Log.LogError(uax, "Failed to save scope data.");
            _ = _messageService.ShowErrorAsync(
                "You do not have permission to write to this file in this location. Please try again and specify a new place to save this data",
                AppStrings.ErrorCaption);
            // Clearing the path makes the next save ask for a new location instead of retrying the
            // denied one.
            FilePath = "";
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to save scope data");
            _ = _messageService.ShowErrorAsync("Failed to save scope file.",
                AppStrings.ErrorCaption);
        }
    }

    /// <summary>
    /// Returns true to mean cancelled. Otherwise it stores the chosen path in FilePath. The dialog
    /// opens in the folder of the current file's path.
    /// </summary>
    private bool GetNewFileSavePath()
    {
        var path = _messageService.ShowSaveDialog(
            Drive.DefaultFileName,
            FileExtensionStrings.ScopePlotExtension,
            FileExtensionStrings.ScopePlotDesc,
            Path.GetDirectoryName(_scopeFile.FilePath));
        if (string.IsNullOrEmpty(path)) return true;

        FilePath = path;
        return false;
    }

    /// <summary>
    /// Writes the file to a temp path, created once and reused. Failures are only logged.
    /// </summary>
    private void SaveScopeFileToTempFile()
    {
        try
        {
            if (string.IsNullOrWhiteSpace(_tempFilePath))
                _tempFilePath = _fileService.GetTempFilePath(BrandStrings.AppName);

            SaveScopeFileToFilePath(_tempFilePath);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to save scope data to temp file");
        }
    }

    /// <summary>
    /// Refreshes the file's settings and data from the view, stamps the path, adds this drive's
    /// watch and chart parameter ids, writes it, and records the path on the drive.
    /// </summary>
    private void SaveScopeFileToFilePath(string savePath)
    {
        // ReSharper disable once MergeIntoNegatedPattern
        if (_scopeFile! is not null)
        {
            SetDataFile();
            _scopeFile.FilePath = savePath;

            // Ids are added to whatever the file already holds, without clearing first.
            if (_dockLayoutManager.Tools.FirstOrDefault(t =>
                    t is ParameterWatchViewModel and not ParameterChartViewModel &&
                    t.Id.Contains(DriveView.Drive!.GuidString)) is ParameterWatchViewModel watchViewModel)
                foreach (var parameter in watchViewModel.WatchList)
                    _scopeFile.WatchParameters.Add(parameter.ParameterId);

            if (_dockLayoutManager.Tools.FirstOrDefault(t =>
                    t is ParameterChartViewModel && t.Id.Contains(DriveView.Drive!.GuidString)) is
                ParameterChartViewModel chartViewModel)
                foreach (var parameter in chartViewModel.WatchList)
                    _scopeFile.WatchChartParameters.Add(parameter.ParameterId);

            _fileService.SaveScopeFileToPath(_scopeFile);

            if (Drive is not null) Drive.ScopeFilePath = savePath;
        }
    }

    /// <summary>
    /// True for a blank path or one that does not exist on disk.
    /// </summary>
    private bool IsProblemWithFilePath(string path)
    {
        return string.IsNullOrWhiteSpace(path) || !File.Exists(path);
    }

    /// <summary>
    /// Copies the current operation, trace layout and connection into the file. Samples and trip
    /// annotations are copied only when the file has no channel data yet, so a loaded file keeps
    /// its own data.
    /// </summary>
    private void SetDataFile()
    {
        if (Drive is null)
            return;

        if (_scopeFile is null)
            return;

        _scopeFile.Settings = DriveScopeOperationModel.GetOperation()
            .Create();
        _scopeFile.Channels.Clear();
        _scopeFile.Channels.AddRange(CreateChannelRecords());
        _scopeFile.Connection = Drive.ConnectionManager.GetFileConnection();


        if (_scopeFile.ChannelData is null or { Length: 0 } && ChartManager.ScopeDataRecords.Count > 0)
        {
            var firstRecord = ChartManager.ScopeDataRecords.First();
            foreach (var (time, trip) in ChartManager.TripLog)
            {
                // Trips logged before the first record are skipped. For example, with the first
                // sample at 2 s, a trip at 1.5 s is not annotated.
                if (time < firstRecord.Time)
                    continue;
                _scopeFile.Annotations.Add(new TripAnnotation
                {
                    Code = trip.Code,
                    TimeMs = time.TotalMilliseconds
                });
            }

            _scopeFile.SetData(ChartManager.ScopeDataRecords.ToArray());
        }
    }

    /// <summary>
    /// Starts a fresh capture: the shared record list is cleared and the work is marked unsaved. A
    /// new file with the drive record and current trace layout is created only when a drive is
    /// present.
    /// </summary>
    private void CreateNewScopeFile()
    {
        ChartManager.ScopeDataRecords.Clear();

        HasUnsavedWork = true;

        if (Drive is not null)
        {
            _scopeFile = new ScopeFile
            {
                Brand = BrandStrings.CompanyNameShort,
                Drive = Drive.GetDriveRecord()
            };

            _scopeFile.Channels.AddRange(CreateChannelRecords());
        }
    }

    /// <summary>
    /// Builds records for used traces on the UI thread. ChannelNumber is the trace's position,
    /// counting unused traces. For example, if traces 0 and 2 are used, the records carry 0 and 2,
    /// which GetChannelsFromRecords uses to restore positions.
    /// </summary>
    private List<ChannelRecord> CreateChannelRecords()
    {
        var i = 0;
        var channels = new List<ChannelRecord>();
        _dispatcherService.Invoke(() =>
        {
            foreach (var c in Channels)
            {
                if (c.IsUsed)
                {
                    var channelRecord = new ChannelRecord
                    {
                        IsAutoScaling = c.AutoScaling,
                        IsHidden = c.Hide,
                        Id = c.SelectedChannel!.Index,
                        SubIndex = c.SelectedChannel.Bit,
                        Offset = c.Offset,
                        Scaling = c.Scaling,
                        ShowYAxis = c.ShowYAxis,
                        ShowZeroLine = c.ShowZeroLine,
                        ChannelNumber = i,
                        Colour = c.Colour.ToString()
                    };
                    if (c.SelectedChannel is ScopeChannel sc)
                    {
                        channelRecord.IsPercent = sc.Channel.displayPercent ||
                                                  sc.Units.Equals("%", StringComparison.OrdinalIgnoreCase);
                        channelRecord.IsRpm = sc.Channel.speedInRpm ||
                                              sc.Units.Equals("rpm", StringComparison.OrdinalIgnoreCase);
                    }

                    channels.Add(channelRecord);
                }

                i++;
            }
        });
        return channels;
    }

    /// <summary>
    /// Picks a scope file and adds it to the active project rather than loading it into this view.
    /// Any failure, including having no active project, shows the open-file error.
    /// </summary>
    [RelayCommand]
    private async Task OpenDataFromFile()
    {
        try
        {
            var path = _messageService.ShowFileOpenDialog(
                FileExtensionStrings.ScopePlotExtension,
                FileExtensionStrings.ScopePlotDesc,
                Path.GetDirectoryName(_scopeFile?.FilePath)
            );
            if (!string.IsNullOrEmpty(path)) await (_projectManager.ActiveProject?.AddScopeFileToProjectAsync(path))!.ConfigureAwait(false);
        }
        catch
        {
            await _messageService.ShowErrorAsync(
                ErrorMessageStrings.FailedToOpenScopeFile,
                AppStrings.ErrorCaption
            );
        }
    }

    /// <summary>
    /// Loads a ScopeFile into the view with an unlimited FIFO, so all stored samples fit. The
    /// operation settings, trace layout, samples and trip marks are loaded, then any watch windows
    /// are opened. A null file throws.
    /// </summary>
    private void UpdateScopeFromFile(ScopeFile newFile)
    {
        _scopeFile = newFile ?? throw new ArgumentNullException();
        ViewSettings.FifoCapacity = ScopeViewSettings.UnLimitedFiFo;

        var data = _scopeFile.GetData();

        var currentOperation = _scopeFile.Settings?.GetOperation();

        if (currentOperation is not null)
        {
            Drive?.ScopeService.UpdateOperationsLists(currentOperation);

            _dispatcherService.Invoke(() => { DriveScopeOperationModel.SetOperation(currentOperation); });
        }

        // The scope generation is taken from the drive when there is one; otherwise the model
        // keeps its current value.
        if (Drive is not null) DriveScopeOperationModel.ScopeGeneration = Drive.ScopeService.ScopeGeneration;

        // Chart reconfiguration is suspended while traces are restored, then done once. The
        // finally block lifts the suspension even when loading fails.
        _suspendChannelConfigUpdate = true;
        try
        {
            GetChannelsFromRecords(_scopeFile.Channels);
            ConfigureSciCharts();
            ChartManager.AddScopeDataRecordsToChart(data);
            if (Drive?.Trips is not null)
                ChartManager.AddFileTripsToChart(_scopeFile.Annotations.Where(a => a is TripAnnotation).Cast<TripAnnotation>(), Drive.Trips);
            MonitorMode = AppStrings.OpenedFromFile;
            // The selectors are locked only when the file has a path. A file built in memory with
            // no path leaves them editable.
            _isScopeDataFromFile = !string.IsNullOrEmpty(_scopeFile.FilePath);
            if (_isScopeDataFromFile)
                foreach (var channel in Channels)
                    channel.CanChangeChannel = false;

            OpenWatchChartWindow(_scopeFile.WatchChartParameters);
            OpenWatchWindow(_scopeFile.WatchParameters);
        }

        catch (ArgumentException)
        {
            Log.LogError("Failed to load data from file");
            _ = _messageService.ShowErrorAsync(
                ErrorMessageStrings.FailedToOpenScopeFile,
                AppStrings.ErrorCaption);
        }

        finally
        {
            _suspendChannelConfigUpdate = false;
        }
    }

    /// <summary>
    /// Loads a ScopeProgram file. Scope generation is fixed at 2. A data error is logged without a
    /// message, and the trace settings still apply.
    /// </summary>
    private void UpdateScopeFromFile(ScopeProgram legacyFile)
    {
        ViewSettings.FifoCapacity = ScopeViewSettings.UnLimitedFiFo;

        var data = legacyFile.GetData();

        var currentOperation = legacyFile.GetOperation();
        if (currentOperation is not null)
        {
            Drive?.ScopeService.UpdateOperationsLists(currentOperation);

            _dispatcherService.Invoke(() => { DriveScopeOperationModel.SetOperation(currentOperation); });
        }

        DriveScopeOperationModel.ScopeGeneration = 2;
        GetChannelsFromRecords(legacyFile.GetChannels());
        ConfigureSciCharts();

        try
        {
            ChartManager.AddScopeDataRecordsToChart(data);
        }
        catch (ArgumentException)
        {
            Log.LogError("Failed to load data from file");
        }

        MonitorMode = AppStrings.OpenedFromFile;
        _isScopeDataFromFile = !string.IsNullOrEmpty(legacyFile.FilePath);
        if (_isScopeDataFromFile)
            foreach (var channel in Channels)
                channel.CanChangeChannel = false;
    }


    /// <summary>
    /// Resets every trace, then applies each record at its ChannelNumber position. Records whose
    /// number is beyond the trace count are skipped.
    /// </summary>
    private void GetChannelsFromRecords(List<ChannelRecord> channels)
    {
        foreach (var c in Channels) c.ResetChannelSelectionCommand.Execute(null!);

        foreach (var channel in channels)
            if (Channels.Count > channel.ChannelNumber)
            {
                var scopeTraceModel = Channels[channel.ChannelNumber];
                IScopeChannel? chan = null;
                // FilterAndMatchChannel is called for each option and may set chan. The loop stops
                // at the first option for which it returns false.
                foreach (var c in scopeTraceModel.Channels)
                    if (!c.FilterAndMatchChannel(channel, ref chan))
                        break;

                // When no option matched, the trace is left without a selection and its display
                // settings are not restored.
                scopeTraceModel.SelectedChannel = chan!;
                if (scopeTraceModel.SelectedChannel != null)
                {
                    scopeTraceModel.AutoScaling = channel.IsAutoScaling;
                    scopeTraceModel.Hide = channel.IsHidden;
                    scopeTraceModel.Offset = channel.Offset;
                    scopeTraceModel.Scaling = channel.Scaling;
                    scopeTraceModel.ShowYAxis = channel.ShowYAxis;
                    scopeTraceModel.ShowZeroLine = channel.ShowZeroLine;
                    // The stored colour string is parsed back into a brush. An empty string keeps
                    // the trace's current brush.
                    if (!string.IsNullOrEmpty(channel.Colour))
                        scopeTraceModel.ColourBrush =
                            new SolidColorBrush((Color)ColorConverter.ConvertFromString(channel.Colour));
                }
            }
    }

    /// <summary>
    /// Opens a watch tool for this drive under the same rules as OpenWatchChartWindow: a non-empty
    /// list, an id not already in use, and unknown ids dropped.
    /// </summary>
    private void OpenWatchWindow(List<string> watchParameters)
    {
        if (watchParameters.Count > 0)
        {
            var id = "Watch_" + Drive?.GuidString;
            if (_dockLayoutManager.CanAddTool(id))
            {
                var watch = new ParameterWatchViewModel(_messageService,
                    _dispatcherService,
                    _dockLayoutManager,
                    Drive, false)
                {
                    Id = id,
                    Title = $"Watch ({Drive.DriveTypeName})"
                };

                _dockLayoutManager.AddTool(watch);
                foreach (var parameter in watchParameters
                             .Select(parameterId => Drive?.ParameterManager.FindDriveParameterById(parameterId))
                             .OfType<IParameter>())
                    watch?.WatchList.Add(parameter);
            }
        }
    }

    [RelayCommand]
    private async Task StartScope()
    {
        // Data loaded from a named file cannot be replaced by a capture.
        if (_isScopeDataFromFile)
            return;

        // A failure to go online is shown but does not stop the method, so later steps run against
        // whatever mode the drive is in.
        if (Drive.OnlineMode != OnlineMode.Online)
            try
            {
                await Drive.GoOnLine().ConfigureAwait(false);
            }
            catch
            {
                await _messageService.ShowErrorAsync(
                    ErrorMessageStrings.FailedToGoOnlineDesc,
                    ErrorMessageStrings.FailedToGoOnline);
            }


        // A capture already in progress on the drive is overwritten only if the user answers Yes.
        if (_lastMonitorInfo.Status == ScopeStatus.Capturing)
        {
            var result = await _messageService.ShowYesNoAsync(
                AppStrings.OverwriteDataQuestion,
                AppStrings.Caption_OverwriteData).ConfigureAwait(false);

            if (result == MessageResult.No)
                return;
        }

        // Live captures use the maximum FIFO size, unlike the unlimited capacity used for file
        // data.
        ViewSettings.FifoCapacity = ScopeViewSettings.MaxFiFoCount;

        // When trigger data is waiting, the user chooses: Yes reads it and ends here, No discards
        // it and goes on to start a new capture, and anything else cancels.
        if (_lastMonitorInfo.IsTriggerDataAvailable)
        {
            var message = await _messageService.ShowCustomMessageAsync(
                    AppStrings.ReadDataAvailableQuestion,
                    AppStrings.Caption_DataAvailable,
                    AppStrings.ReadTriggerData,
                    AppStrings.SetNewTrigger,
                    AppStrings.Cancel)
                .ConfigureAwait(false);

            switch (message)
            {
                case MessageResult.Yes:
                    Log.LogTrace("Reading trigger data");
                    await ReadTriggerData().ConfigureAwait(false);
                    return;
                case MessageResult.No:
                    Log.LogTrace("Discarding trigger data in drive");
                    break;
                default:
                    // cancelled
                    return;
            }
        }

        // if the passed channel list is empty, the write is considered to be successful
        if (await SetSettingsInDrive().ConfigureAwait(false))
        {
            return;
        }

        try
        {
            // The path is cleared so the new capture is saved under a new name rather than over
            // the previous file.
            FilePath = string.Empty;

            // Continuous mode streams to the PC at once. Otherwise the trigger is armed and the
            // user is told; data arrives later through the monitor and trigger read.
            if (DriveScopeOperationModel.IsContinuousCapture)
            {
                Log.LogTrace("Start scope from pc");
                await StartStreamingData();
                
                return;
            }

            await (Drive?.ScopeService.ArmTrigger())!.ConfigureAwait(false);

            await _messageService.ShowInformationAsync("", AppStrings.Caption_TriggerEnabled).ConfigureAwait(false);
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to start scope");
        }
    }

    /// <summary>
    /// Only acts online. After stopping, any trigger data is read, then file logging ends. Only an
    /// InvalidOperationException is caught and shown.
    /// </summary>
    [RelayCommand]
    private async Task StopScope()
    {
        if (IsOnline)
            try
            {
                await Drive.ScopeService.StopScope().ConfigureAwait(false);

                if (_lastMonitorInfo.IsTriggerDataAvailable) await ReadTriggerData().ConfigureAwait(false);

                _loggingService?.Stop();
            }
            catch (InvalidOperationException e)
            {
                Log.LogError( "Failed to stop scope with {error}", e.Message);
                await _messageService.ShowErrorAsync(
                        ErrorMessageStrings.FailedToStopScope,
                        AppStrings.ErrorCaption)
                    .ConfigureAwait(false);
            }
    }

    /// <summary>
    /// Everything runs on the UI thread. The traces are unlocked, the timer is stopped, the
    /// collected records are packed into _scopeFile, and that file is reloaded so the view shows
    /// the full stored capture.
    /// </summary>
    private void Drive_ScopeStopped(object? sender, ScopeStoppedEventArgs args)
    {
        _dispatcherService.Invoke(() =>
        {
            IsScopeRunning = false;
            foreach (var value in Channels)
            {
                value.CanChangeChannel = true;
                value.ShowChannelControl = true;
            }

            _scopeRunTimeStopwatch.Stop();
            _ = args.TransferStatus;
            SetDataFile();
            UpdateScopeFromFile(_scopeFile);
        });
        Log.LogTrace("Scope stopped");
    }

    /// <summary>
    /// Called by the scope service for each packet. Data packets go to the chart. A scope-info
    /// packet rebuilds the trace selections from the drive's description on the UI thread.
    /// </summary>
    private void Drive_ScopeUpdated(ScopeDataStream stream)
    {
        if (ChartManager is not null && ViewSettings is not null)
        {
            if (stream.DataPackets is not null)
            {
                ChartManager.AddScopeStreamToChart(stream);
            }
            else if (stream.ScopeInfo is not null)
            {
                var operation = DriveScopeOperationModel.GetOperation();
                Drive?.ScopeService.UpdateOperationsLists(operation);
                var channelsFromDrive = operation.ReadScopeInfoFile(Drive!, stream.ScopeInfo, _metaDataFile);

                _dispatcherService.Invoke(() => { UpdateChannels(channelsFromDrive); });
            }
        }

        // Pumps the UI message queue at most once per _pumpInterval. For example, packets 20 ms
        // apart pump on about every third packet.
        if (DateTime.UtcNow - _lastMessageQueuePump > _pumpInterval)
        {
            System.Windows.Application.Current.DoEvents();
            _lastMessageQueuePump = DateTime.UtcNow;
        }
    }
}

/*
 * Runs an editor tab for one drive's parameter set. It collects the drive's parameters plus those
 * of any connected Ethernet modules and builds a filter list: modified from default, favourites,
 * and each visible group, plus a search entry while search text exists. It fills ParameterView
 * from the selected filter. Changing SelectedFilter, SearchField or IsComparingToUserDefault
 * reruns Filter, and each refill points the live parameter monitors at whatever is now displayed.
 * Drive events rebuild the lists, start or stop monitors, raise the write-error banner or set
 * IsDirty. Closing asks to save when dirty, and only a close that goes ahead runs TidyUp, which
 * stops monitors and detaches from the drive.
 */
using System.Collections;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using BelsaBex.Ots.Messages;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using IxviVelStudio2.Views;

namespace IxviVelStudio2.ViewModels;

public partial class ParameterSetViewModel : ObservableObject, ITabItem
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(ParameterSetViewModel));
    
    /// <summary>
    /// One FilterItem instance serves as the search entry. OnSearchFieldChanged inserts this same
    /// object at index 0 of AvailableFilters and later removes it, so Contains and Remove find it
    /// while it is listed.
    /// </summary>
    private readonly FilterItem _searchItem = new FilterItem { Name = AppStrings.SearchResults, Type = FilterType.Search };
    private readonly IDispatcherService _dispatcherService;
    private readonly IDockLayoutManager _dockLayoutManager;
    private readonly IDriveView _driveView;
    private readonly IFileService _fileService;
    private readonly IMessageService _messageService;
    private readonly IParameterExporter _pdfExporter;
    private readonly IParameterExporter _rtfExporter;
    private readonly IServiceProvider _services;
    private readonly IViewCloser _viewCloser;
    private readonly IProgressService _progressService;
    private readonly IShareService _shareService;
    private readonly IProjectManager _projectManager;
    /// <summary>
    /// Maps each parameter group to the list of parameters it held when ConfigureParameters last
    /// ran. It includes invisible groups. The group filter reads from this map and checks
    /// visibility again at display time.
    /// </summary>
    private readonly Dictionary<IParameterGroup, List<IParameter>> _groupDictionary = new();
    /// <summary>
    /// Holds the drive's parameters followed by each Ethernet module's parameters. It stays null
    /// until ConfigureParameters gets past its first step. The favourites, search and difference
    /// filters all scan this list.
    /// </summary>
    private List<IParameter>? _allParameters;
    private ICommand? _closeCommand;
    /// <summary>
    /// Holds one running monitor per device, keyed by the device. It is filled only by
    /// GetRealTimeData and emptied when going offline or tidying up. When it is empty,
    /// UpdateMonitorParameters does nothing.
    /// </summary>
    private Dictionary<IDevice, IParameterMonitor> _deviceWithMonitor = new();
    /// <summary>
    /// Progress&lt;T&gt; posts each report to the synchronization context captured when it was
    /// constructed, and Progress_ProgressChanged forwards it to the shared progress service.
    /// </summary>
    private IProgress<BelsaBex.Communications.ProgressModel>? _progress;
    private ParameterWatchViewModel? _watchViewModel;
    private ParameterChartViewModel? _chartViewModel;
    private UserNotesViewModel? _notesVm;

    /// <summary>
    /// The order matters. Drive is set first, and ConfigureParameters then builds the filters with
    /// no prior selection, so the default selection rules apply. SubscribeToEvents runs after the
    /// view is filled, so that if the drive is already online, the monitors it starts are given the
    /// displayed parameters.
    /// </summary>
    public ParameterSetViewModel(IServiceProvider services, IDriveView driveView)
    {
        _services = services;
        _messageService = _services.GetRequiredService<IMessageService>();
        _fileService = _services.GetRequiredService<IFileService>();
        _dispatcherService = _services.GetRequiredService<IDispatcherService>();
        _rtfExporter = _services.GetRequiredKeyedService<IParameterExporter>("RtfExporter");
        _pdfExporter = _services.GetRequiredKeyedService<IParameterExporter>("PdfExporter");
        _viewCloser = _services.GetRequiredService<IViewCloser>();
        ParameterSearch = _services.GetRequiredService<IParameterSearch>();
        _dockLayoutManager = _services.GetRequiredService<IDockLayoutManager>();
        _projectManager = _services.GetRequiredService<IProjectManager>();
        _progressService = _services.GetRequiredService<IProgressService>();
        _shareService = _services.GetRequiredService<IShareService>();
        _driveView = driveView;
        Drive = driveView.Drive;
        ConfigureCommandsForLostConnectionOverlay();
        ConfigureParameters(Drive);
        SubscribeToEvents();
        _progress = new Progress<BelsaBex.Communications.ProgressModel>(Progress_ProgressChanged);
        _notesVm = new UserNotesViewModel(_viewCloser, AppStrings.ParameterNotes);
        // The notes tool's dock id embeds the drive view's id, so each drive tab gets its own
        // notes tool and OpenNoteEditor can tell whether that one is already docked.
        _notesVm.Id = "ParameterNotes_" + _driveView.Id;
    }

    public bool FileIsLegacy { get; set; } = false;
    public ZoomHelper ZoomHelper { get; } = new();

    private void Progress_ProgressChanged(BelsaBex.Communications.ProgressModel model)
    {
        _progressService.UpdateProgress(model);
    }

    /// <summary>
    /// Sharing needs a file on disk. If FilePath does not exist, SaveToFile runs first and the
    /// share is abandoned when that save fails. A successful save replaces FilePath with the
    /// drive's ParameterFilePath, so the share uses the path the file was just written to.
    /// </summary>
    [RelayCommand]
    private void Share()
    {
        if (!File.Exists(FilePath))
        {
            if (!SaveToFile()) // ask the user to save the file first
                return;
        }

        try
        {
            _shareService.ShareFileAsync(FilePath);
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to share parameter file @ {path}", FilePath);
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToShareParameterFile,
                AppStrings.ErrorCaption);
        }
    }

    /// <summary>
    /// opens file that is not part of the system (e.g. from another location, share from another program)
    /// </summary>
    [RelayCommand]
    private async Task OpenDataFromFile()
    {
        // An empty path from the dialog means nothing was chosen and nothing happens. Any
        // exception while adding the file to the active project is reported with one generic error
        // message.
        var file = _messageService.ShowFileOpenDialog(FileExtensionStrings.ParameterExtension,
            FileExtensionStrings.ParameterDesc);
        if (!string.IsNullOrEmpty(file))
        {
            var project = _projectManager.ActiveProject;
            try
            {
                await project?.AddParameterFileToProjectAsync(file);
            }
            catch
            {
             await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToOpenParameterFile, AppStrings.ErrorCaption);
            }
        }
    }

    private void SubscribeToEvents()
    {
        // With no drive there is nothing to observe. The online status and the lost-connection
        // commands then stay at their defaults.
        if (Drive != null)
        {
            Drive.OnlineModeChanged += Drive_OnlineModeChanged;
            Drive.FirmwareUpdated += Drive_FirmwareUpdated;
            Drive.OnParameterWriteFailed += Drive_OnParameterWriteFailed;
            Drive.ParameterManager.VisibilityParameterValueChanged +=
                ParameterManagerVisibilityParameterValueChanged;

            Drive.ParameterManager.ParameterValueChanged += ParameterManager_ParameterValueChanged;
            // The task is discarded because UpdateOnlineModeStatus catches and logs its own
            // failures. Calling it here applies the drive's current mode without waiting for the
            // first mode-change event.
            _ = UpdateOnlineModeStatus(Drive.OnlineMode); // set initial status
        }
    }

    private void ConfigureCommandsForLostConnectionOverlay()
    {
        // Both commands read Drive when they run, not when they are built. The call goes through
        // the application dispatcher, and any failure that reaches the await becomes an error
        // dialog rather than escaping the command.
        GoOnlineCommand = new AsyncRelayCommand(async () =>
        {
            try
            {
                await Application.Current.Dispatcher.InvokeAsync(() => Drive.GoOnLine());
            }
            catch
            {
                await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToReconnect, AppStrings.ErrorCaption);
            }
        });
        
        GoOfflineCommand = new AsyncRelayCommand(async () =>
        {
            try
            {
                await Application.Current.Dispatcher.InvokeAsync(() => Drive.GoOffLine());
            }
            catch
            {
                await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToGoOffline, AppStrings.ErrorCaption);
            }
        });
    }

    #region Offline and Online Mode Changes
    /// <summary>
    /// The generated OnlineMode setter also raises a change for this property, through
    /// NotifyPropertyChangedFor.
    /// </summary>
    public bool IsOnline => OnlineMode == OnlineMode.Online; 

    public string GetTabTitle()
        => this.CreateTabTitle();

    public string Title => GetTabTitle();
    public string? Description { get; set; }
    public string? Id { get; set; }
    /// <summary>
    /// Trim only strips the outer spaces left by empty parts. For example, an empty Name with type
    /// "X" and rating "5A" gives " X 5A", which becomes "X 5A". An empty middle part still leaves a
    /// double space.
    /// </summary>
    public string? ToolTip => $"{Drive.Name} {Drive.DriveTypeName} {Drive.Rating.RatingString}".Trim();


    /// <summary>
    /// Returns NothingToSave straight away when the set is clean. Otherwise the prompt in
    /// AskToSaveIfNeeded decides.
    /// </summary>
    public Task<SaveResult> SaveWorkAsync()
        => AskToSaveIfNeeded();
    
    /// <summary>
    /// Tidy up, called by the view
    /// </summary>
    public void TidyUp()
    {
        // Every monitor is stopped before the map is cleared, and StopUpdating then detaches the
        // handlers and sets Drive to null. TidyUp is therefore the last call: members that read
        // Drive afterwards find none.
        foreach (var monitor in _deviceWithMonitor.Values)
        {
            monitor.Stop();
        }

        _deviceWithMonitor.Clear();
        StopUpdating();
    }


    /// <summary>
    /// Allows closing of this view from the viewmodel (e.g. offline update).
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);
    #endregion

    /// <summary>
    /// Message shown when the current filter holds no parameters
    /// </summary>
    [ObservableProperty]
    private string? _emptyParameterGroup = string.Empty;

    /// <summary>
    /// The drive associated with this viewmodel
    /// </summary>
    [ObservableProperty]
    private IDrive? _drive;

    /// <summary>
    /// Changes also notify Title, so a bound tab header re-reads it after a save assigns a new
    /// path.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private string _filePath = null!;

    [ObservableProperty]
    private ICommand _goOfflineCommand = null!;

    [ObservableProperty]
    private ICommand _goOnlineCommand = null!;

    [ObservableProperty]
    private bool _isComparingToUserDefault = false;

    /// <summary>
    /// Title is renotified because the generated tab title is read again whenever the dirty state
    /// flips.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(Title))]
    private bool _isDirty = false;

    /// <summary>
    /// Error indication window (appears at top of window)
    /// </summary>
    [ObservableProperty]
    private bool _isParameterWriteErrorOpen = false;

    [ObservableProperty]
    private bool _allowUserToChangeVisibility = false;

    [NotifyPropertyChangedFor(nameof(IsOnline))]
    [ObservableProperty]
    private OnlineMode _onlineMode = OnlineMode.Offline;

    [ObservableProperty]
    private IParameterSearch _parameterSearch = null!;

    /// <summary>
    /// Holds the values for editing in the view.
    /// </summary>
    [ObservableProperty]
    private ObservableCollection<IParameter> _parameterView = new();

    [ObservableProperty]
    private string _parameterWriteErrorMessage = null!;

    /// <summary>
    /// For searching parameters
    /// </summary>
    [ObservableProperty]
    private string _searchField = string.Empty;

    /// <summary>
    /// Selects which filter such as a group
    /// </summary>
    [ObservableProperty]
    private FilterItem _selectedFilter = null!;

    /// <summary>
    /// selected parameter in the parameter window DataGrid.
    /// </summary>
    [ObservableProperty]
    private IParameter _selectedParameter = null!;

    /// <summary>
    /// selected items in the parameter set
    /// </summary>
    [ObservableProperty]
    private IList _selectedParameters = null!;

    /// <summary>
    /// Set to true only when the mode is exactly OnlineMode.Offline. Any other mode clears it.
    /// </summary>
    [ObservableProperty] private bool _canReadWriteParameterFiles = false;

    /// <summary>
    /// Keeps track off available filters for parameters
    /// </summary>
    public ObservableCollection<FilterItem> AvailableFilters { get; } = [];

    /// <summary>
    /// Rebuilds everything derived from the drive's parameters. It runs at construction and again
    /// on the dispatcher after a visibility-parameter change or a firmware update. Failures are
    /// only logged, so the view then keeps whatever state it had.
    /// </summary>
    private void ConfigureParameters(IDrive drive)
    {
        try
        {
            Log.LogDebug("Getting parameters to update");
            // The current selection is captured before AvailableFilters is cleared and rebuilt, so
            // it can be restored or replaced afterwards.
            var selectedFilter = SelectedFilter;

            // add drive parameters
            _allParameters = drive.ParameterManager.Parameters.ToList();
            // Only EthernetModule options contribute parameters here. Other connected option types
            // add nothing to the lists or the filters.
            if (drive.ConnectedOptions.Any())
            {
                // add option parameters to be based on
                foreach (var option in drive.ConnectedOptions)
                {   
                    if (option is EthernetModule ethernetModule)
                    {
                        foreach (var parameter in ethernetModule.ParameterManager.Parameters)
                        {
                            _allParameters.Add(parameter);
                        }
                    }
                }    
            }
            
            // The fixed entries come first in this order: index 0 is the modified-from-default
            // filter, index 1 is favourites, then the groups. The reset to AvailableFilters[0]
            // below relies on this order, since Clear also drops the search entry.
            AvailableFilters.Clear();
            AvailableFilters.Add(new FilterItem
            {
                Name = AppStrings.ModifiedFromDefault, Type = FilterType.DifferenceFromDefault
            });
            AvailableFilters.Add(new FilterItem
            {
                Name = AppStrings.Favourites, Type = FilterType.Favourites
            });

            // add groups
            var groups = _allParameters.GroupBy(p => p.OwnerGroup).Select(g => g.Key).ToArray();
            // GroupBy keeps groups in the order their first parameter appears. Invisible groups
            // get no filter entry but are still stored in _groupDictionary below.
            foreach (var group in groups)
            {
                if (group.IsVisible)
                    AvailableFilters.Add(
                        new FilterItem { Name = group.Description, Group = group, Type = FilterType.Group });
            }

            Log.LogDebug("Initialising parameter view");
            // re-initialise OTS parameters as the visibility and access levels might have changed.
            _groupDictionary.Clear();
            foreach (var group in groups)
            {
                _groupDictionary.Add(group, group.Parameters.ToList());
                group.CheckForChangesToDefaults();
            }

            // apply filter of current group and refresh view
            if (selectedFilter == null)
            {
                // if empty parameters, select "differences from" filter (if there are any)
                if (!SetSelectedFilterToModifiedFromDefault())
                {
                    // On the first configure there is no selection. The modified-from-default
                    // filter is preferred when any parameter differs from the default being
                    // compared against; otherwise the first group is selected.
                    SetSelectedFilterToFirstAvailableGroup();
                }
            }
            else if (selectedFilter.Group?.IsVisible == false)
            {
                // A previously chosen group that has since become hidden falls back to index 0,
                // the modified-from-default filter.
                SelectedFilter = AvailableFilters[0];
            }
            else
            {
                // Assigning the same instance does not fire OnSelectedFilterChanged, because the
                // generated setter ignores an equal value. The explicit Filter call below is what
                // refreshes the view in that case. When the selection does change, Filter runs
                // twice.
                SelectedFilter = selectedFilter;
            }

            Filter();
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to configure parameter set in viewmodel");
        }
    }


    /// <summary>
    /// Counts every parameter in _allParameters, including read-only and hidden ones. The
    /// comparison uses user or factory defaults according to IsComparingToUserDefault. When nothing
    /// differs, it returns false and leaves SelectedFilter untouched.
    /// </summary>
    private bool SetSelectedFilterToModifiedFromDefault()
    {
        bool filterSet = false;
        var modified = AvailableFilters.FirstOrDefault(f => f.Type == FilterType.DifferenceFromDefault);
        if (IsComparingToUserDefault)
        {
            if (_allParameters.Any(p => !p.IsUserDefault))
            {
                SelectedFilter = modified;
                filterSet = true;
            }
        }
        else
        {
            if (_allParameters.Any(p => !p.IsFactoryDefault))
            {
                SelectedFilter = modified;
                filterSet = true;
            }
        }

        return filterSet;
    }

    private void SetSelectedFilterToFirstAvailableGroup()
    {
        // Yields null when the drive has no visible groups.
        SelectedFilter = AvailableFilters.FirstOrDefault(f => f.Type == FilterType.Group);
    }

    /// <summary>
    /// Fill the available list of parameters using the available groups.
    /// </summary>
    private void Filter()
    {
        // The group and favourites branches replace the whole collection. The search and
        // difference branches add into the collection just cleared here.
        ParameterView.Clear();
        if (SelectedFilter == null)
        {
            // Setting SelectedFilter here fires OnSelectedFilterChanged, which calls Filter again
            // with the chosen group. If no group exists, the selection stays null, the view stays
            // empty and EmptyParameterGroup keeps its old text.
            SetSelectedFilterToFirstAvailableGroup();
        }
        else
        {
            if (SelectedFilter is { Type: FilterType.Group, Group: not null })
            {
                // The group's parameter list comes from the snapshot taken in ConfigureParameters.
                // Only parameters currently visible are shown.
                if (_groupDictionary.TryGetValue(SelectedFilter?.Group, out var parameters))
                {
                    ParameterView = new ObservableCollection<IParameter>(parameters.Where(p => p.IsVisible));
                }
            }
            else if (SelectedFilter.Type == FilterType.Favourites)
            {
                ParameterView = new ObservableCollection<IParameter>(
                    _allParameters.Where(p => p.IsUserFavorite && p.IsVisible));
            }
            else
            {
                // The search and difference filters scan every parameter. They skip any parameter
                // that is hidden or whose group is hidden.
                foreach (var p in _allParameters)
                {
                    if (p.OwnerGroup.IsVisible && p.IsVisible)
                    {
                        if (SelectedFilter!= null)
                        {
                            switch (SelectedFilter?.Type)
                            {
                                // Search requires each scanned entry to be the concrete Parameter
                                // type, because FilterParameters takes that type.
                                case FilterType.Search:
                                    if (FilterParameters((Parameter)p))
                                        ParameterView.Add(p);
                                    break;
                                case FilterType.DifferenceFromDefault:
                                    HandleFilterDifferenceFromDefault(p);
                                    break;
                            }
                        }
                        else
                        {
                            ParameterView.Add(p); // no filter set
                        }
                    }
                }
            }
        }

        // if no parameters, flag up to view that there weren't any (e.g. no differences)
        if (ParameterView.Count < 1)
        {
            // The message depends on the filter type. An empty difference filter shows
            // NoDiffFromDefault, empty favourites shows NoFavourites, and any other type, an empty
            // group included, shows NoSearchResults.
            if (SelectedFilter != null)
            {
                if (SelectedFilter.Type == FilterType.DifferenceFromDefault)
                    EmptyParameterGroup = AppStrings.NoDiffFromDefault;
                else if (SelectedFilter.Type == FilterType.Favourites)
                    EmptyParameterGroup = AppStrings.NoFavourites;
                else
                    EmptyParameterGroup = AppStrings.NoSearchResults;
            }
        }
        else
        {
            EmptyParameterGroup = string.Empty;
        }
        // After every refill, the running monitors are pointed at exactly the parameters now
        // displayed.
        UpdateMonitorParameters();
    }

    private void HandleFilterDifferenceFromDefault(IParameter p)
    {
        var diffFromDefault = false;
        // Read-only parameters never count as differing, whichever default is being compared
        // against.
        if (p.IsReadOnly) // indicates a monitoring field, not a adjustable parameter
            diffFromDefault = false;
        else if (IsComparingToUserDefault)
            diffFromDefault = !p.IsUserDefault;
        else
            diffFromDefault = !p.IsFactoryDefault;

        if (diffFromDefault)
            ParameterView.Add(p);
    }

    private void Drive_OnParameterWriteFailed(object? sender, ParameterWriteFailedEventArgs e)
    {
        // Work is done through the dispatcher service because the banner properties are bound to
        // the view. A write failure without an exception reports the drive's returned status; with
        // an exception, it reports the exception message.
        _dispatcherService.Invoke(async () =>
        {
            if (e.Exception == null)
            {
                ParameterWriteErrorMessage = string.Format(ErrorMessageStrings.ParameterWriteError,
                    e.Parameter.ParameterId,
                    e.DisplayValueOfFailedWrite,
                    e.StatusReturned
                );
            }
            else
            {
                // For a write-protect error, the attempted display value is put back onto the
                // Parameter, but only if the drive view's operation check passes.
                if (e.Exception is Gen2ErrorException {Error: OptibusGen2ErrorCode.WriteProtect})
                {
                    if(await _driveView.CheckOperationIsAllowed())
                        if(e.Parameter is Parameter val) 
                            val.DisplayValue = e.DisplayValueOfFailedWrite;
                }
                ParameterWriteErrorMessage = string.Format(ErrorMessageStrings.ParameterWriteError,
                    e.Parameter.ParameterId,
                    e.DisplayValueOfFailedWrite,
                    e.Exception.Message);
            }
            
            // Opening the banner starts the ten-second auto-close in
            // OnIsParameterWriteErrorOpenChanged.
            IsParameterWriteErrorOpen = true;
        });
    }

    /// <summary>
    /// This is an async void event handler. UpdateOnlineModeStatus catches failures from
    /// HandleOnlineModeChanged, so they are logged instead of escaping the handler.
    /// </summary>
    private async void Drive_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs args)
        => await UpdateOnlineModeStatus(args.Status);

    private async Task UpdateOnlineModeStatus(OnlineMode mode)
    {
        // The mode is stored before handling, so IsOnline and the checks below see the new value.
        OnlineMode = mode;
        try
        {
            await HandleOnlineModeChanged();
        }
        catch
        {
            Log.LogError("Failed to handle online change");
        }
    }

    /// <summary>
    /// Makes view responsive to the changes in the communication of this device.
    /// </summary>
    private Task HandleOnlineModeChanged()
    {
        // Users may change visibility only while not online, and only when the drive reports
        // VisibleSetEnabled.
        AllowUserToChangeVisibility = OnlineMode != OnlineMode.Online && Drive.VisibleSetEnabled;
        
        if (OnlineMode == OnlineMode.Online)
        {
            // Going online marks the set dirty, so a later close asks whether to save.
            IsDirty = true;
            // Any monitors left from an earlier online transition are stopped and replaced.
            GetRealTimeData(); // show real time data
        }
        else // not online - stop monitoring
        {
            // Every mode other than Online stops and discards all monitors. Filter then stops
            // retargeting them, because the map is empty.
            foreach (var monitor in _deviceWithMonitor.Values)
                monitor.Stop();

            _deviceWithMonitor.Clear();
        }
        
        _dispatcherService.Invoke(() =>
        {
            CanReadWriteParameterFiles = OnlineMode == OnlineMode.Offline;
        });
        return Task.CompletedTask;
    }

    [RelayCommand]
    private void GetRealTimeData()
    {
        // Existing monitors are stopped and cleared first. This keeps repeated calls from leaving
        // monitors running, and it avoids a duplicate-key error on Add, since the map holds one
        // monitor per device.
        _dispatcherService.Invoke(() =>
        {
            foreach (var existing in _deviceWithMonitor.Values)
                existing.Stop();
            _deviceWithMonitor.Clear();
            var driveMonitor = Drive.GetParameterMonitor("Parameter set monitor");
            driveMonitor.Start();
            _deviceWithMonitor.Add(Drive, driveMonitor);
         
            foreach(var option in Drive.ConnectedOptions)
            {
                try{
                    // An option that throws NotSupportedException gets no monitor. Its displayed
                    // parameters then reach the warning branch in UpdateMonitorParameters.
                    var optionMonitor = option.GetParameterMonitor($@"Option monitor for {option.DeviceName}");
                    optionMonitor.Start();
                    _deviceWithMonitor.Add(option, optionMonitor);
                }
                catch (NotSupportedException ){}}
            UpdateMonitorParameters();
        });
    }


    private void UpdateMonitorParameters()
    {
        // Every monitor is emptied before the displayed parameters are re-added, so parameters
        // that left the view stop being polled.
        if (_deviceWithMonitor.Count > 0)
        {
            foreach (var monitor in _deviceWithMonitor.Values)
                monitor.ClearAllParameters(); // stop monitoring everything

            foreach (var parameter in ParameterView)
                if (_deviceWithMonitor.TryGetValue(parameter.Device, out var deviceMonitor))
                {
                    // A LogParameter is monitored through each of its sub-index records at Normal
                    // priority, not as a single entry.
                    if(parameter is LogParameter p)
                    {
                        foreach (var record in p.SubIndexs)
                        {
                            deviceMonitor.AddParameter(record, ParameterPriority.Normal);
                        }
                        continue;
                    }
                        
                    deviceMonitor.AddParameter(parameter);
                }
                else
                {
                    // A parameter whose device has no monitor is logged as a warning, and an
                    // attached debugger breaks here.
                    Log.LogWarning("Could not find parameters for device {Device}", parameter.Device);
                    if (Debugger.IsAttached)
                        Debugger.Break();
                }
        }
    }

    /// <summary>
    /// Needs a drive and at least one selected parameter. The watch tool is created before the
    /// messages are sent, so a newly docked tool exists when they go out. The messages are keyed by
    /// the drive's GuidString, and the final false flag targets the watch rather than the chart.
    /// </summary>
    [RelayCommand]
    private void AddToWatchList()
    {
        if (Drive is null)
            return;
        if (SelectedParameters?.Count > 0)
        {
            CreateWatchViewIfNeeded();
            WeakReferenceMessenger.Default.Send(new AddParameterToWatch(Drive.GuidString, SelectedParameters, false));
            // Also sends the current default-comparison mode, so the watch tool compares against
            // the same default as this view.
            WeakReferenceMessenger.Default.Send(new IsComparingToUserDefaultsChanged(IsComparingToUserDefault));
        }
    }

    private void CreateWatchViewIfNeeded()
    {
        var id = $@"Watch_{Drive?.GuidString}";
        // The tool id is unique per drive. When CanAddTool refuses the id, no new view model is
        // created and _watchViewModel keeps its previous reference, which may still be null.
        if (_dockLayoutManager.CanAddTool(id))
        {
            _watchViewModel = new ParameterWatchViewModel(_messageService, _dispatcherService, _dockLayoutManager, Drive, false)
            {
                Id = id, Title = $@"Watch ({Drive.DriveTypeName})"
            };
            _dockLayoutManager.AddTool(_watchViewModel);
        }
    }

    /// <summary>
    /// Works like AddToWatchList, but the true flag directs the parameters to the chart tool. No
    /// comparison-mode message is sent.
    /// </summary>
    [RelayCommand]
    private void AddToChart()
    {
        if (Drive is null)
            return;
        if (SelectedParameters?.Count > 0)
        {
            CreateWatchChartViewIfNeeded();
            WeakReferenceMessenger.Default.Send(new AddParameterToWatch(Drive.GuidString, SelectedParameters, true));
        }
    }

    [RelayCommand]
    private void OpenNoteEditor()
    {
        // Docks this tab's single notes view model, and only when its id is not already present.
        if (_dockLayoutManager.CanAddTool(_notesVm.Id))
        {
            _dockLayoutManager.AddTool(_notesVm);
        }
    }

    private void CreateWatchChartViewIfNeeded()
    {
        // Uses one chart id per drive, so at most one chart tool is created for each drive.
        var id = $@"Chart_{Drive.GuidString}";
        if (_dockLayoutManager.CanAddTool(id))
        {
            _chartViewModel = new ParameterChartViewModel(_messageService, _dispatcherService, _dockLayoutManager, Drive)
            {
                Id = id, Title = $@"Chart ({Drive.DriveTypeName})"
            };
            _dockLayoutManager.AddTool(_chartViewModel);
        }
    }

    #region Drive Default Operations

    [RelayCommand]
    private async Task FactoryDefault()
    {
        // The set is marked dirty only when the drive view reports that the reset succeeded.
        if (await _driveView.FactoryDefault())
            IsDirty = true;
    }

    [RelayCommand]
    private async Task UserDefault()
    {
        if(await _driveView.UserDefault())
            IsDirty = true;
    }

    /// <summary>
    /// Writes user parameter defaults to drive.
    /// </summary>
    [RelayCommand]
    private async Task SaveUserDefaults()
    {
        // The set is marked dirty as soon as the user confirms, before the drive call, so it stays
        // dirty even when saving the user defaults fails.
        if(!await _driveView.CheckOperationIsAllowed()) return;
        
        var yesNo = await _messageService.ShowYesNoAsync(AppStrings.SaveUserDefault, AppStrings.Caption_SaveUserDefaults);
        if (yesNo == MessageResult.No)
            return;

        IsDirty = true;
        try
        {
            await Drive?.SaveUserDefaults();
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to save user defaults to drive");
            await _messageService.ShowErrorAsync("",
                ErrorMessageStrings.Caption_FailedSetUserDefault);
        }
    }

    /// <summary>
    /// Clears user parameter defaults in drive.
    /// </summary>
    [RelayCommand]
    private async Task ClearUserDefaults()
    {
        if(!await _driveView.CheckOperationIsAllowed()) return;
        
        var yesNo = await _messageService.ShowYesNoAsync(AppStrings.ClearUserDefaultsQuestion, AppStrings.ClearUserDefaults);
        if (yesNo == MessageResult.No)
            return;

        IsDirty = true;
        try
        {
            await Drive?.ClearUserDefaults();
            // Switching back to factory comparison runs OnIsComparingToUserDefaultChanged. That
            // refilters when the difference filter is shown and broadcasts the new mode to the
            // watch tools.
            IsComparingToUserDefault = false;
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to clear user defaults in drive");
            await _messageService.ShowErrorAsync("",
                ErrorMessageStrings.Caption_FailedClearUserDefault);
        }
    }
    #endregion
    #region Parameter Operations

    /// <summary>
    /// Both commands share SetSelectedParametersToDefault. Only the flag that selects user defaults
    /// over factory defaults differs.
    /// </summary>
    [RelayCommand]
    private Task SetParameterToFactoryDefaultValue()
        => SetSelectedParametersToDefault();

    [RelayCommand]
    private Task SetParameterToUserDefaultValue()
        => SetSelectedParametersToDefault(true);
    
    /// <summary>
    /// Copies the selection into an array first, so the loop does not walk the live selection list.
    /// SelectedParameters must be non-null and hold only IParameter items for CopyTo to succeed. An
    /// empty selection returns without marking the set dirty, and read-only entries are skipped.
    /// </summary>
    private async Task SetSelectedParametersToDefault(bool isUserDefault = false)
    {
        if(!await _driveView.CheckOperationIsAllowed()) return;
        
        var selected = new IParameter[SelectedParameters.Count];
        SelectedParameters.CopyTo(selected, 0);
        if (selected is []) return;
        
        foreach (var param in selected)
        {
            if(!param.IsReadOnly)
                param.SetParameterToDefault(isUserDefault, true);
        }
        
        IsDirty = true;
    }
    #endregion
    #region Read/Write Operations

    /// <summary>
    /// The flow runs in order: pick a file, confirm it exists, load it through the active project
    /// into a drive view, check compatibility with this drive, take the file's drive name, clone
    /// with progress, and report the result. The progress service is reset in the finally block on
    /// every path, early returns included.
    /// </summary>
    [RelayCommand]
    private async Task LoadFromParameterFile()
    {
        var file = _messageService.ShowFileOpenDialog(FileExtensionStringsExtensions.GetAvailableExtensionsParameter(),
            FileExtensionStringsExtensions.GetAvailableExtensionDescriptionsParameter());
        if (string.IsNullOrWhiteSpace(file))
            return;

        if (!File.Exists(file))
            return;
        
        try
        {
            var driveView = _projectManager.ActiveProject?.GetDriveFromFile(file);
            if (driveView is null)
            {
                _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToOpenFile,
                    ErrorMessageStrings.Caption_CannotOpenFile);
                return;
            }

            // Any status other than Ok stops the load before anything is written to the drive.
            var compatiblity = Drive.CheckForCompatiblity(driveView.Drive);
            if (compatiblity != DriveCloneStatus.Ok)
            {
                ShowCompatibilityFailureMessage(compatiblity, driveView.Drive);
                return;
            }

            _progressService.ShowProgress = true;
            _progressService.Message = AppStrings.WritingParameterSet;
            // new names are compatible with files specified, so change the drives name
            Drive.Name = driveView.Drive.Name;
            switch (await Drive.CloneAsync(_progress, driveView.Drive))
            {
                case DriveCloneStatus.Ok:
                    await _messageService.ShowInformationAsync(AppStrings.DriveSuccessfullyCloned, AppStrings.Success);
                    break;
                case DriveCloneStatus.PartialFailure:
                    await _messageService.ShowInformationAsync(AppStrings.DrivePartiallyCloned, AppStrings.Success);
                    break;
                default: // must be some bad behaviour, show a message
                    // Here compatiblity still holds Ok from the check above. The message therefore
                    // falls to the unknown-reason arm of ShowCompatibilityFailureMessage.
                    ShowCompatibilityFailureMessage(compatiblity, driveView.Drive);
                    break;
            }

            IsDirty = true;
        }
        catch (NoResponseException ex)
        {
            Log.LogError(ex, "Failed to clone drive (no response)");
            _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindDestinationDrive, AppStrings.ErrorCaption);
        }
        catch (InvalidOperationException ex)
        {
            Log.LogError(ex, "Failed to clone drive (invalid operation)");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedCloneSourceDrive, AppStrings.ErrorCaption);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to transfer parameters");
            _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToOpenFile,
                ErrorMessageStrings.Caption_CannotOpenFile);
        }
        finally
        {
            _progressService.Reset();
        }
    }

    /// <summary>
    /// Builds a two-line message: a reason line from Clone_NotCompatiableReason, then an info line.
    /// The type-mismatch text is always computed and always logged. The info is logged as empty
    /// when it equals that text, so a type mismatch is not logged twice.
    /// </summary>
    private Task ShowCompatibilityFailureMessage(DriveCloneStatus compatiblity, IDrive filesDrive)
    {
        var sb = new StringBuilder();
        // dedicated message for drive type mismatch
        var typeMismatch = string.Format(ErrorMessageStrings.Clone_TypeMismatchInfo,
            filesDrive.DriveTypeName, Drive.DriveTypeName);
        // these shouldn't ever be the same as all other compatiblity issues are collapsed to "ok"
        var (info, reason) = compatiblity switch
        {
            DriveCloneStatus.IncompatiableVersions =>
            (
                string.Format(ErrorMessageStrings.Clone_IncompatiableVersionsInfo,
                    filesDrive.DrivesActualDatabaseVersion, Drive.DrivesActualDatabaseVersion),
                ErrorMessageStrings.Clone_IncompatiableVersionsReason),
            DriveCloneStatus.BadRating =>
            (
                string.Format(ErrorMessageStrings.Clone_RatingMismatchInfo,
                    filesDrive.Rating.RatingString, Drive.Rating.RatingString),
                ErrorMessageStrings.Clone_RatingMismatchReason),
            DriveCloneStatus.FileAndDriveMisMatch =>
            (
                typeMismatch,
                ErrorMessageStrings.Clone_TypeMismatchReason),
            _ =>
            (ErrorMessageStrings.Clone_UnknownInfo,
                ErrorMessageStrings.Clone_UnknownReason)
        };

        sb.AppendLine(string.Format(ErrorMessageStrings.Clone_NotCompatiableReason, reason));
        sb.AppendLine(info);
        Log.LogError("Drive compatibility check failed: {reason}\r {type}\r {info}", compatiblity, typeMismatch,
            info.Equals(typeMismatch) ? "" : info);
        return _messageService.ShowErrorAsync(sb.ToString(),
            AppStrings.ErrorCaption);
    }

    /// <summary>
    /// Reading needs no permission check, unlike writing. Progress text is set before the read
    /// starts.
    /// </summary>
    [RelayCommand]
    private async Task LoadParametersFromDrive()
    {
        _progressService.ShowProgress = true;
        _progressService.Message = AppStrings.ReadingParameters;
        try
        {
            var task = Drive.ReadParametersFromDrive(_progress);
            // Waiting on both tasks makes the read last at least the BindingDelay resource in
            // milliseconds. For example, with a delay of 500 and a 200 ms read, the success
            // message appears after about 500 ms.
            var waitTask = Task.Delay(Application.Current.GetResource<int>("BindingDelay"));
            // With ConfigureAwait(false), the code after this await is not tied to the captured
            // context. That includes setting IsDirty and showing the message.
            await Task.WhenAll(waitTask, task).ConfigureAwait(false);
            // Only a successful read marks the set dirty.
            IsDirty = true;
            await _messageService.ShowInformationAsync(AppStrings.ParametersReadSuccess, AppStrings.Success);
        }
        catch (LostConnectionException ex)
        {
            Log.LogError(ex, "Failed to read parameter set from drive (lost connection)");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.LostConnectionException,
                ErrorMessageStrings.Caption_FailedToReadParameters);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to read parameter set from drive");
            await _messageService.ShowErrorAsync("",
                ErrorMessageStrings.Caption_FailedToReadParameters);
        }
        finally
        {
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task WriteParametersToDrive()
    {
        // Writing is gated by the drive view's operation check, and a successful write does not
        // change IsDirty.
        if (!await _driveView.CheckOperationIsAllowed())
            return;

        _progressService.ShowProgress = true;
        _progressService.Message = AppStrings.WritingParameterSet;
        try
        {
            var task = Drive.WriteParametersToDrive(_progress);
            var waitTask = Task.Delay(Application.Current.GetResource<int>("BindingDelay"));
            await Task.WhenAll(waitTask, task).ConfigureAwait(false);
            await _messageService.ShowInformationAsync(AppStrings.ParametersWrittenSuccess, AppStrings.Success);
        }
        catch (LostConnectionException ex)
        {
            Log.LogError(ex, "Failed to write parameter set from drive (lost connection)");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.LostConnectionException,
                ErrorMessageStrings.Caption_FailedToWriteParameters);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write parameter set to drive");
            await _messageService.ShowErrorAsync("",
                ErrorMessageStrings.Caption_FailedToWriteParameters);
        }
        finally
        {
            _progressService.Reset();
        }
    }
    #endregion
    #region Filter Functions

    /// <summary>
    /// Splits the search text on '+', then lower-cases and trims each term; "Speed + Ramp" becomes
    /// "speed" and "ramp". A blank field yields one empty term. ParameterSearch decides the match.
    /// The default-comparison narrowing below applies only when the difference filter is selected,
    /// which never happens when Filter calls this method, since Filter calls it only for the search
    /// filter.
    /// </summary>
    public bool FilterParameters(Parameter parameter)
    {
        var filters = SearchField.Split('+');
        for (var i = 0; i < filters.Length; i++)
            filters[i] = filters[i].ToLower().Trim();

        var showParam = ParameterSearch.ShowThisParameter(parameter, filters);

        if (SelectedFilter?.Type == FilterType.DifferenceFromDefault)
        {
            if (IsComparingToUserDefault)
                showParam &= !parameter.IsUserDefault;
            else
                showParam &= !parameter.IsFactoryDefault;

            showParam &= !parameter.IsReadOnly; // ignore any monitoring fields
        }

        return showParam;
    }
    #endregion
    #region Event Handlers

    /// <summary>
    /// Detaches the online-mode, firmware and write-failure handlers and sets Drive to null, which
    /// raises a Drive change notification.
    /// </summary>
    public void StopUpdating()
    {
        if (Drive != null)
        {
            Drive.OnlineModeChanged -= Drive_OnlineModeChanged;
            Drive.FirmwareUpdated -= Drive_FirmwareUpdated;
            Drive.OnParameterWriteFailed -= Drive_OnParameterWriteFailed;

            Drive = null;
        }
    }

    #endregion
    #region Event Subscribers

    /// <summary>
    /// Any value change reported by the parameter manager marks the set dirty.
    /// </summary>
    private void ParameterManager_ParameterValueChanged(object? sender, ObjectIdentifier e)
    {
        if (!IsDirty)
            IsDirty = true;
    }

    /// <summary>
    /// We can have a special case where the setup page transitions us from un-enabled to enabled, so keep refreshing.
    /// </summary>
    private void ParameterManagerVisibilityParameterValueChanged(object? sender, EventArgs e)
    {
        // Runs the full ConfigureParameters through the dispatcher, because visibility changes can
        // add or hide whole groups.
        if (Drive is not null)// show Setup visible is visible
            _dispatcherService.Invoke(() => ConfigureParameters(Drive));
    }

    /// <summary>
    /// After a firmware update, the parameter lists and filters are rebuilt from the drive.
    /// </summary>
    private void Drive_FirmwareUpdated(object? sender, FirmwareUpdatedEventArgs e)
    {
        Log.LogDebug("Parameter set view model detects firmware update");
        if (Drive is not null)
            _dispatcherService.Invoke(() => ConfigureParameters(Drive));
    }
    #endregion
    #region Property Changes

    /// <summary>
    /// Only the difference filter depends on the comparison mode, so other filters are not
    /// refreshed. The message lets watch and chart tools follow the change.
    /// </summary>
    partial void OnIsComparingToUserDefaultChanged(bool value)
    {
        if (SelectedFilter?.Type == FilterType.DifferenceFromDefault)
            Filter();

        WeakReferenceMessenger.Default.Send(new IsComparingToUserDefaultsChanged(value));
    }

    /// <summary>
    /// Each change to true starts its own ten-second timer. Assigning true while the banner is
    /// already open fires no change, so a second write failure does not extend the time, and the
    /// banner closes ten seconds after it opened.
    /// </summary>
    partial void OnIsParameterWriteErrorOpenChanged(bool value)
    {
        if (value)
        {
            // hide the error indication after a while
            _ = Task.Run(async () =>
            {
                await Task.Delay(TimeSpan.FromSeconds(10));
                _dispatcherService.Invoke(() =>
                {
                    IsParameterWriteErrorOpen = false;
                });
            });
        }
    }

    /// <summary>
    /// A blank search removes the search entry but leaves SelectedFilter unchanged. A non-blank
    /// search lists the entry first and selects it. When it was already selected, the setter fires
    /// nothing, so the explicit Filter call refreshes the results for the new text.
    /// </summary>
    partial void OnSearchFieldChanged(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            AvailableFilters.Remove(_searchItem);
            return;
        }

        if (!AvailableFilters.Contains(_searchItem))
            AvailableFilters.Insert(0, _searchItem);

        SelectedFilter = _searchItem;
        Filter();
    }

    /// <summary>
    /// Every new selection refills the view, and through Filter it also retargets the monitors.
    /// </summary>
    partial void OnSelectedFilterChanged(FilterItem value)
    {
        Filter();
    }
    #endregion
    #region Saving and Loading Operations

    /// <summary>
    /// This is used to load parameters and watch parameters into view models that are built later.
    /// </summary>
    public void ConfigureWatchFromFile(ParameterFile file)
    {
        // Tools are created only when the file lists ids for them. Ids not found on the drive give
        // null and are dropped by OfType. If a tool with the same id was already docked, no view
        // model is created here and its additions are skipped.
        if (file.WatchChartParameters.Count > 0)
        {
            CreateWatchChartViewIfNeeded();
            foreach (var watchedParam in file.WatchChartParameters.Select(parameterId => Drive?.ParameterManager.FindDriveParameterById(parameterId)).OfType<IParameter>())
                _chartViewModel?.WatchList.Add(watchedParam);
        }

        if (file.WatchParameters.Count > 0)
        {
            CreateWatchViewIfNeeded();
            foreach (var watchedParam in file.WatchParameters.Select(parameterId => Drive?.ParameterManager.FindDriveParameterById(parameterId)).OfType<IParameter>())
                _watchViewModel?.WatchList.Add(watchedParam);
        }
    }
    
    public void ConfigureNotesFromFile(ParameterFile file)
    {
        // Passes the stored notes to the notes view model. The same view model supplies the bytes
        // written by SaveToFile.
        _notesVm.OpenFromFile(file.UserNotes);
    }
    #endregion

    /// <summary>
    /// Returns false when there is no drive, when the drive view reports an unsuccessful save, or
    /// after an exception, which is logged and shown. Watch and chart ids are passed as null when
    /// those tools were never created. On success, FilePath takes the drive's ParameterFilePath and
    /// the set becomes clean.
    /// </summary>
    private bool SaveToFile()
    {
        try
        {
            if (Drive == null)
            {
                Log.LogError("Drive is null calling SaveToFile?");
                return false;
            }

            if (_driveView.SaveParametersToFile(FilePath,
                    _watchViewModel?.WatchList.Select(watchedParameter => watchedParameter.ParameterId),
                    _chartViewModel?.WatchList.Select(watchedParameter => watchedParameter.ParameterId),
                    _notesVm.GetBytesForSaving()))
            {
                FilePath = Drive.ParameterFilePath;
                IsDirty = false;
                return true;
            }
        }
        catch (Exception exception)
        {
            Log.LogError(exception, "Failed to save parameter file");
            _messageService.ShowErrorAsync("Failed to save parameter file", AppStrings.ErrorCaption);
        }

        return false;
    }


    [RelayCommand]
    private void Save()
    {
        // The menu save ignores the result, because SaveToFile reports its own errors.
        _ = SaveToFile();
    }

    /// <summary>
    /// Exports with the current default-comparison mode and the notes bytes. An
    /// InvalidOperationException maps to the RTF-specific message, an IOException to the IO
    /// message, and anything else to the generic save message.
    /// </summary>
    [RelayCommand]
    private async Task ExportToRtf()
    {
        if (Drive is null)
        {
            Log.LogError("Drive is null calling ExportToRtf?");
            return;
        }

        try
        {
            await _rtfExporter.ExportAsync(Drive, Drive.DefaultFileName, IsComparingToUserDefault, _notesVm.GetBytesForSaving());
        }
        catch (InvalidOperationException)
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FileExportFailed_Rtf,
                ErrorMessageStrings.Caption_FailedToExport);
        }
        catch (IOException)
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FileIOException,
                ErrorMessageStrings.Caption_FailedToExport);
        }
        catch
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FileSaveException,
                ErrorMessageStrings.Caption_FailedToExport);
        }
    }

    /// <summary>
    /// Mirrors ExportToRtf, but uses the PDF exporter and its own failure text for
    /// InvalidOperationException.
    /// </summary>
    [RelayCommand]
    private async Task ExportToPdf()
    {
        if (Drive is null)
        {
            Log.LogError("Drive is null calling ExportToPdf?");
            return;
        }

        try
        {
            await _pdfExporter.ExportAsync(Drive, Drive.DefaultFileName, IsComparingToUserDefault, _notesVm.GetBytesForSaving());
        }
        catch (InvalidOperationException)
        {
	        await _messageService.ShowErrorAsync(ErrorMessageStrings.FileExportFailed_Pdf,
		        ErrorMessageStrings.Caption_FailedToExport);
        }
        catch (IOException)
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FileIOException,
                ErrorMessageStrings.Caption_FailedToExport);
        }
        catch
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FileSaveException,
                ErrorMessageStrings.Caption_FailedToExport);
        }
    }

    private async Task<SaveResult> AskToSaveIfNeeded()
    {
        SaveResult result = SaveResult.Cancelled;
        // A clean set returns NothingToSave without prompting.
        if (!IsDirty)
        {
            return SaveResult.NothingToSave;
        }

        var driveName = $"{Drive.Name} {Drive.DriveTypeName} {Drive.Rating.RatingString}".Trim();
        var saveResult = await _messageService.ShowYesNoCancelAsync(
            string.Format(AppStrings.SaveParameterFileQuestion, driveName),
            AppStrings.Caption_SaveParameterFile);

        switch (saveResult)
        {
            case MessageResult.Yes:
            case MessageResult.OK:
            {
                // If the user agrees to save but SaveToFile fails, the result is Cancelled, so a
                // closing caller keeps the changes open.
                result = SaveToFile() ? SaveResult.Saved : SaveResult.Cancelled;
            }
                break;
            case MessageResult.Cancel:
                result = SaveResult.Cancelled;
                break;
            // No, None and any other answer give NothingToSave, so a closing caller proceeds and
            // the changes are discarded.
            case MessageResult.No:
            case MessageResult.None:
            default:
                result = SaveResult.NothingToSave;
                break;
        }

        return result;
    }

    /// <summary>
    /// A close that is cancelled returns early. TidyUp runs only when the view really
    /// closes.
    /// </summary>
    private async Task Close()
    {
        // This log entry is written on every close request, including those later cancelled at the
        // save prompt.
        Log.LogInformation("PARAMETER EDITOR CLOSED");
        if (IsDirty)
        {
            // Closing goes ahead when the user declines to save or the save succeeds. After a
            // cancel or a failed save, the view stays open and TidyUp is not called.
            var result = await SaveWorkAsync();

            if(result is SaveResult.Cancelled)
                return;
        }
        
        TidyUp();
        _viewCloser.Close(this);
    }
}

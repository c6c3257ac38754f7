/*
 * Drives the start tab. On Initialise it sets the welcome text, finds quick-connect drives on FTDI
 * USB serial ports and in the connection history, and loads the recent-files list. It also listens
 * for USB insert and remove events to keep QuickConnections current. Discovery runs off the UI
 * thread, so changes to observable collections and to the discovery flag go through the dispatcher
 * service. A shared cancellation source stops discovery once the user connects or opens a file.
 * Connecting reads parameters from the chosen drives and opens or extends a project, while the
 * other commands hand off to dialogs or dock tabs.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;
using BelsaBex.FileUtilities.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Models;
using BelsaBex.Ots.Services;
using BelsaBex.Ots.Devices.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Models;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using IxviVelStudio2.Windows;
using System.Collections.ObjectModel;
using System.IO;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Wpf.Ui.Appearance;

namespace IxviVelStudio2.ViewModels;

public partial class StartViewModel : ObservableObject, ITabItem
{
    /// <summary>
    /// Class-wide logger shared by all instances, used for the error and trace messages below.
    /// </summary>
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(StartViewModel));

    /// <summary>
    /// Static, so one value is shared by every instance; GetGivenName only fills it while it is
    /// still empty.
    /// </summary>
    private static string _givenName = string.Empty;

    private readonly IDiscoveryService _deviceDiscoverer;
    private readonly IDispatcherService _dispatcherService;
    private readonly IFileService _fileService;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Used to build DriveView objects and to resolve dialog windows and dock tab view models on
    /// demand.
    /// </summary>
    private readonly IServiceProvider _services;
    private readonly IUsbServices _usbService;
    private readonly IViewCloser _viewCloser;
    private readonly IProgressService _progressService;
    private readonly IConnectionHistoryService _historyService;
    private readonly IParameterFavouritesService _favouritesService;
    private readonly ILuaServiceFactory _luaServiceFactory;
    private readonly IDockLayoutManager _dockLayoutManager;
    private readonly IProjectManager _projectManager;
    /// <summary>
    /// Created lazily by CloseCommand on first access.
    /// </summary>
    private RelayCommand? _closeCommand;

    /// <summary>
    /// Setting this also raises change notification for EnableGui, its negation, so the UI is
    /// disabled for the whole of QuickConnectionSelected.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(EnableGui))]
    private bool _isConnecting;

    [ObservableProperty] private DriveView? _selectedQuickConnection;

    /// <summary>
    /// Multi-selection from the view; when null or empty, Connect falls back to every quick
    /// connection.
    /// </summary>
    [ObservableProperty] private List<DriveView>? _selectedQuickConnections;

    /// <summary>
    /// Pack URI of the brand logo, rewritten by UpdateScreen whenever the theme changes.
    /// </summary>
    [ObservableProperty] private string _imageSource;

    [ObservableProperty] private string _welcome = string.Empty;

    [ObservableProperty] private bool _isRefreshEnabled = true;

    public StartViewModel(IServiceProvider services,
        IMessageService messageService,
        IDiscoveryService deviceDiscoverer,
        IDispatcherService dispatcherService,
        IUsbServices usbService,
        IFileService fileService,
        IRecentFilesService recentFilesService,
        IViewCloser viewCloser,
        IProgressService progressService,
        IConnectionHistoryService historyService,
        IParameterFavouritesService favouritesService,
        ILuaServiceFactory luaServiceFactory,
        IDockLayoutManager dockLayoutManager,
        IProjectManager projectManager)
    {
        SelectedQuickConnection = null;
        _services = services;
        _messageService = messageService;
        _deviceDiscoverer = deviceDiscoverer;
        _dispatcherService = dispatcherService;
        _viewCloser = viewCloser;
        _progressService = progressService;
        _historyService = historyService;
        _favouritesService = favouritesService;
        _luaServiceFactory = luaServiceFactory;
        _dockLayoutManager = dockLayoutManager;
        _projectManager = projectManager;

        _usbService = usbService;
        _fileService = fileService;
        RecentFilesService = recentFilesService;


        // Re-runs GetGivenName when the UI culture changes, so the welcome text is reformatted
        // from the newly localised string.
        TranslationSource.Instance.CultureChanged += Instance_CultureChanged;

        // Sets the logo for the current theme before subscribing, so ImageSource is valid even if
        // the theme never changes.
        UpdateScreen(ApplicationThemeManager.GetAppTheme());
        ApplicationThemeManager.Changed += ApplicationThemeManagerOnChanged;
    }

    public IRecentFilesService RecentFilesService { get; }

    private void ApplicationThemeManagerOnChanged(ApplicationTheme currentApplicationTheme, Color systemAccent)
    {
        UpdateScreen(currentApplicationTheme);
    }

    private void UpdateScreen(ApplicationTheme theme)
    {
        // Example: Dark gives ".../Branding/BrandLogo_Dark.png"; any other theme gives
        // ".../Branding/BrandLogo.png".
        string updateString = theme == ApplicationTheme.Dark ? "BrandLogo_Dark.png" : "BrandLogo.png";
        ImageSource = "pack://application:,,,/Resources/Branding/" + updateString;
    }

    public bool EnableGui => !IsConnecting;

    public string Title => GetTabTitle();

    /// <summary>
    /// The start tab has no backing file, so it reports an empty path, is never dirty and has
    /// nothing to save.
    /// </summary>
    public string FilePath => string.Empty;

    public ObservableCollection<RecentFileModel> RecentFiles { get; } = new();

    public ObservableCollection<DriveView> QuickConnections { get; } = new();

    public string Description => Welcome;

    public bool IsDirty => false;

    public Task<SaveResult> SaveWorkAsync()
    {
        //Nothing to save?
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
    }

    public string ToolTip { get; } = AppStrings.StartViewToolTip;

    public ICommand CloseCommand
    {
        get { return _closeCommand ??= new RelayCommand(Close); }
    }

    public string Id { get; set; } = string.Empty;

    public OnlineMode OnlineMode => OnlineMode.Unknown;

    public bool IsOnline => false;

    public string GetTabTitle()
    {
        return this.CreateTabTitle();
    }

    /// <summary>
    /// Async void because it is an event handler; GetGivenName returns an already completed task.
    /// </summary>
    private async void Instance_CultureChanged(object? sender, EventArgs e)
    {
        await GetGivenName();
    }

    /// <summary>
    /// Nothing is discovered or listed until this runs. Quick-connection discovery is started on a
    /// thread-pool task and not awaited, so it runs alongside USB listener setup and the
    /// recent-files load.
    /// </summary>
    public void Initialise()
    {
        _ = GetGivenName();
        Task.Run(GetQuickConnectionsAsync);
        SetupUsbListener();
        GetRecentFiles();
    }

    private void SetupUsbListener()
    {
        // Handlers are attached before listening starts so no event is missed; StartListening runs
        // on a thread-pool task so it does not block the caller.
        _usbService.Inserted += UsbServiceOnInserted;
        _usbService.Removed += UsbServiceOnRemoved;
        Task.Run(() =>
        {
            _usbService.StartListening();
        });
    }

    private void GetRecentFiles()
    {
        // Rebuilds the list from scratch, so calling it again after RemoveFile, as OpenFile does,
        // leaves no stale entries.
        RecentFiles.Clear();
        var recentFiles = RecentFilesService.GetFiles();
        foreach (string recentFile in recentFiles)
        {
            var fi = new FileInfo(recentFile);
            // Files that no longer exist stay in the list with DateTime.MinValue as their last
            // access time instead of being dropped.
            var lastAccess = DateTime.MinValue;
            if (fi.Exists)
            {
                lastAccess = fi.LastAccessTime;
            }

            var model = new RecentFileModel(fi.Name,
                RecentFilesService.GetDescription(fi.Extension),
                fi.FullName, lastAccess,
                RecentFilesService.GetType(fi.Extension));
            RecentFiles.Add(model);
        }
    }

    private async void UsbServiceOnInserted(object? sender, UsbSerialEventArgs e)
    {
        // Skips a port already listed as a serial quick connection, for example one found by the
        // initial USB search, so the same drive is not added twice.
        if (QuickConnections.Any(dv => dv.Drive.ConnectionAddress?.Type == ConnectionType.SerialConnection &&
                                       dv.Drive.ConnectionAddress?.SerialPort == e.SerialPortInfo.ConnectionString))
        {
            return;
        }

        try
        {
            // Probed at 115200 baud with no cancellation token, so cancelling discovery does not
            // stop this probe. Any failure is swallowed and nothing is added.
            IDrive? drive = await _deviceDiscoverer?.GetDriveUsbAsync(CancellationToken.None,
                new ConnectionAddress(e.SerialPortInfo, 115200))!;
            if (drive is not null)
            {
                // The event can arrive off the UI thread, so the add is marshalled through the
                // dispatcher.
                _dispatcherService.Invoke(() => QuickConnections.Add(new DriveView(_services, drive)));
            }
        }
        catch
        {
            // ignored
        }
    }

    private void UsbServiceOnRemoved(object? sender, UsbSerialEventArgs e)
    {
        // Only the first matching serial entry is removed; the match uses the same port string as
        // the insert check.
        DriveView? toRemove = null;
        foreach (DriveView lastQuickConnection in QuickConnections)
        {
            if (lastQuickConnection.Drive.ConnectionAddress?.Type == ConnectionType.SerialConnection &&
                lastQuickConnection.Drive.ConnectionAddress?.SerialPort == e.SerialPortInfo.ConnectionString)
            {
                toRemove = lastQuickConnection;
                break;
            }
        }

        if (toRemove != null)
        {
            _dispatcherService.Invoke(() => { QuickConnections.Remove(toRemove); });
        }
    }

    private Task<bool> GetGivenName()
    {
        // Resolved once, because after the first call the static name is non-empty.
        if (string.IsNullOrEmpty(_givenName))
        {
            try
            {
                string s = IPGlobalProperties.GetIPGlobalProperties().DomainName;
            }
            catch
            {
                // ignored
            }

            if (string.IsNullOrEmpty(_givenName))
            {
                // Fills the static name from the operating-system user name while it is still
                // empty.
                _givenName = Environment.UserName;
            }
        }

        // Welcome is built from the localised format string and the application name, so a re-run
        // after a culture change picks up the new translation.
        _dispatcherService.Invoke(() =>
        {
            Welcome = string.Format(AppStrings.Welcome, BrandStrings.AppName);
        });
        // A completed task, so callers may await it or discard it.
        return Task.FromResult(true);
    }

    /// <summary>
    /// Guards GetQuickConnectionsAsync against overlapping runs; changes also raise
    /// CanExecuteChanged on the generated command.
    /// </summary>
    [ObservableProperty] [NotifyCanExecuteChangedFor(nameof(GetQuickConnectionsCommand))]
    private bool _canGetQuickConnectionsAsync = true;

    /// <summary>
    /// Shared by both discovery searches. It is replaced at the start of each discovery run and
    /// after a failed connect, and cancelled by Connect, QuickConnectionSelected and LoadFile.
    /// </summary>
    private CancellationTokenSource _quickConnectionDiscoverCts = new();

    [RelayCommand]
    private async Task GetQuickConnectionsAsync()
    {
        // Returns at once if a run is already in progress, for example a refresh while the
        // Initialise run is still probing.
        if (!CanGetQuickConnectionsAsync)
        {
            return;
        }

        // The flag and list are changed on the UI thread because this method is started via
        // Task.Run.
        _dispatcherService.Invoke(() =>
        {
            CanGetQuickConnectionsAsync = false;
            QuickConnections.Clear();
        });

        // A new source is needed because an earlier connect or file load may have cancelled the
        // old one, which would end this search immediately.
        _quickConnectionDiscoverCts = new CancellationTokenSource();

        // USB first, then history, in sequence; both add entries as drives answer, so the list
        // fills progressively.
        await SearchForUsbDrives();
        await SearchForHistoricConnections();

        // Re-enabled only after both searches finish.
        _dispatcherService.Invoke(() => { CanGetQuickConnectionsAsync = true; });
    }

    private async Task SearchForHistoricConnections()
    {
        // Cancellation is checked once per device, so a probe already in flight finishes before
        // the loop stops.
        foreach (var device in _historyService.Devices)
        {
            if (_quickConnectionDiscoverCts.IsCancellationRequested)
            {
                break;
            }

            IDrive? foundDrive;
            IOption? option = null;

            // Bluetooth history entries are skipped and never probed.
            if (device is BtConnection btConnection)
            {
                continue;
            }

            // For Ethernet entries, an option device is looked up first from the stored client and
            // peer IPs and its values are initialised. Any failure skips the whole device, and a
            // null result leaves option unset.
            if (device is EthernetConnection ethConnection)
            {
                try
                {
                    var foundOption = await _deviceDiscoverer.GetEthernetDeviceInfoAsync
                        (_quickConnectionDiscoverCts.Token, ethConnection.ClientIp, ethConnection.PeerIp);

                    if (foundOption != null)
                    {
                        option = foundOption;
                        await option?.InitialiseValues()!;
                    }
                }
                catch
                {
                    continue;
                }
            }

            try
            {
                // Any failure, including cancellation, skips this history entry and moves on to
                // the next.
                foundDrive =
                    await _deviceDiscoverer?.GetDriveAsync(_quickConnectionDiscoverCts.Token,
                        device.GetConnectionAddress().Value, device.SlaveId)!;
            }
            catch
            {
                continue;
            }

            // A null drive adds nothing. Otherwise any Ethernet option found above is attached to
            // the drive before it is wrapped and added on the UI thread.
            _dispatcherService.Invoke(() =>
            {
                if (foundDrive is not null)
                {
                    if (option != null)
                    {
                        foundDrive.ConnectedOptions.Add(option);
                    }

                    QuickConnections.Add(new DriveView(_services, foundDrive));
                }
            });
        }
    }

    private async Task SearchForUsbDrives()
    {
        // Get all FTDI (USB) devices that can be connected to
        var ftdiDevices = CommsConnection.AvailableSerialPorts
            .Where(p => p.PortType == SerialPortType.Ftdi);
        // Materialised once, so Any and the later Select do not enumerate the port list twice.
        var serialPortInformation = ftdiDevices as SerialPortInformation[] ?? ftdiDevices.ToArray();
        if (!serialPortInformation.Any())
        {
            return;
        }

        // Every FTDI port is probed at 115200 baud, one after another.
        IEnumerable<ConnectionAddress> connectionAddresses =
            serialPortInformation.Select(s => new ConnectionAddress(s, 115200));
        foreach (var connectionAddress in connectionAddresses)
        {
            try
            {
                // Each port is tried on its own; a failure on one port does not stop the rest.
                IDrive? foundDrive =
                    await _deviceDiscoverer?.GetDriveUsbAsync(_quickConnectionDiscoverCts.Token,
                        connectionAddress)!;
                if (foundDrive is not null)
                {
                    _dispatcherService.Invoke(() => QuickConnections.Add(new DriveView(_services, foundDrive)));
                }
            }
            catch
            {
                // ignored
            }
        }
    }

    [RelayCommand]
    private async Task Connect()
    {
        
        // With no quick connections there is nothing to read from, so the command does nothing.
        if (QuickConnections.Count < 1)
        {
            return;
        }


        // Stops any running discovery first, so no further drives are probed or added while
        // connecting.
        _quickConnectionDiscoverCts.Cancel();

        // Example: with three listed drives and one selected, only that one is read; with none
        // selected, all three are.
        if (SelectedQuickConnections != null && SelectedQuickConnections.Count > 0)
        {
            await QuickConnectionSelected(SelectedQuickConnections.ToArray());
        }
        else
            await QuickConnectionSelected(QuickConnections.ToArray());
    }

    public async Task QuickConnectionSelected(DriveView[]? drives)
    {
        if (drives is null)
        {
            return;
        }

        // Disables the GUI through EnableGui until the finally block resets it.
        IsConnecting = true;

        // Cancelled here as well because this public method can be called without going through
        // Connect.
        await _quickConnectionDiscoverCts.CancelAsync();
        try
        {
            // Each drive's read progress goes to the progress service, which updates everything
            // except the stage counters set below.
            var progress = new Progress<ProgressModel>(model => { _progressService.UpdateProgressExceptStages(model); });
            
            _progressService.ShowProgress = true;
            _progressService.Message = AppStrings.DownloadingParameters;

            // How many stages are there of reading and how many stages have been completed so far.
            _progressService.CurrentStage = 1;
            // Example: two drives give stage 1 of 2, then 2 of 2, and stages are shown; one drive
            // gives 1 of 1, so ShowStages is false.
            _progressService.NumberOfStages = drives.Length;

            // No stages if there is only 1/1 devices.
            _progressService.ShowStages = !(_progressService.CurrentStage == drives.Length);

            foreach (var drive in drives)
            {
                // Drives are read one after another; an exception from any read skips the
                // remaining drives and the project step and lands in the outer catch.
                await drive.Drive.ReadParametersFromDrive(progress, CancellationToken.None);
                _progressService.CurrentStage++;
            }

            // With no open project, the read drives start a new one; otherwise they are added to
            // the active project.
            if (_projectManager.ActiveProject == null)
            {
                _projectManager.OpenProject(drives.Select(dl => dl.Drive));
            }
            else
            {
                _projectManager.ActiveProject.AddNewDrives(drives.Select(dl => dl.Drive));
            }

            try
            {
                // Stopped after a successful connect so later USB insertions no longer add quick
                // connections. Failures here are only logged and do not count as a failed connect.
                _usbService.StopListening();
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.LogError(ex, "Could not access USB ports");
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Could not stop scan USB ports");
            }
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to create project");
            // A fresh source lets a later discovery run work after the cancelled one; the error
            // dialog is not awaited.
            _quickConnectionDiscoverCts = new CancellationTokenSource();
            _ = _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToCreateProject, 
                ErrorMessageStrings.Caption_ProjectError);
        }
        finally
        {
            // Runs on success and failure alike, so the GUI is re-enabled and the progress display
            // cleared.
            IsConnecting = false;
            _progressService.Reset();
        }
    }

    private async Task LoadFile(string filePath, bool addToRecent)
    {
        // Records whether this call created the project, so on failure only a project it created
        // is closed and an existing one stays open.
        bool wasProjectCreated = false;
        bool closeProject = false;
        try
        {
            // The wait cursor is restored when the using block ends, before any error dialog is
            // shown.
            using (new OverrideCursor(Cursors.Wait))
            {
                if (_projectManager.ActiveProject == null)
                {
                    _projectManager.CreateEmptyProject();
                    wasProjectCreated = true;
                }

                // Turns a failed project creation into the InvalidOperationException branch below.
                if (_projectManager.ActiveProject == null)
                {
                    throw new InvalidOperationException();
                }

                // Stops quick-connection discovery once a file is being opened.
                _quickConnectionDiscoverCts.Cancel();
                
                await _projectManager.ActiveProject?.AddFileToProjectAsync(filePath)!;

                // Only successful loads are recorded, because an exception skips this step.
                if (addToRecent)
                {
                    RecentFilesService.AddFile(filePath);
                }
            }
        }
        catch (InvalidFileException ex)
        {
            Log.LogError(ex, "Failed to load file (invalid operation)");
            await _messageService.ShowErrorAsync(string.Format(ErrorMessageStrings.InvalidFile, BrandStrings.AppName),
                ErrorMessageStrings.Caption_InvalidFile);
            closeProject = true;
        }
        catch (InvalidOperationException ex)
        {
            Log.LogError(ex, "Failed to load file (invalid operation)");
            // Already have a project open.  
            await _messageService.ShowErrorAsync(ErrorMessageStrings.CloseOtherProject,
                ErrorMessageStrings.Caption_ProjectError);
            closeProject = true;
        }
        catch (UnknownDriveException ex)
        {
            await _messageService.ShowErrorAsync(string.Format(ErrorMessageStrings.UnknownDrive, BrandStrings.AppName),
                ErrorMessageStrings.Caption_UnknownDrive);
            closeProject = true;
        }
        catch (FileLoadException ex)
        {
            Log.LogError(ex, "Failed to load file. Not valid for this application");
            await _messageService.ShowErrorAsync(
                string.Format(ErrorMessageStrings.CannotOpenFileInIxviVel, BrandStrings.AppName),
                ErrorMessageStrings.Caption_ProjectError);
            closeProject = true;
        }
        catch (Exception ex)
        {
            // The finally block still runs after this return, so a project created by this call is
            // closed here too.
            Log.LogError(ex, "Failed to load file");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.LoadingFileError, AppStrings.ErrorCaption);
            closeProject = true;
            // This is a serious exception, exit method.
            return;
        }
        finally
        {
            // Every catch sets closeProject, so this closes the project only when a load failed
            // and this call had created it.
            if (closeProject && wasProjectCreated)
            {
                await _projectManager.CloseAsync();
            }
        }
    }

    [RelayCommand]
    private async Task BrowseForFile()
    {
        Log.LogTrace("Browse for file selected");
        // A null or empty path means the dialog was cancelled, and nothing is opened.
        var selectedPath =
            _messageService.ShowFileOpenDialog(FileExtensionStringsExtensions.GetAvailableExtensions(),
                FileExtensionStringsExtensions.GetAvailableExtensionDescriptions());
        if (!string.IsNullOrEmpty(selectedPath))
        {
            // Opened with addToRecent left false, so browsed files are not added to the recent
            // list here.
            await OpenFile(selectedPath);
        }
    }

    public async Task OpenFile(string filePath, bool addToRecent = false)
    {
        // For a missing file, Yes removes it from the recent list and reloads the list, while No
        // or Cancel keep it. In every case nothing is loaded.
        if (!File.Exists(filePath))
        {
            var response =
                await _messageService.ShowYesNoCancelAsync(AppStrings.FileNotFoundQuestion,
                    AppStrings.Caption_FileNotFound);
            if (response == MessageResult.Yes)
            {
                // Remove from recent.
                RecentFilesService.RemoveFile(filePath);
                GetRecentFiles();
            }

            return;
        }

        await LoadFile(filePath, addToRecent);
    }

    /// <summary>
    /// Show VirtualDriveSetup
    /// </summary>
    [RelayCommand]
    private async Task NewFile()
    {
        try
        {
            // The setup window is resolved from the container and shown modally, centred over the
            // main window. An InvalidOperationException from this block is reported as the
            // close-other-project error.
            var virtualDriveSetup = _services.GetRequiredService<VirtualDriveSetup>();
            virtualDriveSetup.Owner = _services.GetRequiredService<MainWindow>();
            virtualDriveSetup.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            virtualDriveSetup.ShowDialog();
        }
        catch (InvalidOperationException ioex)
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.CloseOtherProject,
                ErrorMessageStrings.Caption_ProjectError);
        }
    }

    [RelayCommand]
    private void Scan()
    {
        Log.LogTrace("Drive scan selected");

        // Returns quietly if the scan window cannot be resolved.
        var scanWindow = _services.GetService<ScanNetworkWindow>();
        if (scanWindow == null)
        {
            return;
        }

        scanWindow.Owner = _services.GetService<MainWindow>();
        scanWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        // USB handlers are detached while the modal scan dialog is open, so insertions and
        // removals during the scan do not change QuickConnections. They are reattached after it
        // closes, and events from that time are not replayed.
        _usbService.Inserted -= UsbServiceOnInserted;
        _usbService.Removed -= UsbServiceOnRemoved;
        scanWindow.ShowDialog();
        _usbService.Inserted += UsbServiceOnInserted;
        _usbService.Removed += UsbServiceOnRemoved;
    }

    [RelayCommand]
    private void Clone()
    {
        // Returns if the dock layout will not accept another cloning tab.
        if (!_dockLayoutManager.CanAddTab(DeviceCloningViewModel.TabId))
        {
            return;
        }
        
        var tabContent = _services.GetService<DeviceCloningViewModel>();
        if (tabContent == null)
        {
            return;
        }

        // Seeds the cloning tab with the current quick connections; the handler attached below
        // keeps its list in step after that.
        foreach (DriveView dv in QuickConnections)
        {
            tabContent.AvailableDrives.Add(dv);
        }

        _dockLayoutManager.AddTab(tabContent);
        QuickConnections.CollectionChanged += QuickConnections_CollectionChanged;
    }

    [RelayCommand]
    private void IpConfig()
    {
        if (!_dockLayoutManager.CanAddTab(IpConfigViewModel.TabId))
        {
            return;
        }
        
        // Resolved from the container; nothing is added if it cannot be resolved.
        var tabContent = _services.GetService<IpConfigViewModel>();
        
        if (tabContent == null)
        {
            return;
        }
        
        _dockLayoutManager.AddTab(tabContent);
    }

    [RelayCommand]
    private void ParameterTableCompare()
    {
        if (!_dockLayoutManager.CanAddTab(ParameterTableCompareViewModel.TabId))
        {
            return;
        }
        
        // Same pattern as IpConfig: checked against the dock layout, resolved, then added as a
        // tab.
        var tabContent = _services.GetService<ParameterTableCompareViewModel>();
        
        if (tabContent == null)
        {
            return;
        }
        
        _dockLayoutManager.AddTab(tabContent);
    }
    
    private void QuickConnections_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        // Finds the open cloning tab by its id; if it has been closed, nothing happens.
        var deviceCloningTab = _dockLayoutManager.Tabs.FirstOrDefault(item => item.Id == DeviceCloningViewModel.TabId) 
                               as DeviceCloningViewModel;
        
        if (deviceCloningTab != null)
        {
            // Rebuilds the whole list rather than applying the single change, so adds, removes and
            // clears all end in the same state.
            deviceCloningTab.AvailableDrives.Clear();
            foreach (DriveView dv in QuickConnections)
            {
                deviceCloningTab.AvailableDrives.Add(dv);
            }
        }
    }

    private void Close()
    {
        // TidyUp has nothing to release, then the view closer removes this tab.
        TidyUp();
        _viewCloser.Close(this);
    }
}

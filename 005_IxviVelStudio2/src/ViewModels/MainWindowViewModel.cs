using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using FieldBus;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Dock;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using IxviVelStudio2.Views;
using IxviVelStudio2.Windows;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace IxviVelStudio2.ViewModels
{
    public partial class MainWindowViewModel : ObservableObject, IDisposable
    {
        private readonly IDispatcherService _dispatcher;
        private readonly IMessageService _messageService;
        private readonly IServiceProvider _services;
        private readonly IShareService _shareService;
        private readonly IUserSettingsService _userSettings;
        private readonly IIxviVelUpdateService _updateService;
        /// <summary>
        /// Minimum gap enforced by ToggleFullScreen and ToggleOnline before either can run again,
        /// so a held or repeated key gesture acts at most once per half second.
        /// </summary>
        private readonly TimeSpan _keyGestureSpamDelay = TimeSpan.FromSeconds(0.5);
        /// <summary>
        /// Tab id given to the start view. Home adds a tab with this id and
        /// ProjectManager_ProjectOpened closes it by the same id, so both rely on this one value.
        /// </summary>
        private readonly string _homeId = "StartScreen";

        /// <summary>
        /// Makes Dispose idempotent so the update service is disposed at most once.
        /// </summary>
        private bool _isDisposing;
        private static readonly ILogger Log = BelsaBex.Logging.LogFactoryManager.CreateLogger("MainWindowViewModel");

        /// <summary>
        /// Driven by OnShowDriveTreeChanged: 50 while the drive tree is shown, 0 while hidden.
        /// </summary>
        [ObservableProperty] private int _driveTreeWidth;
        [ObservableProperty] private bool _isProjectAvailable;
        [ObservableProperty] private IProjectManager _projectManager;
        [ObservableProperty] private bool _showDriveTree;
        [ObservableProperty] private bool _showLuaDebug;
        /// <summary>
        /// CanExecute source for ToggleFullScreenCommand; cleared for good in safe mode and for
        /// half a second during each toggle.
        /// </summary>
        [ObservableProperty] private bool _canToggleFullScreen = true;
        /// <summary>
        /// CanExecute source for ToggleOnlineCommand; false while a go-online or go-offline call
        /// and the following spam delay are in progress.
        /// </summary>
        [ObservableProperty] private bool _canToggleOnline = true;
        [ObservableProperty] private string _copyright = string.Empty;
        [ObservableProperty] private string _versionInfo = string.Empty;

        public IProgressService ProgressService { get; }
        public IDockLayoutManager DockLayout { get; }

        /// <summary>
        /// Supplied by the view to perform the actual full-screen switch; if it is not set,
        /// ToggleFullScreen still runs its delay but changes nothing on screen.
        /// </summary>
        public Action FullSceenToggle { get; set; }

        /// <summary>
        /// True whenever any project is open, whether or not it has changes.
        /// </summary>
        public bool AskToSaveBeforeClose => ProjectManager.ActiveProject != null;

        public string WelcomeMessage => string.Format(AppStrings.Welcome, BrandStrings.AppName);

        public MainWindowViewModel(IServiceProvider services, IIxviVelUpdateService updateService,
            IProjectManager projectManager, IMessageService messageService, IDispatcherService dispatcher,
            IDockLayoutManager dockLayoutManager, IProgressService progressService, IShareService shareService, IBuildInformation buildInfo, IUserSettingsService userSettings)
        {
            ProgressService = progressService;
            // Four-part version text, for example 2.1.0.15.
            VersionInfo = ApplicationExtensions.GetVersion().ToString(4);
            _services = services;
            _updateService = updateService;
            ProjectManager = projectManager;
            _messageService = messageService;
            _dispatcher = dispatcher;
            _shareService = shareService;
            _userSettings = userSettings;
            DockLayout = dockLayoutManager;
            Copyright = string.Format(BrandStrings.Copyright, buildInfo.BuildDateTime.Year);

            // These handlers keep the drive tree and the start tab in step with whether a project
            // is open.
            ProjectManager.ProjectOpened += ProjectManager_ProjectOpened;
            ProjectManager.ProjectClosed += ProjectManager_ProjectClosed;

            // Runs from the constructor, so background checks begin as soon as this view model is
            // created.
            HandleCommandLineModes();
        }

        public void Dispose()
        {
            if (_isDisposing)
            {
                return;
            }

            _isDisposing = true;

            _updateService.Dispose();
        }

        partial void OnShowDriveTreeChanged(bool value)
        {
            // Keeps the bound width consistent with the visibility flag; setting ShowDriveTree is
            // the only path shown that changes the width.
            DriveTreeWidth = value ? 50 : 0;
        }

        private void HandleCommandLineModes()
        {
            // Safe mode disables full-screen toggling and skips every network check. Dev mode is
            // tested separately, so both modes can apply at once.
            if (CommandLineArgsService.Instance.IsInSafeMode)
            {
                CanToggleFullScreen = false;
            }
            else
            {
                // Fire-and-forget: the task is discarded, which is why CheckForUpdates catches and
                // logs its own exceptions.
                _ = Task.Run(CheckForUpdates);

                // File syncs run only when the user setting asks for them, each kind on its own
                // task so they proceed independently.
                if(_userSettings.GetSyncFilesOnStartUp())
                {
                    _ = Task.Run(CheckForDatabaseSyncUpdatesAsync);
                    _ = Task.Run(CheckForImageSyncUpdatesAsync);
                    _ = Task.Run(CheckForToolSyncUpdatesAsync);
                }
            }

            if (CommandLineArgsService.Instance.IsInDevMode)
            {
                ShowLuaDebug = true;
            }
        }

        private async Task<bool> CheckForDatabaseSyncUpdatesAsync()
        {
            // wait a bit
            await Task.Delay(5_000);

            // Only the database sync passes silent: true; the image and tool syncs are called with
            // no such argument.
            return await _updateService.SyncDatabaseFilesWithServerAsync(silent: true);
        }

        private async Task<bool> CheckForImageSyncUpdatesAsync()
        {
            // wait a bit
            await Task.Delay(5_000);

            return await _updateService.SyncImageFilesWithServerAsync();
        }

        private async Task<bool> CheckForToolSyncUpdatesAsync()
        {
            // wait a bit
            await Task.Delay(5_000);

            return await _updateService.SyncToolFilesWithServerAsync();
        }

        [RelayCommand(CanExecute = nameof(CanToggleFullScreen))]
        private async Task ToggleFullScreen()
        {
            // Repeated here so a call arriving during the delay of an earlier toggle is ignored.
            if (!CanToggleFullScreen)
            {
                return;
            }

            // Sequence: disable, switch, wait 0.5 s, re-enable. A second gesture 0.2 s after the
            // first finds the flag false and returns at once.
            CanToggleFullScreen = false;
            FullSceenToggle?.Invoke();
            await Task.Delay(_keyGestureSpamDelay);
            CanToggleFullScreen = true;
        }

        [RelayCommand]
        private void IpConfig()
        {
            // The tab is added only when the layout allows its id and the container can supply the
            // view model; GetService returns null for an unregistered type.
            if (DockLayout.CanAddTab(IpConfigViewModel.TabId))
            {
                IpConfigViewModel ipConfigViewModel = _services.GetService<IpConfigViewModel>();
                if (ipConfigViewModel != null)
                {
                    DockLayout.AddTab(ipConfigViewModel);
                }
            }
        }

        private async Task CheckForUpdates()
        {
            try
            {
                // Waits 5 s before contacting the server, like the sync checks.
                await Task.Delay(5_000);

                // ConfigureAwait(false) lets the rest continue off the UI thread, which is why the
                // prompt below goes through the dispatcher.
                AvailableVersionOnServer version = await _updateService.GetCurrentServerVersionAsync().ConfigureAwait(false);
                // With no server version there is nothing to compare, so the check ends quietly.
                if (version == null)
                {
                    return;
                }

                if (version.Version.IsUpdateAvailable())
                {
                    Log.LogInformation("New version of {app} was found @ v{version}", BrandStrings.AppName, version.Version);

                    // The question is shown on the UI thread; answering Yes opens the settings tab
                    // through OpenSettings.
                    _dispatcher.Invoke(async () =>
                    {
                        if (await _messageService.ShowYesNoAsync(AppStrings.NewVersionQuestion,
                                AppStrings.UpdateAvailable) == MessageResult.Yes)
                        {
                            OpenSettings();
                        }
                    });
                }
            }
            catch (HttpRequestException)
            {
                // A failed server contact is logged as a plain message, while any other failure
                // below is logged with its exception.
                Log.LogError("Could not contact server to check for updates");
            }
            catch (Exception e)
            {
                Log.LogError(e, "Failed to show toast to user");
            }
        }

        private void ProjectManager_ProjectClosed(object o, EventArgs e)
        {
            // Hides the tree, reopens the start tab on the UI thread, then clears
            // IsProjectAvailable.
            ShowDriveTree = false;
            _dispatcher.Invoke(Home);
            IsProjectAvailable = false;
        }

        private void ProjectManager_ProjectOpened(object o, EventArgs e)
        {
            // The start tab is closed on every open event, but the tree is shown only if a project
            // is actually active afterwards.
            DockLayout.Close(_homeId);
            ShowDriveTree = ProjectManager?.ActiveProject != null;
        }

        [RelayCommand(CanExecute = nameof(CanToggleOnline))]
        private async Task ToggleOnline()
        {
            // With no active project nothing happens; the check comes before the flag is cleared,
            // so there is nothing to restore.
            if (ProjectManager?.ActiveProject == null)
            {
                return;
            }

            if (!CanToggleOnline)
            {
                return;
            }

            // Cleared before the try so the finally block always restores it, even when going
            // online or offline throws; the exception still propagates after the delay.
            CanToggleOnline = false;

            try
            {
                // Any mode other than Online is treated as offline, so the toggle goes online.
                if (ProjectManager.ActiveProject.OnlineMode == OnlineMode.Online)
                {
                    await ProjectManager.ActiveProject.GoOffline("").ConfigureAwait(false);
                }
                else
                {
                    await ProjectManager.ActiveProject.GoOnline("").ConfigureAwait(false);
                }
            }
            finally
            {
                await Task.Delay(_keyGestureSpamDelay).ConfigureAwait(false);
                CanToggleOnline = true;
            }
        }

        [RelayCommand]
        private void ScanForDrives()
        {
            if (ProjectManager == null)
            {
                return;
            }

            // With an open project the project runs its own drive scan; without one, a network
            // scan dialog is shown modally, centred on the main window resolved from the
            // container.
            if (ProjectManager.ActiveProject != null)
            {
                ProjectManager.ActiveProject.ScanForDrives();
            }
            else
            {
                Log.LogTrace("Drive scan selected");
                ScanNetworkWindow window = _services.GetService<ScanNetworkWindow>();

                if (window != null)
                {
                    window.Owner = _services.GetService<MainWindow>();
                    window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    window.ShowDialog();
                }
            }
        }

        [RelayCommand]
        private void Home()
        {
            // GetRequiredService throws if StartViewModel is not registered. The id is set before
            // Initialise and AddTab so the tab can later be found and closed by _homeId.
            if (DockLayout.CanAddTab(_homeId))
            {
                var startViewModel = _services.GetRequiredService<StartViewModel>();
                startViewModel.Id = _homeId;
                startViewModel.Initialise();
                DockLayout.AddTab(startViewModel);
            }
        }

        [RelayCommand]
        private void OpenNews()
        {
            // The news tool exists only when the branding defines an RSS feed; the fixed id rss
            // stops a second copy being added.
            if (!string.IsNullOrEmpty(BrandStrings.RssFeed))
            {
                var id = "rss";

                if (DockLayout.CanAddTool(id))
                {
                    DockLayout.AddTool(new NewsFeed { Id = id });
                }
            }
        }

        [RelayCommand]
        private void OpenLog()
        {
            // LogView is resolved on every call; whether it is the same instance each time depends
            // on its lifetime in the container.
            var logView = _services.GetRequiredService<LogView>();

            if (DockLayout.CanAddTool(logView.Id))
            {
                DockLayout.AddTool(logView);
            }
        }

        [RelayCommand]
        private void OpenLuaDebug()
        {

            // The debug view gets the first drive of the active project, or null when there is no
            // project, no drive list or no drives.
            var luaDebug = new LuaDebugViewModel(_services, ProjectManager?.ActiveProject?.Drives?.FirstOrDefault()?.Drive);
            if (DockLayout.CanAddTool(luaDebug.Id))
            {
                DockLayout.AddTab(luaDebug);
            }
        }

        [RelayCommand]
        private void OpenLogsFolder()
        {
            var logFolderPath = OptiToolDirectories.LogFolderPath;

            try
            {
                // Opens the folder in Explorer; any failure to start the process is only logged.
                Process.Start("explorer.exe", logFolderPath);
            }
            catch
            {
                Log.LogError("Cannot open log folder @ {logFolderPath}", logFolderPath);
            }
        }

        [RelayCommand]
        private async Task ShareToDaysLog()
        {
            var directory = new DirectoryInfo(OptiToolDirectories.LogFolderPath);
            // Only .txt files directly in the log folder are considered, not subfolders.
            var logFiles = directory.GetFiles("*.txt");

            if (logFiles.Length > 0)
            {
                // Picks the file written most recently; with logs last written yesterday and
                // today, today's is shared.
                var recentlyModified = logFiles.OrderByDescending(f => f.LastWriteTime)
                    .First();

                try
                {
                    await _shareService.ShareFileAsync(recentlyModified.FullName);
                }
                catch (Exception e)
                {
                    Log.LogError(e, "Failed to share todays log");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToShareTodayLog,
                        ErrorMessageStrings.Caption_SharingFailed);
                }
            }
            else
            {
                await _messageService.ShowInformationAsync(AppStrings.NoLogsToShare,
                    AppStrings.Caption_CannotShare);
            }
        }

        [RelayCommand]
        private async Task ShareAllLogs()
        {
            var directory = new DirectoryInfo(OptiToolDirectories.LogFolderPath);
            var logFiles = directory.GetFiles("*.txt");

            if (logFiles.Length > 0)
            {
                try
                {
                    // Shares every .txt log in the folder as one batch, with the same error and
                    // empty-folder handling as ShareToDaysLog.
                    await _shareService.ShareFilesAsync(logFiles.Select(f=>f.FullName));
                }
                catch (Exception e)
                {
                    Log.LogError(e, "Failed to share logs");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToShareLogs,
                        ErrorMessageStrings.Caption_SharingFailed);
                }
            }
            else
            {
                await _messageService.ShowInformationAsync(AppStrings.NoLogsToShare,
                    AppStrings.Caption_CannotShare);
            }
        }

        [RelayCommand]
        private void OpenDatabasesFolder()
        {
            var logFolderPath = OptiToolDirectories.DatabasePath;

            try
            {
                // Same approach as OpenLogsFolder, pointed at the database folder.
                Process.Start("explorer.exe", logFolderPath);
            }
            catch
            {
                Log.LogError("Cannot open databases folder @ {logFolderPath}", logFolderPath);
            }
        }

        [RelayCommand]
        private Task CloseCurrentProject()
        {
            return CloseProjectViewsAsync();
        }

        [RelayCommand]
        private void OpenSettings()
        {
            var viewModel = _services.GetRequiredService<SettingsViewModel>();
            // Added without a CanAddTab check, unlike the other tab commands.
            DockLayout.AddTab(viewModel);
        }

        [RelayCommand]
        private void Exit()
        {
            // Closes the main window resolved from the container, the same way the window itself
            // is closed.
            var mainWindow = _services.GetRequiredService<MainWindow>();
            mainWindow.Close();
        }

        public Task<bool> CloseProjectViewsAsync()
        {
            // Passes through the project manager's close result; the null-conditional yields null
            // when there is no project manager.
            return ProjectManager?.CloseAsync();
        }

        internal async Task OpenFile(string openFilePath)
        {
            // These two flags let the finally block undo only a project this call created, so a
            // project that was already open survives a failed load.
            var wasProjectCreated = false;
            var wasError = false;

            try
            {
                try
                {
                    if (ProjectManager?.ActiveProject == null)
                    {
                        ProjectManager?.CreateEmptyProject();
                        wasProjectCreated = true;
                    }

                    // The file is added to the active project, whether it existed before or was
                    // just created above.
                    await ProjectManager?.ActiveProject?.AddFileToProjectAsync(openFilePath);
                }
                catch (BelsaBex.FileUtilities.Exceptions.InvalidFileException e)
                {
                    Log.LogError(e, "Failed to load file (invalid operation)");
                    await _messageService.ShowErrorAsync(
                        string.Format(ErrorMessageStrings.InvalidFile, BrandStrings.AppName),
                        ErrorMessageStrings.Caption_InvalidFile);
                    wasError = true;
                    return;
                }
                catch (InvalidOperationException e)
                {
                    Log.LogError(e, "Failed to load file (invalid operation)");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.CloseOtherProject,
                        ErrorMessageStrings.Caption_ProjectError);
                    wasError = true;
                    return;
                }
                catch (UnknownDriveException)
                {
                    await _messageService.ShowErrorAsync(
                        string.Format(ErrorMessageStrings.UnknownDrive, BrandStrings.AppName),
                        ErrorMessageStrings.Caption_UnknownDrive);
                    wasError = true;
                    return;
                }
                catch (FileLoadException e)
                {
                    Log.LogError(e, "Failed to load file. Not valid for this application");
                    await _messageService.ShowErrorAsync(
                        string.Format(ErrorMessageStrings.CannotOpenFileInIxviVel, BrandStrings.AppName),
                        ErrorMessageStrings.Caption_ProjectError);
                    wasError = true;
                    return;
                }
                catch (Exception e)
                {
                    Log.LogError(e, "Failed to load file");
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.LoadingFileError,
                        AppStrings.ErrorCaption);
                    wasError = true;
                }
            }
            finally
            {
                // Example: with no project open, adding an invalid file sets both flags, so the
                // empty project made for it is closed again.
                if (wasError && wasProjectCreated)
                    await CloseCurrentProject();
            }
        }
    }
}

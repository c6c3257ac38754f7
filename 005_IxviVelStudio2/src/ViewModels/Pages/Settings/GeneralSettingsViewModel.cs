/*
 * Backs the general settings page: it loads stored preferences, scans for FTDI devices, fills the
 * localized option lists, and starts an update check and a file sync without awaiting either. Both
 * of those tasks, and the installer download, read their token from one shared cancellation
 * source. Progress reports from the update service arrive through Progress handlers, which go
 * through the dispatcher to set the bound progress properties. Generated property-change hooks
 * write selections back to the settings service and apply them at once. A culture change re-runs
 * UpdateText so that the displayed strings follow the language.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Services;
using Serilog.Events;
using Wpf.Ui;
using Wpf.Ui.Appearance;
using Wpf.Ui.Controls;
using BelsaBex.Communications;
using BelsaBex.FTDI;
using IxviVelStudio2.Models;
using IxviVelStudio2.Resources;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Resources.Branding;
using Serilog.Core;
using IxviVelStudio2.Win32;
using System.Collections.ObjectModel;
using BelsaBex.Logging;
using BelsaBex.Ots.Services;
namespace IxviVelStudio2.ViewModels.Pages.Settings;

public partial class GeneralSettingsViewModel : ObservableObject
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(GeneralSettingsViewModel));
    private readonly IBranding _branding;
    private readonly IConnectionHistoryService _connectionHistoryService;
    private readonly CancellationTokenSource _cts;
    private readonly IDispatcherService _dispatcher;

    private readonly LoggingLevelSwitch _loggingLevelSwitch;
    private readonly IMessageService _messenger;
    private readonly INavigationService _navigationService;
    private readonly IRecentFilesService _recentFiles;
    private readonly IUserSettingsService _settings;
    private readonly IIxviVelUpdateService _updater;
    [ObservableProperty] private ImageSource _adminSheild;
    [ObservableProperty] private int _appDownloadCurrent;
    /// <summary>
    /// Starts at 1 so the bound progress range is not empty until the first download report
    /// replaces it.
    /// </summary>
    [ObservableProperty] private int _appDownloadMaximum = 1;
    [ObservableProperty] private int _appDownloadMinimum;

    /// <summary>
    /// Stays null until a server check returns a version. UpdateAsync does nothing while it is
    /// null.
    /// </summary>
    private AvailableVersionOnServer _availableVersion;
    [ObservableProperty] private string _appDownloadStatus = AppStrings.CheckingForUpdates;
    [ObservableProperty] private string _changeNotesUrl = string.Empty;
    [ObservableProperty] private bool _checkSyncOnStartUp;
    [ObservableProperty] private string _currentVersion = string.Empty;
    [ObservableProperty] private int _fileSyncCurrent;
    [ObservableProperty] private bool _fileSyncIsIndeterminate;
    [ObservableProperty] private int _fileSyncMaximum = 1;
    [ObservableProperty] private int _fileSyncMinimum;
    [ObservableProperty] private string _fileSyncStatus;
    [ObservableProperty] private bool _isCheckingForFileUpdates;
    [ObservableProperty] private bool _isCheckingForUpdates;
    [ObservableProperty] private bool _isUpdateAvailable;
    [ObservableProperty] private bool _isUpdating;
    [ObservableProperty] private FtdiDevice? _selectedDevice;
    [ObservableProperty] private FtdiDeviceWrapper? _selectedDeviceWrapper;
    [ObservableProperty] private string? _selectedLanguage;
    [ObservableProperty] private string _selectedLoggingLevel = string.Empty;
    [ObservableProperty] private string _selectedTheme = string.Empty;
    [ObservableProperty] private string _serverVersion = string.Empty;

    public GeneralSettingsViewModel(IIxviVelUpdateService updater, IDispatcherService dispatcher, IMessageService messenger, IBranding branding, IUserSettingsService settings, INavigationService navigationService, LoggingLevelSwitch loggingLevelSwitch, IWin32 win32, IConnectionHistoryService connectionHistoryService, IRecentFilesService recentFiles)
    {
        _updater = updater;
        _dispatcher = dispatcher;
        _messenger = messenger;
        _settings = settings;
        // _settings is assigned on the previous line, so the generated change hook can already
        // read it. The value matches the stored one, so the hook writes nothing back.
        CheckSyncOnStartUp = _settings.GetSyncFilesOnStartUp();
        _navigationService = navigationService;
        _loggingLevelSwitch = loggingLevelSwitch;
        _connectionHistoryService = connectionHistoryService;
        _recentFiles = recentFiles;
        _branding = branding;
        Languages = new ObservableCollection<string>(TranslationSource.Instance.SupportedLanguages);
        // This assignment runs OnSelectedLanguageChanged, which passes the current native name to
        // SetLanguage. The CultureChanged handler is attached only at the end of the constructor.
        SelectedLanguage = TranslationSource.Instance.SelectedNativeName;
        InitializeUsbFtdiDevices();
        AdminSheild = win32.GetAdminShield();
        // Replaces the stepper's initial value with the count the recent-files service currently
        // keeps.
        MaxFileCountHistory.Value = recentFiles.MaxNumberOfSavedFiles;
        ApplicationDownloadProgress = new Progress<ProgressModel>(ApplicationDownloadProgressHandler);
        FileSyncProgress = new Progress<ProgressModel>(FileSyncProgressHandler);
        // Must exist before the two calls below, because both read _cts.Token when they start.
        _cts = new CancellationTokenSource();
        // On this first call SelectedTheme and SelectedLoggingLevel change from empty strings.
        // Their hooks therefore return early and do not rewrite settings or reapply the theme
        // during startup.
        UpdateText();
        // Not awaited. Each task runs synchronously up to its first await, then finishes in the
        // background, and catches its own exceptions.
        CheckForUpdatesAsync();
        SyncFilesWithServerAsync();
        TranslationSource.Instance.CultureChanged += Instance_CultureChanged;
    }

    public DoubleStepperControlModel MaxFileCountHistory { get; } = new DoubleStepperControlModel(5, 1, 0, 120, 0);
    public ObservableCollection<string> Languages { get; }
    public ObservableCollection<string> AvailableLoggingLevels { get; } = new();
    public ObservableCollection<FtdiDevice> UsbFtdiDevices { get; private set; } = new();
    public Progress<ProgressModel> ApplicationDownloadProgress { get; }
    public Progress<ProgressModel> FileSyncProgress { get; }
    public ObservableCollection<string> Themes { get; } = new();
    public bool SupportsChangeNotes => _branding.SupportsChangeNotes;

    private void InitializeUsbFtdiDevices()
    {
        try
        {
            // If the scan throws, the device list is still replaced with an empty collection, so
            // the page shows no devices instead of failing. NotSupportedException is logged as a
            // missing driver.
            var list = FtdiDeviceWrapper.Scan();
            UsbFtdiDevices = new ObservableCollection<FtdiDevice>(list);
        }
        catch (Exception ex)
        {
            if (ex is NotSupportedException)
            {
                Log.LogError("FTDI driver is not installed");
            }
            else
            {
                Log.LogError(ex, "There was an error using the FTDI driver");
            }

            UsbFtdiDevices = new ObservableCollection<FtdiDevice>();
        }
    }

    private void FileSyncProgressHandler(ProgressModel model)
    {
        // Going through the dispatcher keeps the bound properties updated on the UI thread,
        // whatever thread delivers the progress callback.
        _dispatcher.Invoke(() =>
        {
            FileSyncMinimum = model.Minimum;
            FileSyncCurrent = model.Current;
            FileSyncMaximum = model.Maximum;
            FileSyncIsIndeterminate = model.IsIndeterminate;
            if (model.IsFinished)
            {
                FileSyncStatus = AppStrings.FilesSyncedToServer;
            }
            else
            {
                // When the model is not finished, the status shows the stage counters. For
                // example, CurrentStage 2 and NumberOfStages 5 are formatted into the
                // FirmwareStageReport text.
                FileSyncStatus = string.Format(AppStrings.FirmwareStageReport, model.CurrentStage,
                    model.NumberOfStages);
            }
        });
    }

    private void Instance_CultureChanged(object? sender, EventArgs e)
    {
        UpdateText();
    }

    private void ApplicationDownloadProgressHandler(ProgressModel model)
    {
        _dispatcher.Invoke(() =>
        {
            AppDownloadMinimum = model.Minimum;
            AppDownloadCurrent = model.Current;
            AppDownloadMaximum = model.Maximum;
        });
    }

    /// <summary>
    /// Rebuilds every culture-dependent string. The selected theme and log level are re-derived
    /// from stored settings because the old-language strings no longer match the new lists. On a
    /// language change both old and new values are non-empty, so the hooks store and apply the same
    /// theme and level again.
    /// </summary>
    private void UpdateText()
    {
        Themes.Clear();
        Themes.Add(AppStrings.Theme_Light);
        Themes.Add(AppStrings.Theme_Dark);
        AvailableLoggingLevels.Clear();
        AvailableLoggingLevels.Add(AppStrings.Logging_Info);
        AvailableLoggingLevels.Add(AppStrings.Logging_Verbose);
        CurrentVersion = string.Format(AppStrings.CurrentVersion, ApplicationExtensions.GetVersion().ToString());
        SelectedTheme = _settings.GetTheme() == ApplicationTheme.Light
            ? AppStrings.Theme_Light
            : AppStrings.Theme_Dark;
        SelectedLoggingLevel = _settings.GetLogLevel() == LogEventLevel.Verbose
            ? AppStrings.Logging_Verbose
            : AppStrings.Logging_Info;
        // Reflects whatever IsUpdateAvailable holds at the moment the text is rebuilt.
        AppDownloadStatus = IsUpdateAvailable ? AppStrings.ThereIsAnUpdate : AppStrings.YouAreOnLatestVersion;
    }

    [RelayCommand]
    private async Task CheckForUpdatesAsync()
    {
        IsCheckingForUpdates = true;
        try
        {
            // A null result leaves the version display unchanged. Because of
            // ConfigureAwait(false), the rest of this method may continue on a pool thread.
            _availableVersion = await _updater.GetCurrentServerVersionAsync(_cts.Token)
                .ConfigureAwait(false);
            if (_availableVersion != null)
            {
                SetupGuiWithUpdateInfo();
            }
        }
        catch (TaskCanceledException)
        {
            Log.LogWarning("Update task cancelled");
        }
        catch (OperationCanceledException)
        {
            Log.LogWarning("Update operation cancelled");
        }
        catch (HttpRequestException ex)
        {
            Log.LogError(ex, "Could not contact server to check for updates");
            AppDownloadStatus = ErrorMessageStrings.FailedToCheckForUpdates;
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Could not check for updates");
            AppDownloadStatus = ErrorMessageStrings.FailedToCheckForUpdates;
        }
        finally
        {
            IsCheckingForUpdates = false;
        }
    }

    [RelayCommand]
    private async Task SyncFilesWithServerAsync()
    {
        try
        {
            IsCheckingForFileUpdates = true;
            // The database sync reports to the file-sync progress bar and, by these flags, deletes
            // entries missing on either side. The image and tool syncs run after it with no
            // progress reporting. A failure in any step skips the steps after it.
            await _updater.SyncDatabaseFilesWithServerAsync(FileSyncProgress, deleteMissingInDatabase: true,
                deleteMissingInUpdate: true, _cts.Token).ConfigureAwait(false);
            await _updater.SyncImageFilesWithServerAsync(null, _cts.Token);
            await _updater.SyncToolFilesWithServerAsync(null, _cts.Token);
        }
        catch (TaskCanceledException)
        {
            Log.LogWarning("Sync task cancelled");
        }
        catch (OperationCanceledException)
        {
            Log.LogWarning("Sync operation cancelled");
        }
        catch (HttpRequestException ex)
        {
            Log.LogError(ex, "Could not contact server to Sync");
            // A sync failure is shown in the same status line as the application update check.
            AppDownloadStatus = ErrorMessageStrings.FailedToCheckForUpdates;
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Could not check Sync");
            AppDownloadStatus = ErrorMessageStrings.FailedToCheckForUpdates;
        }
        finally
        {
            IsCheckingForFileUpdates = false;
        }
    }

    private void SetupGuiWithUpdateInfo()
    {
        ServerVersion = _availableVersion.Version.ToString(4);
        IsUpdateAvailable = ApplicationExtensions.IsUpdateAvailable(_availableVersion.Version);
        if (SupportsChangeNotes)
        {
            // An empty URL keeps the previous ChangeNotesUrl. If none was ever set,
            // OpenChangeNotes returns without doing anything.
            if (!string.IsNullOrEmpty(_availableVersion.ChangeNotesUrl))
            {
                Log.LogDebug("Change URL is {changeNotesUrl}", _availableVersion.ChangeNotesUrl);
                ChangeNotesUrl = _availableVersion.ChangeNotesUrl;
            }
            else
            {
                Log.LogInformation("Change URL is empty");
            }
        }

        AppDownloadStatus = IsUpdateAvailable ? AppStrings.ThereIsAnUpdate : AppStrings.YouAreOnLatestVersion;
    }

    [RelayCommand]
    private async Task UpdateAsync()
    {
        if (_availableVersion == null)
        {
            return;
        }

        try
        {
            IsUpdating = true;
            var downloadFileName =
                await _updater.DownloadIxviVelInstallerAsync(_availableVersion, ApplicationDownloadProgress,
                _cts.Token).ConfigureAwait(false);
            // An empty file name ends the update quietly, and the outer finally still clears
            // IsUpdating.
            if (string.IsNullOrWhiteSpace(downloadFileName))
            {
                return;
            }

            var installer = new Process();
            try
            {
                // The installer log is named after the downloaded file in the log folder. For
                // example, "setup.exe" produces "setup.exe.log", passed as /LOG="<path>".
                var logPath = Path.Combine(OptiToolDirectories.LogFolderPath, Path.GetFileName(downloadFileName) + ".log");
                installer.StartInfo.FileName = downloadFileName;
                installer.StartInfo.Arguments = $"/LOG=\"{logPath}\"";
                if (installer.Start())
                {
                    // The app shuts down only if Start reports that a new process began. The call
                    // goes through the dispatcher because the code may be off the UI thread after
                    // the earlier ConfigureAwait(false).
                    await _dispatcher.InvokeAsync(Application.Current.Shutdown).ConfigureAwait(continueOnCapturedContext: true);
                }
            }
            finally
            {
                // Dispose releases only this Process object's resources. The started installer
                // keeps running.
                installer?.Dispose();
            }
        }
        catch (TaskCanceledException)
        {
            Log.LogWarning("Download task cancelled");
        }
        catch (OperationCanceledException)
        {
            Log.LogWarning("Download operation cancelled");
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to download installer");
            // The error dialog is raised on the UI thread. Its returned task is not awaited.
            await _dispatcher.InvokeAsync(() =>
            {
                _messenger.ShowErrorAsync(ErrorMessageStrings.FailedToDownloadInstaller, AppStrings.ErrorCaption);
            }).ConfigureAwait(false);
        }
        finally
        {
            IsUpdating = false;
        }
    }

    [RelayCommand]
    private void SetLatencyTimerToOne()
    {
        // Does nothing when no device wrapper has been created. The same applies to the value-16
        // command below.
        SelectedDeviceWrapper?.SetLatencyViaRegistry(1);
    }

    [RelayCommand]
    private void SetLatencyTimerToSixteen()
    {
        SelectedDeviceWrapper?.SetLatencyViaRegistry(16);
    }

    [RelayCommand]
    private void OpenChangeNotes()
    {
        if (string.IsNullOrWhiteSpace(ChangeNotesUrl))
        {
            return;
        }

        _dispatcher.Invoke(delegate
        {
            // UseShellExecute lets the shell open the URL with its default handler instead of
            // treating it as an executable path.
            ProcessStartInfo processStartInfo = new ProcessStartInfo
            {
                FileName = ChangeNotesUrl,
                UseShellExecute = true
            };
            Process.Start(processStartInfo);
        });
    }

    [RelayCommand]
    private void ClearConnectionHistory()
    {
        // Save follows Clear so that the emptied history is persisted, not only cleared in memory.
        _connectionHistoryService.Clear();
        _connectionHistoryService.Save();
    }

    [RelayCommand]
    private void SetNewFileHistoryCount()
    {
        // The cast truncates the stepper's double value. The message tells the user the new limit
        // applies only after a restart.
        _recentFiles.MaxNumberOfSavedFiles = (int)MaxFileCountHistory.Value;
        _messenger.ShowInformationAsync(AppStrings.NewSettingsWillApplyAfterRestart, AppStrings.Information);
    }

    partial void OnCheckSyncOnStartUpChanged(bool value)
    {
        // Skips the write when the value already matches storage, as happens with the
        // constructor's initial assignment.
        if (value != _settings.GetSyncFilesOnStartUp())
        {
            _settings.SetSyncFilesOnStartUp(value);
        }
    }

    partial void OnSelectedDeviceChanged(FtdiDevice? value)
    {
        if (value == null)
        {
            return;
        }

        try
        {
            // The wrapper is replaced only on success. After a failure, or a null selection, the
            // previous wrapper stays, so the latency commands still act on the last device that
            // opened.
            SelectedDeviceWrapper = new FtdiDeviceWrapper(value.Value);
        }
        catch (FT_EXCEPTION)
        {
            _messenger.ShowErrorAsync(ErrorMessageStrings.FtdiReadError, AppStrings.ErrorCaption);
        }
        catch (NotSupportedException)
        {
            Log.LogError("FTDI driver is not available");
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "An unknown error occured");
        }
    }

    partial void OnSelectedLanguageChanged(string? value)
    {
        if (value != null)
        {
            TranslationSource.Instance.SetLanguage(value);
        }
    }

    partial void OnSelectedLoggingLevelChanged(string oldValue, string newValue)
    {
        // An empty old or new value means the lists are being populated, so the stored level is
        // neither rewritten nor reapplied.
        if (string.IsNullOrEmpty(oldValue) || string.IsNullOrEmpty(newValue))
        {
            return;
        }

        // Any string other than the verbose label maps to Information. The level is both stored
        // and applied at once through the live logging switch.
        LogEventLevel logLevel = newValue == AppStrings.Logging_Verbose ? LogEventLevel.Verbose : LogEventLevel.Information;
        _settings.SetLogLevel(logLevel);
        _loggingLevelSwitch.MinimumLevel = logLevel;
    }

    partial void OnSelectedThemeChanged(string oldValue, string newValue)
    {
        if (string.IsNullOrEmpty(oldValue) || string.IsNullOrEmpty(newValue))
        {
            return;
        }

        // Any string other than the light label maps to Dark. The theme is stored and then applied
        // immediately to the running application.
        ApplicationTheme theme = newValue == AppStrings.Theme_Light ? ApplicationTheme.Light : ApplicationTheme.Dark;
        _settings.SetTheme(theme);
        ApplicationThemeManager.Apply(theme, WindowBackdropType.Mica, false);
    }
}

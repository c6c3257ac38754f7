/*
 * Runs an automatic firmware search for one drive and routes the user to the next page. It picks a
 * firmware folder by drive generation and asks the drive for candidate files, reporting progress
 * and allowing cancellation. It keeps the highest-version file of each of the input/output, power
 * and encoder kinds, then opens the update summary page or a finished page with a status. Drive
 * must be set before the command runs. Progress reports are copied into bindable properties on the
 * dispatcher, and the Cancel command and the search share one token source field.
 */
using System.IO;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Firmware;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Extensions;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using Wpf.Ui;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;

/// <summary>
/// View for automatic update file selection.
/// </summary>
public partial class AutoFileSelectionViewModel : ObservableObject
{
    #region Construction/Destruction

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="navigationService"></param>
    /// <param name="services"></param>
    /// <param name="dispatcher"></param>
    /// <param name="messageService"></param>
    public AutoFileSelectionViewModel(INavigationService navigationService, IServiceProvider services,
        IDispatcherService dispatcher, IMessageService messageService)
    {
        _navigationService = navigationService;
        _services = services;
        _messageService = messageService;
        _dispatcher = dispatcher;
        // The token source is replaced at the start of an update after a cancel, and Cancel
        // signals it.
        _cts = new CancellationTokenSource();
        // Created once, so every search reports through the same UpdateProgress handler.
        Progress = new Progress<ProgressModel>(UpdateProgress);
        ResetProgressState();
    }

    /// <summary>
    /// Runs at construction and again before each search, so a second search starts from zero
    /// instead of showing the previous run's numbers and text.
    /// </summary>
    private void ResetProgressState()
    {
        Minimum = 0;
        Current = 0;
        Maximum = 0;
        IsProgressVisible = true;
        IsIndeterminate = false;
        ProgressPercentage = 0;
        ProgressInfo = string.Empty;
    }
    #endregion
    #region Public Properties

    private Progress<ProgressModel> Progress { get; }

    /// <summary>
    /// Gets/sets the drive being updated.
    /// </summary>
    public IDrive? Drive { get; set; }

    #endregion

    #region Presentation

    /// <summary>
    /// Automatically detects an update and progresses to the final update summary page if
    /// one is found. Otherwise it navigates to the update
    /// unavailable page.
    /// </summary>
    [RelayCommand]
    private async Task AutomaticUpdate()
    {
        if (Drive == null)
        {
            throw new InvalidOperationException("Must have a drive to update");
        }

        ResetProgressState();

        // A cancelled source stays cancelled, and reusing it would stop the new search at once. A
        // source that was never cancelled is kept.
        if (_cts is null || _cts.IsCancellationRequested)
        {
            _cts = new CancellationTokenSource();
        }

        string pathToFirmwares;

        // Only generations 2 and 3 have a firmware folder. Any other generation throws here,
        // before the wait cursor and outside the try block, so the exception reaches the command's
        // caller and no finished page is shown.
        switch (Drive.Generation)
        {
            case 2:
                pathToFirmwares = OptiToolDirectories.Gen2DriveFirmware;
                break;
            case 3:
                pathToFirmwares = OptiToolDirectories.Gen3DriveFirmware;
                break;
            default:
                throw new NotSupportedException("Unsupported drive generation");
        }
        
        // The wait cursor is disposed when the method leaves by any path, including a return or an
        // exception.
        using var _ = new OverrideCursor(Cursors.Wait);
        
        try
        {
            // Because of ConfigureAwait(false), the code after this await may run off the UI
            // thread. That is why each page change below goes through the dispatcher.
            FirmwareFileInformation[] foundFirmwares =
                await (Drive.GetUpdateCandidatesAsync(pathToFirmwares, Progress, _cts.Token)).ConfigureAwait(false);
 
            if (foundFirmwares.Length == 0)
            {
                HandleNoUpdatesFound();
                return;
            }

            // These filters are deferred and are each enumerated once by ChooseFirmwareFile. Files
            // of any other type are dropped.
            IEnumerable<FirmwareFileInformation> ioFirmwares
                = foundFirmwares.Where(f => f.FileType == FirmwareFileType.InputOutput);

            IEnumerable<FirmwareFileInformation> powerFirmwares
                = foundFirmwares.Where(f => f.FileType == FirmwareFileType.Power);

            IEnumerable<FirmwareFileInformation> encoderFirmwares
                = foundFirmwares.Where(f => f.FileType == FirmwareFileType.Encoder);

            // Each result may be null when no file of that kind exists. For example, a folder
            // holding only an input/output file gives null power and encoder firmware.
            FirmwareFileInformation? selectedIo = ChooseFirmwareFile(ioFirmwares);
            FirmwareFileInformation? selectedPower = ChooseFirmwareFile(powerFirmwares);
            FirmwareFileInformation? selectedEncoder = ChooseFirmwareFile(encoderFirmwares);

            _dispatcher.Invoke(() =>
            {
                var summary = _services.GetRequiredService<UpdateSummary>();
                summary.AttachDrive(Drive);
                summary.ViewModel.IoFirmware = selectedIo;
                summary.ViewModel.PowerFirmware = selectedPower;
                summary.ViewModel.EncoderFirmware = selectedEncoder;
                // Going back is disabled on the summary page reached from here.
                summary.ViewModel.CanGoBack = false;
                _navigationService.Navigate(summary.GetType());
            });
        }
        catch (Exception e)
        {
            // A missing firmware folder gets its own status and is not logged. Any other exception
            // is logged and shown with the generic could-not-update status.
            if (e is DirectoryNotFoundException)
            {
                _dispatcher.Invoke(() =>
                {
                    var finished = _services.GetRequiredService<Finished>();
                    finished.AttachDrive(Drive);
                    finished.ViewModel.IsError = true;
                    finished.ViewModel.Status = ErrorMessageStrings.Prog_FirmwareFolderDoesNotExist;
                    _navigationService.Navigate(finished.GetType());
                });
                return;
            }

            Log.LogError(e, "Could not find update");
            
            _dispatcher.Invoke(() =>
            {
                var finished = _services.GetRequiredService<Finished>();
                finished.AttachDrive(Drive);
                finished.ViewModel.IsError = true;
                finished.ViewModel.Status = ErrorMessageStrings.Prog_CouldNotUpdate;
                _navigationService.Navigate(finished.GetType());
            });
        }
    }

    /// <summary>
    /// Called for each progress report. It copies the report's fields on the dispatcher, and the
    /// progress bar is hidden once the report says it is finished. ProgressInfo is formatted from
    /// the Current and Maximum values just assigned; for a report of 3 out of 10 it receives 3 and
    /// 10.
    /// </summary>
    private void UpdateProgress(ProgressModel model)
    {
        _dispatcher.Invoke(() =>
        {
            Minimum = model.Minimum;
            Current = model.Current;
            Maximum = model.Maximum;
            IsProgressVisible = !model.IsFinished;
            IsIndeterminate = model.IsIndeterminate;
            ProgressPercentage = model.Percentage;
            ProgressInfo = string.Format(AppStrings.FileProgress, Current, Maximum);
        }); 
        
        System.Windows.Application.Current.DoEvents();
    }
    
    /// <summary>
    /// Finding no candidates is not treated as an error. The finished page shows the
    /// update-unavailable status with IsError false.
    /// </summary>
    private void HandleNoUpdatesFound()
    {
        _dispatcher.Invoke(() =>
        {
            var finished = _services.GetRequiredService<Finished>();
            finished.AttachDrive(Drive);
            finished.ViewModel.IsError = false;
            finished.ViewModel.Status = AppStrings.UpdateUnavailable;
            _navigationService.Navigate(finished.GetType());
        });
    }

    /// <summary>
    /// This returns null for an empty sequence. Otherwise it keeps the file with the largest
    /// VersionNumber, and on equal versions the earlier file stays. For versions 1, 3, 3, the first
    /// file with version 3 is returned.
    /// </summary>
    private FirmwareFileInformation? ChooseFirmwareFile(IEnumerable<FirmwareFileInformation> foundFirmwares)
    {
        FirmwareFileInformation? currentFirmware = null;

        foreach (FirmwareFileInformation foundFirmware in foundFirmwares)
        {
            if (currentFirmware is null)
            {
                currentFirmware = foundFirmware;
            }
            else if (currentFirmware.VersionNumber < foundFirmware.VersionNumber)
            {
                currentFirmware = foundFirmware;
            }
        }

        return currentFirmware;
    }

    #endregion

    #region Observable Properties

    [ObservableProperty]
    private int _current = 0;
    [ObservableProperty]
    private bool _isIndeterminate;
    [ObservableProperty]
    private bool _isProgressVisible;
    [ObservableProperty]
    private int _maximum = 1;
    [ObservableProperty]
    private int _minimum = 0;
    [ObservableProperty]
    private string _progressInfo = string.Empty;
    [ObservableProperty]
    private double _progressPercentage;
    #endregion

    #region Relay Commands

    /// <summary>
    /// Cancels the search for firmware.
    /// </summary>
    [RelayCommand]
    private void Cancel()
    {
        // Calling this with no search running still cancels the source. The next AutomaticUpdate
        // sees the cancelled source and replaces it.
        _cts?.Cancel();
    }
    #endregion

    #region Private Members

    private readonly IDispatcherService _dispatcher;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Not readonly, because AutomaticUpdate swaps in a new source after a cancel.
    /// </summary>
    private CancellationTokenSource? _cts;
    private readonly INavigationService _navigationService;
    private readonly IServiceProvider _services;
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<AutoFileSelectionViewModel>();
    #endregion
}

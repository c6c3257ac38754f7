/*
 * Drives a tab that copies the settings of a source onto a target drive. The source is a drive
 * picked from scanned drives or a drive loaded from a parameter file. The target is a picked
 * drive, or a drive looked up on a serial port at an address from a stepper. StartTransfer checks
 * that source and target are compatible, then reads a live source if it has not been read yet. It
 * can override the address and name, runs the clone, and lists any parameters that did not match.
 * A shared read flag and stage counters link these steps, and each progress report passes through
 * Progress_ProgressChanged. Property-change hooks re-evaluate whether the transfer command is
 * enabled.
 */
using System.Collections;
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using BelsaBex.Ots.Parameters;
using BelsaBex.Ots.Extensions;
using Microsoft.Extensions.Logging;
using DriveNotFoundException = BelsaBex.Ots.Devices.DriveNotFoundException;

namespace IxviVelStudio2.ViewModels;

using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using Extensions;
using Microsoft.Extensions.DependencyInjection;
using Models;
using Project;
using Resources.Strings;

public partial class DeviceCloningViewModel : ObservableObject, ITabItem
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(DeviceCloningViewModel));
    private readonly IDiscoveryService _discoveryService;
    private readonly IFileService _fileService;
    private readonly IDispatcherService _dispatcherService;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Built as a Progress&lt;T&gt; in the constructor, so reports are posted to the
    /// synchronization context captured there. That still holds when the awaiting code has moved
    /// off it through ConfigureAwait(false).
    /// </summary>
    private readonly IProgress<ProgressModel> _progress;
    private readonly Services.IProgressService _progressService;
    private readonly IDriveProjectFactory _projectFactory;
    private readonly IServiceProvider _services;
    private readonly Services.IViewCloser _viewCloser;

    /// <summary>
    /// Raised together with Source through the NotifyPropertyChangedFor attributes on _source, so
    /// bindings refresh whenever the source kind changes.
    /// </summary>
    public bool SourceCanBeReadFrom => Source == CloneSource.Drive;

    [ObservableProperty] 
    private bool _allowUserToChangeDriveBeingClonedFrom = true;

    /// <summary>
    /// Created on first access of CloseCommand and reused after that.
    /// </summary>
    private RelayCommand? _closeCommand;
    /// <summary>
    /// Stage counters are set only by StartTransfer and copied into every progress report. The
    /// finally block of StartTransfer puts both back to 0.
    /// </summary>
    private int _currentStage;
    private int _numberOfStages;

    [ObservableProperty] 
    private IDriveView? _driveCloningFrom;
    
    [ObservableProperty] 
    private IDriveView? _driveCloningTo;
    
    /// <summary>
    /// Cleared whenever a new source drive is chosen and set only after a full read succeeds.
    /// SaveSourceDriveToFile and StartTransfer use it to avoid reading the same drive twice.
    /// </summary>
    private bool _hasDriveCloningFromBeenRead = false;
    
    [ObservableProperty] 
    private string _driveFilePathCloningFrom = string.Empty;
    
    [ObservableProperty] 
    private bool _isGuiEnabled = true;

    [ObservableProperty]
    private string _newName = string.Empty;
    
    [ObservableProperty]
    private IDriveView? _selectedDrive;
    
    /// <summary>
    /// Holds the view's multi-selection as an untyped list. The default-value commands cast each
    /// item to Parameter.
    /// </summary>
    [ObservableProperty] 
    private IList? _selectedParametersNotWrittenTo;
    
    [ObservableProperty]
    private SerialPortInformation? _selectedSerialPort;

    [ObservableProperty] 
    private bool _showTargetSerialPort;
    
    [ObservableProperty] 
    private bool _showTargetDrive = true;
    
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SourceColour))]
    [NotifyPropertyChangedFor(nameof(SourceText))]
    [NotifyPropertyChangedFor(nameof(SourceCanBeReadFrom))]
    private CloneSource _source;
    
    /// <summary>
    /// Replaced in SetDriveToCloneFrom with one seeded from the chosen drive's current slave id and
    /// the maximum of its Address parameter.
    /// </summary>
    [ObservableProperty] 
    private IStepperControlModel _sourceAddressStepperControlModel;

    [ObservableProperty] 
    private bool _takeDriveAddress = true;

    [ObservableProperty] 
    private bool _takeDriveName = true;

    [ObservableProperty]
    private CloneTarget _target;
    
    /// <summary>
    /// Read back as a string and parsed to an int in StartTransfer to address the serial-port
    /// target.
    /// </summary>
    [ObservableProperty] 
    private IStepperControlModel _targetAddressStepperControlModel;
    
    [ObservableProperty] 
    private Visibility _parametersNotWrittenToVisibility = Visibility.Collapsed;

    [ObservableProperty]
    private bool _isComparingToUserDefault;

    public ObservableCollection<CloneTarget> Targets { get; } =
    [
        CloneTarget.Drive,
        CloneTarget.SerialPort
    ];

    public ObservableCollection<SerialPortInformation> SerialPorts { get; } = [];

    public ObservableCollection<IDriveView> AvailableDrives { get; } = [];

    public ObservableCollection<IParameter> ParametersNotWrittenTo { get; } = [];

    public string FilePath { get; } = string.Empty;

    public OnlineMode OnlineMode { get; } = OnlineMode.Wait;

    /// <summary>
    /// Stores the services, creates the progress reporter and the default steppers, and links the
    /// not-written list to its visibility. It then fills the serial port list, so the tab opens
    /// with ports already listed.
    /// </summary>
    public DeviceCloningViewModel(IServiceProvider services, Services.IViewCloser viewCloser, Services.IProgressService progressService,
        IMessageService messageService, IDriveProjectFactory projectFactory, IDispatcherService dispatcherService,
        IDiscoveryService discoveryService, IFileService fileService)
    {
        _services = services;
        _viewCloser = viewCloser;
        _progressService = progressService;
        _messageService = messageService;
        _projectFactory = projectFactory;
        _dispatcherService = dispatcherService;
        _discoveryService = discoveryService;
        _fileService = fileService;
        _progress = new Progress<ProgressModel>(Progress_ProgressChanged);

        SourceAddressStepperControlModel = new DoubleStepperControlModel(1, 1, 1, 63, 0);
        TargetAddressStepperControlModel = new DoubleStepperControlModel(1, 1, 1, 247, 0);

        ParametersNotWrittenTo.CollectionChanged += ParametersNotWrittenTo_CollectionChanged;

        Refresh();
    }

    /// <summary>
    /// Fills the source label format with the name of the current source kind. An enum value
    /// outside the three handled ones throws.
    /// </summary>
    public string SourceText => string.Format(AppStrings.SourceTypeFormatString, Source switch
    {
        CloneSource.None => AppStrings.None,
        CloneSource.Drive => AppStrings.Drive,
        CloneSource.File => AppStrings.File,
        _ => throw new ArgumentOutOfRangeException()
    });
    
    public SolidColorBrush SourceColour => Source switch
    {
        CloneSource.None => Brushes.Gray,
        CloneSource.Drive => Brushes.Green,
        CloneSource.File => Brushes.Blue,
        _ => throw new ArgumentOutOfRangeException()
    };
    
    /// <summary>
    /// Guards StartTransfer. There must be a source, and the target must suit the Target kind. For
    /// example, Target = SerialPort with a port selected and DriveCloningTo null gives true,
    /// because StartTransfer looks up the destination drive itself.
    /// </summary>
    private bool CanTransfer => DriveCloningFrom != null && Target switch
    {
        CloneTarget.Drive => DriveCloningTo != null,
        CloneTarget.SerialPort => SelectedSerialPort != null,
        _ => false
    };

    public static readonly string TabId = "DriveCloner";
    public string Title => this.GetTabTitle();
    public string Description { get; }
    public string ToolTip => AppStrings.Clone_ToolTip;
    public string Id => TabId;
    public bool IsDirty => false;

    /// <summary>
    /// Nothing here is ever dirty, so saving always reports that there is nothing to save.
    /// </summary>
    public Task<SaveResult> SaveWorkAsync() => Task.FromResult(SaveResult.NothingToSave);
    
    public void TidyUp()
    {
        // Nothing to tidy.
    }

    public ICommand CloseCommand => _closeCommand ??= new RelayCommand(Close);


    public bool IsOnline { get; }

    public string GetTabTitle() => AppStrings.DriveCloning;

    /// <summary>
    /// Each of these generated-setter hooks re-queries CanTransfer, because the value it depends on
    /// has just changed.
    /// </summary>
    partial void OnDriveCloningFromChanged(IDriveView? value)
    {
        StartTransferCommand.NotifyCanExecuteChanged();
    }

    partial void OnDriveCloningToChanged(IDriveView? value)
    {
        StartTransferCommand.NotifyCanExecuteChanged();
    }

    partial void OnSelectedSerialPortChanged(SerialPortInformation? value)
    {
        StartTransferCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Shows only the picker that matches the target kind. It also re-queries CanTransfer, which
    /// tests a different property for each kind.
    /// </summary>
    partial void OnTargetChanged(CloneTarget value)
    {
        ShowTargetDrive = value == CloneTarget.Drive;
        ShowTargetSerialPort = value == CloneTarget.SerialPort;
        StartTransferCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Rebuilds the port list from scratch. Only Generic, OtiUsb and Ftdi ports are kept; ports of
    /// any other type are dropped.
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        SerialPorts.Clear();
        var serialPorts = CommsConnection.AvailableSerialPorts;
        foreach (var serialPort in serialPorts)
        {
            var type = serialPort.PortType;
            if (type is SerialPortType.Generic or SerialPortType.OtiUsb or SerialPortType.Ftdi)
                SerialPorts.Add(serialPort);
        }       
    }
    
    /// <summary>
    /// A null or empty selection does nothing, because null?.Count &gt; 0 is false. Read-only
    /// parameters are skipped. This differs from SetParameterToUserDefaultValue only in passing
    /// false rather than true as the first argument.
    /// </summary>
    [RelayCommand]
    private void SetParameterToDefaultValue()
    {
        if(SelectedParametersNotWrittenTo?.Count > 0)
        {
            foreach(Parameter p in SelectedParametersNotWrittenTo)
            {
                if (!p.IsReadOnly) p.SetParameterToDefault(false, true);
            }
        }
    }
    
    [RelayCommand]
    private void SetParameterToUserDefaultValue()
    {
        if (SelectedParametersNotWrittenTo?.Count > 0)
        {
            foreach (Parameter p in SelectedParametersNotWrittenTo)
            {
                if (!p.IsReadOnly) p.SetParameterToDefault(true, true);
            }
        }
    }

    /// <summary>
    /// Shows the not-written list only while it has entries. Every Clear or Add therefore updates
    /// the visibility.
    /// </summary>
    private void ParametersNotWrittenTo_CollectionChanged(object? sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        ParametersNotWrittenToVisibility = ParametersNotWrittenTo.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Called on the UI thread.
    /// </summary>
    private void Progress_ProgressChanged(ProgressModel model)
    {
        // Stamps the view model's stage counters onto each report, so callers of _progress never
        // need to set stages themselves.
        _progressService.ShowProgress = true;
        model.NumberOfStages = _numberOfStages;
        model.CurrentStage = _currentStage;
        _progressService.UpdateProgress(model);
    }
    

    /// <summary>
    /// A blank path or a file that does not exist returns with nothing changed. Otherwise a new
    /// project is created just to load the drive described by the file. On success the path, the
    /// source drive and the source kind are set together.
    /// </summary>
    [RelayCommand]
    private void SelectFileToCloneFrom()
    {
        var fileToOpen = _messageService.ShowFileOpenDialog(FileExtensionStringsExtensions.GetAvailableExtensionsParameter(),
            FileExtensionStringsExtensions.GetAvailableExtensionDescriptionsParameter());
        if (string.IsNullOrWhiteSpace(fileToOpen)) return;
        if (!File.Exists(fileToOpen)) return;

        try
        {
            var project = _projectFactory.Create();
            var driveView = project.GetDriveFromFile(fileToOpen);
            DriveFilePathCloningFrom = fileToOpen;
            DriveCloningFrom = driveView;
            Source = CloneSource.File;
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to open parameter file to clone from");
            // The error dialog is not awaited because this command is synchronous. The failure is
            // still logged first.
            _ = _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToOpenFile, ErrorMessageStrings.Caption_CannotOpenFile);
        }       
    }

    [RelayCommand]
    private void SelectFileToCloneTo()
    {
        // With no path the drive view asks for the file in its save dialog, then writes the
        // source's settings into it.
        DriveCloningFrom?.SaveParametersToFile(null, null, null, null);
    }

    /// <summary>
    /// Opens the scan window modally, with adding to the project turned off. After it closes, the
    /// available drives are replaced by the launchers of the drives selected in the scanning view
    /// model. If the window cannot be resolved, nothing changes.
    /// </summary>
    [RelayCommand]
    private void ScanForMoreDrives()
    {
        var scanNetworkWindow = _services.GetService<IxviVelStudio2.Windows.ScanNetworkWindow>();
        if (scanNetworkWindow != null)
        {
            scanNetworkWindow.AddDrivesToProject = false;
            scanNetworkWindow.Owner = _services.GetService<IxviVelStudio2.Windows.MainWindow>();
            scanNetworkWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            scanNetworkWindow.ShowDialog();

            var vm = _services.GetRequiredService<Pages.NetworkScan.DriveScanningViewModel>();
            if (vm != null)
            {
                AvailableDrives.Clear();
                foreach (var item in vm.DiscoveredDrives.Where(d => d.IsSelected))
                    AvailableDrives.Add(item.Launcher);
            }
        }
    }

    [RelayCommand]
    private void SetDriveToCloneFrom()
    {
        // Without a highlighted drive there is nothing to promote, so the current source is kept.
        if (SelectedDrive == null) return;
        DriveCloningFrom = SelectedDrive;
        // A different drive may hold different settings, so the next save or transfer must read it
        // again.
        _hasDriveCloningFromBeenRead = false;
        SelectedDrive = null;
        Source = CloneSource.Drive;
        // If the drive has no Address parameter, the previous source address stepper stays in
        // place.
        var parameter = DriveCloningFrom.Drive.ParameterManager?.GetParameter("Address");
        if (parameter != null)
            SourceAddressStepperControlModel = new DoubleStepperControlModel(DriveCloningFrom.Drive.DeviceAddress.SlaveId, 1, 1, parameter.MaxRaw.AsInt, 0);
    }

    [RelayCommand]
    private void SetDriveToCloneTo()
    {
        // Copies the highlighted drive even when it is null, so with nothing selected this clears
        // the target. The not-written list belonged to the old target and is emptied.
        DriveCloningTo = SelectedDrive;
        SelectedDrive = null;
        ParametersNotWrittenTo.Clear();
    }

    [RelayCommand]
    private void ClearDriveToCloneFrom()
    {
        // Resets every piece of source state, including the file path and the source kind, and
        // empties the not-written list.
        DriveCloningFrom = null;
        SelectedDrive = null;
        DriveFilePathCloningFrom = string.Empty;
        Source = CloneSource.None;
        ParametersNotWrittenTo.Clear();
    }

    [RelayCommand]
    private void ClearDriveToCloneTo()
    {
        DriveCloningTo = null;
        SelectedDrive = null;
        ParametersNotWrittenTo.Clear();
    }

    /// <summary>
    /// Any failure, including having no target drive, ends in the generic write error. The progress
    /// display is reset in every case.
    /// </summary>
    [RelayCommand]
    private async Task WriteParametersToDistinationDrive()
    {
        try
        {
            await DriveCloningTo!.Drive.WriteParametersToDrive(_progress, CancellationToken.None);
        }
        catch
        {
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToWriteParameters, AppStrings.ErrorCaption);
        }
        finally
        {
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task ReadParametersFromSourceDrive()
    {
        try
        {
            // The PLC program is read only after the parameters succeed, and the read flag is set
            // only when both parts finish. Any failure is logged and reported as a missing source
            // drive, and the flag is left unchanged.
            await DriveCloningFrom!.Drive.ReadParametersFromDrive(_progress).ConfigureAwait(false);
            if (DriveCloningFrom.Drive.HasPlcProgram) await DriveCloningFrom.Drive.ReadPlcFromDrive(_progress, CancellationToken.None);
            _hasDriveCloningFromBeenRead = true;
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to read parameters from drive being cloned");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindSourceDrive, AppStrings.ErrorCaption);
        }
        finally
        {
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task SaveSourceDriveToFile()
    {
        if (DriveCloningFrom == null) return;

        // Reads the source first if needed. The second check stops the save when that read failed,
        // because its error has already been shown.
        if (!_hasDriveCloningFromBeenRead)
            await ReadParametersFromSourceDrive();

        if (!_hasDriveCloningFromBeenRead) return;

        try
        {
            DriveCloningFrom.SaveParametersToFile(FilePath, null, null, null);
        }
        catch (Exception e)
        {
            Log.LogError(e, "Failed to save parameter file from drive being cloned");
            _ = _messageService.ShowErrorAsync("Failed to save parameter file", AppStrings.ErrorCaption);
        }
    }

    [RelayCommand(CanExecute = nameof(CanTransfer))]
    private async Task StartTransfer()
    {
        // Emptied first so the list shows only the results of this run.
        ParametersNotWrittenTo.Clear();
        // For a serial-port target the destination drive is looked up fresh on every transfer, and
        // DriveCloningTo is replaced with the result.
        if (Target == CloneTarget.SerialPort)
        {
            if (SelectedSerialPort != null)
                try
                {
                    var address = TargetAddressStepperControlModel.GetStringValue();
                    var drive = await _discoveryService.GetDriveAsync(CancellationToken.None,
                        new ConnectionAddress(SelectedSerialPort.Value, 115200), int.Parse(address));
                    // Turns a null lookup into an exception, so the catch below handles "not
                    // found" and errors the same way: it clears the target, shows one message and
                    // stops.
                    if (drive == null)
                        throw new DriveNotFoundException();
                    DriveCloningTo = new DriveView(_services, drive);
                }
                catch
                {
                    DriveCloningTo = null;
                    await _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindDestinationDrive, AppStrings.ErrorCaption);
                    return;
                }
            else
            {
                await _messageService.ShowErrorAsync(AppStrings.SelectASerialPort, AppStrings.ErrorCaption);
                return;
            }
        }

        // Compatibility is checked before the GUI is disabled. On failure the reasons are shown
        // and the method returns without reading from or writing to either drive.
        var compatiblity = DriveCloningTo!.Drive.CheckForCompatiblity(DriveCloningFrom!.Drive);
        if (compatiblity != DriveCloneStatus.Ok)
        {
            await ShowCompatibilityFailureMessage(compatiblity).ConfigureAwait(false);
            IsGuiEnabled = true;
            _progressService.Reset();
            return;
        }

        IsGuiEnabled = false;
        // Set when an inner catch has already shown a specific error before rethrowing
        // NoResponseException. The outer catch then only logs it and does not show a second
        // dialog.
        var updatingUiCanceled = false;

        try
        {
            // Only a live source needs reading; a file source was fully loaded when it was chosen.
            if (Source == CloneSource.Drive)
            {
                if (!_hasDriveCloningFromBeenRead)
                {
                    try
                    {
                        // Pinging the target first means a missing destination is reported before
                        // time is spent reading the source.
                        await DriveCloningTo.Drive.PingAsync();
                    }
                    catch (NoResponseException)
                    {
                        updatingUiCanceled = true;
                        await _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindDestinationDrive, AppStrings.ErrorCaption);
                        throw;
                    }

                    // A fresh read runs as two stages: reading is stage 1, and the increment below
                    // makes writing stage 2 of 2. If the source was already read, the count stays
                    // 0 and the current stage becomes 1. A file source leaves both at 0.
                    _numberOfStages = 2;
                    _currentStage = 1;
                    _progressService.ShowStages = true;

                    _progressService.Message = AppStrings.ReadingParameters;

                    try
                    {
                        await DriveCloningFrom!.Drive.ReadParametersFromDrive(_progress).ConfigureAwait(false);
                        if (DriveCloningFrom.Drive.HasPlcProgram) await DriveCloningFrom.Drive.ReadPlcFromDrive(_progress, CancellationToken.None);
                    }
                    catch (NoResponseException)
                    {
                        updatingUiCanceled = true;
                        await _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindSourceDrive, AppStrings.ErrorCaption);
                        throw;
                    }

                    _hasDriveCloningFromBeenRead = true;
                }

                _currentStage++;
            }

            _progressService.Message = AppStrings.WritingCloneData;
            var newAddressString = string.Empty;
            IParameter? addressParameter = null;
            // When the source address is not taken, the source's Address parameter is temporarily
            // set to the source stepper's value so the clone carries it. The original display
            // value is kept in newAddressString for restoring.
            if (!TakeDriveAddress)
            {
                addressParameter = DriveCloningFrom.Drive.ParameterManager?.GetParameter("Address");
                if (addressParameter != null)
                {
                    newAddressString = addressParameter.DisplayValue;
                    addressParameter.DisplayValue = SourceAddressStepperControlModel.GetStringValue();
                }
            }

            // The target takes the source's name or the user's NewName, depending on
            // TakeDriveName. This is set before cloning starts.
            DriveCloningTo!.Drive.Name = TakeDriveName ? DriveCloningFrom.Drive.Name : NewName;
            try
            {
                var result = await DriveCloningTo!.Drive.CloneAsync(_progress, DriveCloningFrom.Drive, CancellationToken.None)
                    .ConfigureAwait(false);

                // Restores the source's original address and clears WriteRequired on it. The
                // finally block below does the same, so the restore also happens when the clone
                // throws.
                if (!TakeDriveAddress && addressParameter != null)
                {
                    addressParameter.DisplayValue = newAddressString;
                    addressParameter.WriteRequired = false;
                }

                // Ok reports success. OkPartial gathers the parameters whose values differ between
                // target and source. Any other status reuses the compatibility failure message.
                switch (result)
                {
                    case DriveCloneStatus.Ok:
                        await _messageService.ShowInformationAsync(AppStrings.DriveSuccessfullyCloned, AppStrings.Success);
                        break;
                    case DriveCloneStatus.OkPartial: //Need to update Parameters not written list.
                        var nonMatchingParameters = DriveCloningTo.Drive.ParameterManager.GetNonMatchingParameters(
                            DriveCloningFrom.Drive.ParameterManager);
                        // After ConfigureAwait(false) this may run on a pool thread. The additions
                        // are therefore marshalled through the dispatcher, because the
                        // collection's change handler sets a bound UI property.
                        _dispatcherService.Invoke(() =>
                        {
                            foreach (var parameter in nonMatchingParameters) ParametersNotWrittenTo.Add(parameter);
                        });

                        await _messageService.ShowInformationAsync(AppStrings.DrivePartiallyCloned, AppStrings.Success);
                        break;
                    default:
                        await ShowCompatibilityFailureMessage(result).ConfigureAwait(false);
                        break;
                }
            }
            catch (NoResponseException)
            {
                updatingUiCanceled = true;
                await _messageService.ShowErrorAsync(ErrorMessageStrings.CannotFindDestinationDrive, AppStrings.ErrorCaption);
                throw;
            }
            finally
            {
                if (!TakeDriveAddress && addressParameter != null)
                {
                    addressParameter.DisplayValue = newAddressString;
                    addressParameter.WriteRequired = false;
                }
            }
        }
        catch (NoResponseException ex)
        {
            Log.LogError(ex, "Failed to clone drive (no response)");
            // Skipped when an inner catch has already shown a more specific message for the same
            // failure.
            if (!updatingUiCanceled)
            {
                await _messageService.ShowErrorAsync(ErrorMessageStrings.NoResponse_Drive, AppStrings.ErrorCaption);
            }
        }
        catch (InvalidOperationException ex)
        {
            Log.LogError(ex, "Failed to clone drive (invalid operation)");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedCloneSourceDrive, AppStrings.ErrorCaption);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to clone drive");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedCloneSourceDrive, AppStrings.ErrorCaption);
        }
        finally
        {
            // Runs for every outcome of the try, so the GUI is always re-enabled and the stage
            // counters are cleared for the next run.
            IsGuiEnabled = true;
            _progressService.Reset();
            _currentStage = 0;
            _numberOfStages = 0;
        }
    }

    private Task ShowCompatibilityFailureMessage(DriveCloneStatus compatiblity)
    {
        var message = new System.Text.StringBuilder();

        // Built for every status, but used as the detail text only for a drive type mismatch.
        var targetInfo = string.Format(ErrorMessageStrings.Clone_TypeMismatchInfo,
            DriveCloningFrom!.Drive.DriveTypeName, DriveCloningTo!.Drive.DriveTypeName);

        string reason;
        string info;

        switch (compatiblity)
        {
            case DriveCloneStatus.DatabaseMismatch:
                reason = ErrorMessageStrings.Clone_IncompatiableVersionsReason;
                info = string.Format(ErrorMessageStrings.Clone_IncompatiableVersionsInfo,
                    DriveCloningFrom.Drive.DrivesActualDatabaseVersion, DriveCloningTo.Drive.DrivesActualDatabaseVersion);
                break;
            case DriveCloneStatus.RatingMismatch:
                reason = ErrorMessageStrings.Clone_RatingMismatchReason;
                info = string.Format(ErrorMessageStrings.Clone_RatingMismatchInfo,
                    DriveCloningFrom.Drive.Rating.RatingString, DriveCloningTo.Drive.Rating.RatingString);
                break;
            case DriveCloneStatus.DriveTypeMismatch:
                reason = ErrorMessageStrings.Clone_TypeMismatchReason;
                info = targetInfo;
                break;
            case DriveCloneStatus.TransferNotGuaranteed:
            case DriveCloneStatus.TransferFailed:
            {
                reason = ErrorMessageStrings.Clone_UnknownReason;
                info = ErrorMessageStrings.Clone_UnknownInfo;
                break;
            }
            default:
                reason = ErrorMessageStrings.Clone_UnknownReason;
                info = ErrorMessageStrings.Clone_UnknownInfo;
                break;
        }

        message.AppendLine(string.Format(ErrorMessageStrings.Clone_NotCompatiableReason, reason));
        message.AppendLine(info);
        // When the detail text equals the type line, the third log field is left empty so the same
        // text is not logged twice. For example, DriveTypeMismatch logs the type line only once.
        Log.LogError("Drive compatibility check failed: {reason}\r {type}\r {info}", compatiblity, targetInfo, info.Equals(targetInfo) ? "" : info);
        // The message has two lines: the formatted reason, then the details for that status.
        return _messageService.ShowErrorAsync(message.ToString(), AppStrings.ErrorCaption);
    }

    private void Close()
    {
        // Runs TidyUp before the view closer removes this tab.
        TidyUp();
        _viewCloser.Close(this);
    }
}

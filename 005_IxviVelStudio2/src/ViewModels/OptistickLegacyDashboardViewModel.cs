/*
 * Backs the dashboard tab for a legacy Optistick. It shows the device's supported features, its
 * lock state and its online mode, and moves drive parameter sets and PLC programs between the
 * device and the active project. Drive and PLC transfers take project drives that talk through
 * this Optistick offline, run with progress reported through _progress, then bring those drives
 * back online and reset progress in a finally block. Writes and name updates first pass
 * CheckOperationIsAllowed. Drive reads replace earlier Optistick-sourced drives of the same type.
 * Drive writes take the drive placed by SetDragData into one of three slots: E, P or Eco.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Logging;
using BelsaBex.Ots;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using AppStrings = IxviVelStudio2.Resources.Strings.AppStrings;
using ErrorMessageStrings = IxviVelStudio2.Resources.Strings.ErrorMessageStrings;
using ProgressModel = BelsaBex.Communications.ProgressModel;

namespace IxviVelStudio2.ViewModels;

public partial class OptistickLegacyDashboardViewModel : ObservableObject, ITabItem
{
    /// <summary>
    /// One logger is shared by every instance of the view model.
    /// </summary>
    private static readonly ILogger Log = LogFactoryManager.CreateLogger("OptistickLegacyDashboardViewModel");
    private readonly IDriveDefinitionRepro _ddfRepro;
    private readonly IDispatcherService _dispatcherService;
    private readonly BelsaBex.Ots.Devices.Services.IParameterFavouritesService _favouritesService;
    private readonly IFileService _fileService;
    private readonly ILuaServiceFactory _luaServicesFactory;
    private readonly IMessageService _messageService;
    /// <summary>
    /// Holds the GUID strings of the drives that PauseDriveCommsViaOptistick took offline.
    /// ResumeDriveCommsViaOptistick brings those drives back online and then empties the list, so
    /// each pause is paired with the resume in the same command's finally block.
    /// </summary>
    private readonly List<string> _pausedDriveComms = [];
    /// <summary>
    /// Created in the constructor. Progress&lt;T&gt; posts each report through the
    /// SynchronizationContext that is current when it is built, and every report lands in
    /// Progress_ProgressChanged.
    /// </summary>
    private readonly IProgress<ProgressModel> _progress;
    private readonly IProgressService _progressService;
    private readonly IProjectManager _projectManager;
    private readonly IViewCloser _viewCloser;
    private ICommand? _closeCommand;
    /// <summary>
    /// Each command sets _currentStage and _numberOfStages before it transfers anything, and
    /// Progress_ProgressChanged stamps them onto every report. For example, ReadAllDrives on an
    /// Optistick Smart runs stage 1 of 3 for E, 2 of 3 for P and 3 of 3 for Eco.
    /// </summary>
    private int _currentStage;
    [ObservableProperty]
    private string _deviceName;
    [ObservableProperty]
    private string _driveFirmwareSupportStatus;
    [ObservableProperty]
    private IDriveView? _ecoDriveToWrite;
    [ObservableProperty]
    private IDriveView? _eDriveToWrite;
    [ObservableProperty]
    private string _eraseOverBtSupportStatus;
    [ObservableProperty]
    private string _imageSource;
    [ObservableProperty]
    private bool _isOptistickSmart;
    [ObservableProperty]
    private bool _isOptistickSmartLocked;
    private int _numberOfStages;
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsOnline))]
    private OnlineMode _onlineMode;
    [ObservableProperty]
    private OptiStickLegacy _optistick;
    [ObservableProperty]
    private string _pairingSupportStatus;
    [ObservableProperty]
    private IDriveView? _pDriveToWrite;
    [ObservableProperty]
    private string _remoteUnlockSupportStatus;

    public OptistickLegacyDashboardViewModel(OptiStickLegacy optistick, IDispatcherService dispatcherService,
        IViewCloser viewCloser, IProgressService progressService, IDriveDefinitionRepro ddfRepro,
        IProjectManager projectManager, ILuaServiceFactory luaServicesFactory,
        BelsaBex.Ots.Devices.Services.IParameterFavouritesService favouritesService, IFileService fileService,
        IMessageService messageService)
    {
        _viewCloser = viewCloser;
        _progressService = progressService;
        _ddfRepro = ddfRepro;
        _projectManager = projectManager;
        _luaServicesFactory = luaServicesFactory;
        _favouritesService = favouritesService;
        _fileService = fileService;
        _messageService = messageService;
        Optistick = optistick;
        // The Smart flag decides the display name and image, the stage count in ReadAllDrives,
        // whether Eco drives are read, and which drive types each write slot accepts.
        IsOptistickSmart = Optistick.OptionType == OptionType.OptistickSmart;
        DeviceName = IsOptistickSmart ? BrandStrings.OptistickSmart : BrandStrings.Optistick2;
        // Title is computed from DeviceName and raises no notification of its own, so it is
        // announced here once DeviceName is set.
        OnPropertyChanged(nameof(Title));
        var imageSource = IsOptistickSmart ? "OptistickSmart_top.png" : "Optistick2_top.png";
        // Builds a WPF pack URI pointing at an image compiled into the application's resources.
        ImageSource = $"pack://application:,,,/Resources/Images/{imageSource}";
        _dispatcherService = dispatcherService;
        // Keeps OnlineMode and the lock flag in step with events raised by the device and its
        // connection.
        Optistick.OnlineModeChanged += Optistick_OnlineModeChanged;
        Optistick.ConnectionManager.Connection.OptistickSmartStatusChanged += Connection_OptistickSmartStatusChanged;
        // Sets the initial lock state; Connection_OptistickSmartStatusChanged keeps it current
        // afterwards.
        IsOptistickSmartLocked = Optistick.Status == OptistickSmartStatus.Locked;
        Log.LogInformation("Optistick status = {status}", Optistick.Status.ToString());
        _progress = new Progress<ProgressModel>(Progress_ProgressChanged);
        SetSupportedFeatures();
        // The handler is attached only when a project is active at construction, so slots cannot
        // be cleared by removals from a project opened later.
        if (_projectManager.ActiveProject != null)
            _projectManager.ActiveProject.DriveRemoved += ActiveProject_DriveRemoved;
    }

    public string FilePath { get; } = string.Empty;
    public string Title => GetTabTitle();

    public string Description { get; }

    public string ToolTip => string.Format(IxviVelStudio2.Resources.Strings.AppStrings.OptistickDashboardToolTip,
        DeviceName);

    /// <summary>
    /// The command is created once, on first access, and reused.
    /// </summary>
    public ICommand CloseCommand => _closeCommand ??= new AsyncRelayCommand(Close);
    public string Id { get; set; } = null!;
    /// <summary>
    /// IsDirty has no setter and is never assigned, so it stays false and Close goes straight to
    /// TidyUp.
    /// </summary>
    public bool IsDirty { get; }

    public Task<SaveResult> SaveWorkAsync()
    {
        // The dashboard holds no editable data, so there is never anything to save.
        return Task.FromResult(SaveResult.NothingToSave);
    }

    public void TidyUp()
    {
        // Detaches the online-mode handler and empties all three write slots.
        Optistick.OnlineModeChanged -= Optistick_OnlineModeChanged;

        ClearEDrive();
        ClearPDrive();
        ClearEcoDrive();
    }

    /// <summary>
    /// True only in Normal mode; any other mode counts as offline.
    /// </summary>
    public bool IsOnline => OnlineMode == OnlineMode.Normal;

    public string GetTabTitle()
    {
        return string.Format(AppStrings.OptistickDashboard, DeviceName);
    }

    private void Connection_OptistickSmartStatusChanged(object? sender, OptistickSmartStatusChangedEventArgs e)
    {
        // Only the Locked status sets the flag; every other status clears it.
        IsOptistickSmartLocked = e.NewStatus == OptistickSmartStatus.Locked;
        Log.LogInformation("Optistick status = {status}", e.NewStatus.ToString());
    }

    private void ActiveProject_DriveRemoved(object? sender, DriveRemovedEventArgs e)
    {
        // Drives are matched by GUID string. The slots are checked in E, P, Eco order, and only
        // the first match is cleared.
        var d = e.DriveViewRemoved.Drive.GuidString;
        if (EDriveToWrite?.Drive.GuidString == d)
        {
            ClearEDrive();
            return;
        }

        if (PDriveToWrite?.Drive.GuidString == d)
        {
            ClearPDrive();
            return;
        }

        if (EcoDriveToWrite?.Drive.GuidString == d) ClearEcoDrive();
    }

    private void Progress_ProgressChanged(ProgressModel model)
    {
        // Shows the progress UI and overwrites the stage fields of each report with the view
        // model's counters. For example, the P read in ReadAllDrives on an Optistick2 reports
        // stage 2 of 2.
        _progressService.ShowProgress = true;
        model.NumberOfStages = _numberOfStages;
        model.CurrentStage = _currentStage;
        _progressService.UpdateProgress(model);
    }

    private void SetSupportedFeatures()
    {
        // Maps four capability flags from the device information to display strings. Pairing uses
        // Required/Optional; the other three use Supported/NotSupported.
        RemoteUnlockSupportStatus = Optistick.OptistickInformation.CanChangePinCode
            ? IxviVelStudio2.Resources.Strings.AppStrings.Supported
            : IxviVelStudio2.Resources.Strings.AppStrings.NotSupported;
        PairingSupportStatus = Optistick.OptistickInformation.IsPairingRequired
            ? IxviVelStudio2.Resources.Strings.AppStrings.Required
            : IxviVelStudio2.Resources.Strings.AppStrings.Optional;
        EraseOverBtSupportStatus = Optistick.OptistickInformation.IsParameterSetEraseSupported
            ? IxviVelStudio2.Resources.Strings.AppStrings.Supported
            : IxviVelStudio2.Resources.Strings.AppStrings.NotSupported;
        DriveFirmwareSupportStatus = Optistick.OptistickInformation.IsDriveFirmwareUpdatesSupported
            ? IxviVelStudio2.Resources.Strings.AppStrings.Supported
            : IxviVelStudio2.Resources.Strings.AppStrings.NotSupported;
    }

    private void Optistick_OnlineModeChanged(object? sender, OnlineModeChangedEventArgs e)
    {
        OnlineMode = e.Status;
    }

    [RelayCommand]
    private async Task WriteName()
    {
        try
        {
            // The name is written only when the lock check allows it. Drive communications are not
            // paused for this call.
            if (await CheckOperationIsAllowed()) await Optistick.UpdateOptistickName().ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write new name to Optistick");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToWriteName, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
    }

    private async Task Close()
    {
        // Because IsDirty is false, the save branch never runs. If it did, a Cancelled or Failed
        // save would keep the tab open.
        if (IsDirty)
        {
            var result = await SaveWorkAsync().ConfigureAwait(false);

            if (result is SaveResult.Cancelled or SaveResult.Failed) return;
        }

        TidyUp();
        _viewCloser?.Close(this);
    }

    [RelayCommand]
    private async Task ReadAllDrives()
    {
        // Drives previously read from this Optistick, of all four types, are removed first. This
        // happens outside the try, so a failure here skips the pause, the resume and the error
        // dialog.
        Log.LogInformation("Removing all drives previously read from optistick");
        await RemoveOptistickDrivesFromProject(OptiDriveType.E2);
        await RemoveOptistickDrivesFromProject(OptiDriveType.E3);
        await RemoveOptistickDrivesFromProject(OptiDriveType.P2);
        await RemoveOptistickDrivesFromProject(OptiDriveType.Eco);
        // An Optistick2 reads two stages (E, P); a Smart reads three (E, P, Eco).
        _numberOfStages = IsOptistickSmart ? 3 : 2;
        _currentStage = 1;
        try
        {
            await PauseDriveCommsViaOptistick().ConfigureAwait(false);
            try
            {
                await ReadDrive(_progress, OptiDriveType.E2).ConfigureAwait(false);
                Log.LogInformation("Successfully read E parameters from Optistick");
            }
            catch (UnknownDriveException ex)
            {
                Log.LogError(ex, "Unknown drive (e drive)");
            }
            catch (BelsaBex.Communications.Exceptions.Gen2ErrorException ex)
            {
                if (ex.Error != OptibusGen2ErrorCode.Function_not_supported)
                {
                    Log.LogError(ex, "gen 2 error (eco drive) ({err})", ex.Error);
                    throw;
                }
            }

            // The counter advances before each later read so its progress reports carry the right
            // stage number.
            _currentStage++;
            try
            {
                await ReadDrive(_progress, OptiDriveType.P2).ConfigureAwait(false);
                Log.LogInformation("Successfully read P parameters from Optistick");
            }
            catch (UnknownDriveException ex)
            {
                Log.LogError(ex, "Unknown drive (p drive)");
            }
            catch (BelsaBex.Communications.Exceptions.Gen2ErrorException ex)
            {
                if (ex.Error != OptibusGen2ErrorCode.Function_not_supported)
                {
                    Log.LogError(ex, "gen 2 error (eco drive) ({err})", ex.Error);
                    throw;
                }
            }

            // The Eco stage runs only on an Optistick Smart.
            if (IsOptistickSmart)
            {
                _currentStage++;
                try
                {
                    await ReadDrive(_progress, OptiDriveType.Eco).ConfigureAwait(false);
                    Log.LogInformation("Successfully read Eco parameters from Optistick");
                }
                catch (UnknownDriveException ex)
                {
                    Log.LogError(ex, "Unknown drive (eco drive)");
                }
                catch (BelsaBex.Communications.Exceptions.Gen2ErrorException ex)
                {
                    if (ex.Error != OptibusGen2ErrorCode.Function_not_supported)
                    {
                        Log.LogError(ex, "gen 2 error (eco drive) ({err})", ex.Error);
                        throw;
                    }
                }
            }

            Log.LogInformation("Successfully read all parameters from Optistick");
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to read all parameters from optistick");
            await _messageService
                .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToReadParameters, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
        finally
        {
            // Runs whether the reads succeed or fail, so drives taken offline by the pause come
            // back online.
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    private Task RemoveOptistickDrivesFromProject(OptiDriveType type)
    {
        // Selects only drives that use this Optistick as their connection, match the type and came
        // from the Optistick source. Drives of the same type read from elsewhere stay in the
        // project. ToList copies the matches before removal, so the project collection is not
        // changed while it is being enumerated. With no active project, nothing is removed.
        var drivesToRemove = _projectManager.ActiveProject?.Drives
            .Where(x =>
                x.Drive.ConnectionOption == Optistick && x.Drive.DriveType == type &&
                x.Drive.DriveSource == DriveSource.Optistick)
            .ToList();
        if (drivesToRemove is not null)
            foreach (var drive in drivesToRemove)
                _projectManager.ActiveProject?.Remove(drive);

        // The work is synchronous; the Task return lets callers await it alongside the other
        // steps.
        return Task.CompletedTask;
    }

    private async Task ReadDrive(IProgress<ProgressModel> progress, OptiDriveType type)
    {
        // Reads one stored drive of the given type, using a new Lua service for each read.
        var drive = await Optistick
            .ReadSingleStoredDriveInfo(progress, _ddfRepro, _favouritesService, _luaServicesFactory.GetNewService(true),
                type).ConfigureAwait(false);
        // A null result adds nothing. The add goes through the dispatcher because, after
        // ConfigureAwait(false), this code may be running off the UI thread.
        if (drive is not null)
            _dispatcherService.Invoke(() => { _projectManager.ActiveProject?.AddNewDrive(drive); });
    }

    [RelayCommand]
    private async Task ReadEDrive()
    {
        // Both E2 and E3 drives are cleared, since either can occupy the E slot, but the read
        // itself is requested as E2.
        await RemoveOptistickDrivesFromProject(OptiDriveType.E2);
        await RemoveOptistickDrivesFromProject(OptiDriveType.E3);
        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            try
            {
                // Errors from pausing and reading are logged and shown to the user. The finally
                // block still resumes communication and resets progress.
                await PauseDriveCommsViaOptistick().ConfigureAwait(false);
                await ReadDrive(_progress, OptiDriveType.E2).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to read E drive from optistick");
                await _messageService
                    .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToReadParameters, AppStrings.ErrorCaption)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task ReadPDrive()
    {
        await RemoveOptistickDrivesFromProject(OptiDriveType.P2);
        // On an Optistick2 the P slot also holds Eco drives (see SetDragData), so previously read
        // Eco drives are replaced as well.
        if (!IsOptistickSmart) await RemoveOptistickDrivesFromProject(OptiDriveType.Eco);
        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            try
            {
                await PauseDriveCommsViaOptistick().ConfigureAwait(false);
                await ReadDrive(_progress, OptiDriveType.P2).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to read P drive from optistick");
                await _messageService
                    .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToReadParameters, AppStrings.ErrorCaption)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task ReadEcoDrive()
    {
        // Only Eco drives are replaced before reading. Errors are handled as in ReadEDrive.
        await RemoveOptistickDrivesFromProject(OptiDriveType.Eco);

        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            try
            {
                await PauseDriveCommsViaOptistick().ConfigureAwait(false);
                await ReadDrive(_progress, OptiDriveType.Eco).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogError(ex, "Failed to read Eco drive from optistick");
                await _messageService
                    .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToReadParameters, AppStrings.ErrorCaption)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task ReadPlc()
    {
        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            // The save dialog comes first. A blank or cancelled path returns before pausing; the
            // finally block still runs, but resume acts only on GUIDs left in _pausedDriveComms.
            var s = await _messageService
                .ShowSaveDialogAsync($"PLC.{FileExtensionStrings.LegacyCompiledPlcExtension}",
                    FileExtensionStrings.LegacyCompiledPlcExtension,
                    FileExtensionStrings.LegacyCompiledPlcDesc, null).ConfigureAwait(false);
            if (string.IsNullOrWhiteSpace(s)) return;

            await PauseDriveCommsViaOptistick().ConfigureAwait(false);
            var data = await Optistick.ReadPlc(_progress).ConfigureAwait(false);
            // Writes the raw bytes returned by the device to the chosen path, overwriting any
            // existing file.
            await File.WriteAllBytesAsync(s, data).ConfigureAwait(false);
            await _messageService
                .ShowInformationAsync(string.Format(AppStrings.PlcDataSavedTo, s), AppStrings.Success)
                .ConfigureAwait(false);
            Log.LogInformation("PLC successfully read from Optistick");
        }
        catch (BelsaBex.Communications.Exceptions.Gen2ErrorException ex)
        {
            // A missing PLC program is reported as information, not as an error. Every other Gen2
            // error shows the PLC read failure.
            if (ex.Error == OptibusGen2ErrorCode.PLC_program_does_not_exist)
            {
                Log.LogInformation("No PLC program in optistick");
                await _messageService
                    .ShowInformationAsync(AppStrings.NoPlcAvailableToRead, AppStrings.PlcData)
                    .ConfigureAwait(false);
            }
            else
            {
                Log.LogError(ex, "Failed to save PLC from optistick");
                await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToReadPlc, AppStrings.PlcData)
                    .ConfigureAwait(false);
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to save PLC from optistick");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToReadPlc, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task WritePlc()
    {
        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            // The lock check runs before the file dialog. A declined unlock or a cancelled dialog
            // skips the write, while finally still resumes and resets progress.
            if (await CheckOperationIsAllowed())
            {
                var path = await _messageService
                    .ShowFileOpenDialogAsync([FileExtensionStrings.LegacyCompiledPlcExtension],
                        [FileExtensionStrings.LegacyCompiledPlcDesc]).ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(path)) return;

                await PauseDriveCommsViaOptistick().ConfigureAwait(false);
                // The library receives the file path and reads the file itself.
                await Optistick.WritePlc(_progress, path).ConfigureAwait(false);
                await _messageService.ShowInformationAsync(AppStrings.PlcDataWrittenSuccessfully, AppStrings.Success)
                    .ConfigureAwait(false);
                Log.LogInformation("PLC successfully written to Optistick");
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write PLC to Optistick");
            await _messageService.ShowErrorAsync(ErrorMessageStrings.FailedToWritePlc, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    [RelayCommand]
    private async Task WriteEDrive()
    {
        // This and the other two write commands delegate to WriteDrive, turning any failure into a
        // logged error and a write-failure dialog.
        try
        {
            await WriteDrive(OptiDriveType.E2).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write E drive to Optistick");
            await _messageService
                .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToWriteParameters, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
    }

    [RelayCommand]
    private async Task WritePDrive()
    {
        try
        {
            await WriteDrive(OptiDriveType.P2).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write P2 drive to Optistick");
            await _messageService
                .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToWriteParameters, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
    }

    [RelayCommand]
    private async Task WriteEcoDrive()
    {
        try
        {
            await WriteDrive(OptiDriveType.Eco).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to write Eco drive to Optistick");
            await _messageService
                .ShowErrorAsync(ErrorMessageStrings.Caption_FailedToWriteParameters, AppStrings.ErrorCaption)
                .ConfigureAwait(false);
        }
    }

    private async Task WriteDrive(OptiDriveType driveType)
    {
        IDriveView? driveToWrite = null;
        // E2 and E3 share the E slot. Any other type leaves driveToWrite null and takes the early
        // return.
        switch (driveType)
        {
            case OptiDriveType.E2:
            case OptiDriveType.E3:
                driveToWrite = EDriveToWrite;
                break;
            case OptiDriveType.P2:
                driveToWrite = PDriveToWrite;
                break;
            case OptiDriveType.Eco:
                driveToWrite = EcoDriveToWrite;
                break;
        }

        // Returns before touching progress or pausing when the slot is empty, so no resume is
        // needed.
        if (driveToWrite is null)
        {
            Log.LogInformation("Cannot write {type} to Optistick no compatible drive has been selected", driveType);
            return;
        }

        _numberOfStages = 1;
        _currentStage = 1;
        try
        {
            // The lock check sits inside the try, so the finally block runs even when the user
            // declines to unlock.
            if (await CheckOperationIsAllowed())
            {
                // The id is formatted as at least four hex digits; for example, an IdCode of 161
                // logs as 0x00A1.
                Log.LogInformation("Writing type {type} with id of 0x{id:X4}", driveType, driveToWrite.Drive.IdCode);
                await PauseDriveCommsViaOptistick().ConfigureAwait(false);
                // The slot holds an IDriveView, and its Drive must be an OptiDriveLegacy. Any
                // other type throws an InvalidCastException, which the calling command reports.
                await Optistick.WriteSingleDriveToStorage(_progress, (OptiDriveLegacy)driveToWrite.Drive)
                    .ConfigureAwait(false);
            }
        }
        finally
        {
            await ResumeDriveCommsViaOptistick().ConfigureAwait(false);
            _progressService.Reset();
        }
    }

    public async Task<bool> CheckOperationIsAllowed()
    {
        try
        {
            // Locked asks the user. A No answer returns false; any other answer unlocks and
            // returns true. Unobtainable tells the user to unlock with the device button and
            // returns false. NotLocked returns true. Any exception, including one from UnLock or
            // from an unexpected status value, is logged and yields false.
            switch (await Optistick.GetLockedStatus())
            {
                case LockedStatus.Locked:
                    if (await _messageService.ShowYesNoAsync(AppStrings.RemoteUnlockQuestion, AppStrings.Unlock) ==
                        MessageResult.No)
                        return false;

                    await Optistick.UnLock();
                    return true;
                case LockedStatus.Unobtainable:
                    await _messageService.ShowErrorAsync(string.Format(AppStrings.OptistickUnlockViaButton, DeviceName),
                        AppStrings.Locked);
                    return false;
                case LockedStatus.NotLocked:
                    return true;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        catch (Exception ex)
        {
            Log.LogError(ex, "Failed to unlock");
            return false;
        }
    }

    public bool SetDragData(OptiDriveType type, string guid)
    {
        // Looks up the dragged drive in the active project by GUID. No project or no match returns
        // false without a message.
        var dragFrom = _projectManager.ActiveProject?.Drives.FirstOrDefault(x => x.Drive.GuidString == guid);
        if (dragFrom == null) return false;
        var dragType = dragFrom.Drive.DriveType;
        switch (type)
        {
            // The E slot accepts E2 and E3. The P slot accepts P2, and Eco only on an Optistick2.
            // The Eco slot accepts Eco only on a Smart. For example, dropping an Eco drive on the
            // P slot of a Smart falls to default, and the error names the accepted type as "P2".
            case OptiDriveType.E2 when dragType is OptiDriveType.E2 or OptiDriveType.E3:
            case OptiDriveType.E3 when dragType is OptiDriveType.E2 or OptiDriveType.E3:
                EDriveToWrite = dragFrom;
                // The E cases break and reach the final return true; the P and Eco cases return
                // directly.
                break;
            case OptiDriveType.P2 when dragType is OptiDriveType.P2 ||
                                       (dragType is OptiDriveType.Eco && !IsOptistickSmart):
                PDriveToWrite = dragFrom;
                return true;
            case OptiDriveType.Eco when dragType is OptiDriveType.Eco && IsOptistickSmart:
                EcoDriveToWrite = dragFrom;
                return true;
            default:
            {
                Log.LogInformation("User dragged drive of type {dragType} to {type} for {device}", dragType, type,
                    DeviceName);
                // Builds the list of types the target slot accepts for the error text. For
                // example, the P slot on an Optistick2 gives "P2 or Eco".
                var tName = "";
                switch (type)
                {
                    case OptiDriveType.E2 or OptiDriveType.E3:
                        tName = "E2 or E3";
                        break;
                    case OptiDriveType.P2:
                        tName = IsOptistickSmart ? "P2" : "P2 or Eco";
                        break;
                    case OptiDriveType.Eco:
                        tName = "Eco";
                        break;
                }

                // The dialog is not awaited, so false is returned without waiting for the user to
                // dismiss it.
                _messageService.ShowErrorAsync(
                    string.Format(ErrorMessageStrings.OptistickDriveDragFail, dragType.ToString(), tName),
                    AppStrings.ErrorCaption);
                return false;
            }
        }

        return true;
    }

    [RelayCommand]
    private void ClearEDrive()
    {
        // This and the next two commands empty one slot each; TidyUp and
        // ActiveProject_DriveRemoved also call them.
        EDriveToWrite = null;
    }

    [RelayCommand]
    private void ClearPDrive()
    {
        PDriveToWrite = null;
    }

    [RelayCommand]
    private void ClearEcoDrive()
    {
        EcoDriveToWrite = null;
    }

    private async Task PauseDriveCommsViaOptistick()
    {
        // With no active project, nothing is paused and the list keeps its previous contents.
        if (_projectManager.ActiveProject == null) return;

        // Walks the project drives that connect through this Optistick and takes offline, one at a
        // time, only those in Normal mode. Only those drives are recorded, so drives that were
        // already offline stay offline after the resume.
        _pausedDriveComms.Clear();
        foreach (var driveView in _projectManager.ActiveProject.Drives
                     .Where(d => d.Drive.ConnectionOption == Optistick))
            if (driveView?.Drive.OnlineMode == OnlineMode.Normal)
            {
                await driveView.GoOffLine().ConfigureAwait(false);
                _pausedDriveComms.Add(driveView.Drive.GuidString);
            }
    }

    private async Task ResumeDriveCommsViaOptistick()
    {
        // With no active project this returns early, and the list is not cleared.
        if (_projectManager.ActiveProject == null) return;
        foreach (var guid in _pausedDriveComms)
        {
            // Each recorded GUID is looked up again, so drives removed from the project since the
            // pause are skipped.
            var drive = _projectManager.ActiveProject.Drives.FirstOrDefault(x => x.Drive.GuidString == guid);
            if (drive is not null) await drive.GoOnline().ConfigureAwait(false);
        }

        // Emptying the list keeps a later resume from reviving drives recorded by an earlier
        // pause.
        _pausedDriveComms.Clear();
    }
}

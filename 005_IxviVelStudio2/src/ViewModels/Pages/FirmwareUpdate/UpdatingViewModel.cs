/*
 * Runs a drive firmware update as one command and turns progress reports into bindable properties.
 * Callers set Drive, the module and the firmware paths before invoking the command. The command
 * takes the drive offline, then runs each phase only when its path is set: lift encoder, then
 * IO/power, then the Ethernet parts. It puts the drive back online if it was online before.
 * Progress reports go through the dispatcher to set the bar values, and a stage text is chosen
 * according to the phase that is running. Whatever the outcome, the command ends by navigating to
 * the Finished page with a status message.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using IxviVelStudio2.Resources.Strings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using System;
using System.Threading;
using System.Threading.Tasks;
using Wpf.Ui;
using System.Windows.Input;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate
{
    public partial class UpdatingViewModel : ObservableObject
    {
        private readonly IDriveDefinitionRepro _ddfRepro;

        private readonly IDispatcherService _dispatcher;

        private readonly INavigationService _navigationService;

        private readonly IServiceProvider _services;

        private static readonly ILogger Log = LogFactoryManager.CreateLogger(nameof(UpdatingViewModel));

        /// <summary>
        /// Replaced at the start of each Update, so Cancel signals only the current or most recent
        /// run.
        /// </summary>
        private CancellationTokenSource _cts = new();

        [ObservableProperty]
        private int _current;

        /// <summary>
        /// The last stage number shown. It starts at -1, so the first report of any stage rebuilds
        /// the stage texts.
        /// </summary>
        private int _currentStage = -1;

        /// <summary>
        /// These two flags tell SetStage which wording to use, and Update sets them around each
        /// phase. When both are false, SetStage uses the IO/power wording.
        /// </summary>
        private bool _isCurrentlyUpdatingEncoder;

        private bool _isCurrentlyUpdatingEthernet;

        [ObservableProperty]
        private bool _isIndeterminate;

        [ObservableProperty]
        private bool _isProgressVisible;

        /// <summary>
        /// Starts at 1, so the progress range is not empty before the first report arrives.
        /// </summary>
        [ObservableProperty]
        private int _maximum = 1;

        [ObservableProperty]
        private int _minimum;

        [ObservableProperty]
        private string _progressInfo = string.Empty;

        [ObservableProperty]
        private double _progressPercentage;

        [ObservableProperty]
        private string _stageDescription;

        [ObservableProperty]
        private string _stageReport;

        public UpdatingViewModel(INavigationService navigationService, IServiceProvider services, IDispatcherService dispatcher, IDriveDefinitionRepro ddfRepro)
        {
            _navigationService = navigationService;
            _services = services;
            _dispatcher = dispatcher;
            _ddfRepro = ddfRepro;
            // Progress<T> calls UpdateProgress on the synchronization context captured here, or on
            // the thread pool if there is none. UpdateProgress dispatches to the UI either way.
            Progress = new Progress<ProgressModel>(UpdateProgress);
        }

        public EthernetModule? DrivesEthernetModule { get; set; }

        public IDrive? Drive { get; set; }

        public string? IoFirmwarePath { get; set; }

        public string? PowerFirmwarePath { get; set; }

        public string? EncoderFirmwarePath { get; set; }

        public string? EthernetFirmwarePath { get; set; }

        public string? EthernetWebserverPath { get; set; }

        public string? EthernetProtocolPath { get; set; }

        private Progress<ProgressModel> Progress { get; }

        /// <summary>
        /// Copies every value of a report to the bound properties. Only when the stage number
        /// changes does it reformat the stage report from the current stage and the stage count,
        /// and pick a new description.
        /// </summary>
        private void UpdateProgress(ProgressModel model)
        {
            _dispatcher.Invoke(
                () =>
                {
                    Minimum = model.Minimum;
                    Current = model.Current;
                    Maximum = model.Maximum;
                    IsProgressVisible = !model.IsFinished;
                    IsIndeterminate = model.IsIndeterminate;
                    ProgressPercentage = model.Percentage;

                    if (_currentStage != model.CurrentStage)
                    {
                        _currentStage = model.CurrentStage;
                        StageReport = string.Format(AppStrings.FirmwareStageReport, model.CurrentStage, model.NumberOfStages);
                        SetStage(model.CurrentStage);
                    }
                });
        }

        /// <summary>
        /// The encoder uses stages 1 and 2. Ethernet uses stages 1 to 6 as download/apply pairs,
        /// with odd stages for download and even stages for apply. A stage number not listed keeps
        /// the previous description.
        /// </summary>
        private void SetStage(int stage)
        {
            if (_isCurrentlyUpdatingEncoder)
            {
                StageDescription = stage switch
                {
                    1 => AppStrings.EncoderDownloadStage,
                    2 => AppStrings.EncoderApplyStage,
                    _ => StageDescription
                };
            }
            else if (_isCurrentlyUpdatingEthernet)
            {
                switch (stage)
                {
                    case 1:
                    case 3:
                    case 5:
                        UpdateStageDescription(stage, AppStrings.EthernetFirmwareDownload, AppStrings.EthernetWebServerDownload, AppStrings.EthernetProtocolDownload);
                        break;

                    case 2:
                    case 4:
                    case 6:
                        UpdateStageDescription(stage, AppStrings.EthernetFirmwareApply, AppStrings.EthernetWebServerApply, AppStrings.EthernetProtocolApply);
                        break;
                }
            }
            else
            {
                // With no IO path, stages 1 and 2 use the power wording. With an IO path, stages 1
                // and 2 use the IO wording and stages 3 and 4 the power wording.
                StageDescription = stage switch
                {
                    1 => string.IsNullOrEmpty(IoFirmwarePath) ? AppStrings.PowerDownloadStage : AppStrings.IoDownloadStage,
                    2 => string.IsNullOrEmpty(IoFirmwarePath) ? AppStrings.PowerApplyStage : AppStrings.IoApplyStage,
                    3 => AppStrings.PowerDownloadStage,
                    4 => AppStrings.PowerApplyStage,
                    _ => StageDescription
                };
            }

            Log.LogDebug(StageDescription);
        }

        /// <summary>
        /// Picks the Ethernet part from the stage number and the paths that are set. Stages up to 2
        /// are firmware when a firmware path exists, stages up to 4 are the web server when that
        /// path exists, and anything else is the protocol. For example, with only web server and
        /// protocol paths, stages 1 and 3 map to the web server and stage 5 to the protocol.
        /// </summary>
        private void UpdateStageDescription(int stage, string firmwareDesc, string webServerDesc, string protocolDesc)
        {
            if (stage <= 2 && !string.IsNullOrEmpty(EthernetFirmwarePath))
                StageDescription = firmwareDesc;
            else if (stage <= 4 && !string.IsNullOrEmpty(EthernetWebserverPath))
                StageDescription = webServerDesc;
            else
                StageDescription = protocolDesc;
        }

        [RelayCommand]
        private async Task Update()
        {
            // A new source is created for each run because a cancelled CancellationTokenSource
            // stays cancelled.
            _cts = new();
            var isError = false;
            var status = AppStrings.FirmwareUpdated;
            try
            {
                // The using block disposes the cursor override on exit, including when an
                // exception propagates to the catch.
                using (new OverrideCursor(Cursors.Wait))
                {
                    // The online state is read before going offline, so only a drive that was
                    // online is reconnected at the end.
                    var wasDriveOnline = Drive!.OnlineMode == OnlineMode.OnLine;

                    // After this await the method may continue off the UI thread, so UI-bound work
                    // later goes through _dispatcher.
                    await Drive.GoOffLine().ConfigureAwait(false);

                    //
                    // Update legacy lifting encoder?
                    //

                    if (!string.IsNullOrEmpty(EncoderFirmwarePath))
                    {
                        var encoder = Drive.GetOptionByType(OptionType.Encoder);

                        _isCurrentlyUpdatingEncoder = true;
                        _isCurrentlyUpdatingEthernet = false;

                        //
                        // handle cases where an encoder has been added or removed since devices creation
                        //
                        if (encoder == null)
                        {
                            // Only an OptiDrive is asked to rescan its options before the encoder
                            // is looked up again.
                            if (Drive is OptiDrive opti)
                            {
                                await opti.CheckForOption();
                                encoder = Drive.GetOptionByType(OptionType.Encoder);
                            }
                        }
                        // If the encoder is still missing or is not a LiftEncoder, no encoder
                        // firmware is written and the method goes on to the next phase.
                        if (encoder is LiftEncoder legacy)
                        {
                            Log.LogInformation("Updating encoder with {0}",EncoderFirmwarePath);

                            await legacy.UpdateFirmware(Progress, _cts.Token, EncoderFirmwarePath);
                        }
                        _isCurrentlyUpdatingEncoder = false;
                        Log.LogInformation("Encoder update complete");
                    }

                    //
                    // Update Ip/CanOpen/power module Firmware
                    //
                    if (!string.IsNullOrEmpty(IoFirmwarePath) || !string.IsNullOrEmpty(PowerFirmwarePath))
                    {
                        // With both flags false, SetStage uses the IO/power wording for this
                        // phase.
                        _isCurrentlyUpdatingEncoder = false;
                        _isCurrentlyUpdatingEthernet = false;

                        Log.LogInformation("Updating drive with IO = {0}, power = {1}", IoFirmwarePath,PowerFirmwarePath);

                        await Drive.Update(_ddfRepro, IoFirmwarePath, PowerFirmwarePath, Progress, _cts.Token);

                        Log.LogInformation("Drive update complete");
                    }

                    //
                    // Update Ethernet Firmware
                    //

                    if (!string.IsNullOrEmpty(EthernetWebserverPath)
                        || !string.IsNullOrEmpty(EthernetFirmwarePath) || !string.IsNullOrEmpty(EthernetProtocolPath))
                    {
                        _isCurrentlyUpdatingEncoder = false;
                        _isCurrentlyUpdatingEthernet = true;
                        // If DrivesEthernetModule is null, awaiting the null result throws
                        // NullReferenceException, and the catch maps it to the unknown-error
                        // status.
                        await DrivesEthernetModule?.UpdateGen3FirmwareAsync(Progress, EthernetFirmwarePath, EthernetWebserverPath, EthernetProtocolPath, _cts.Token)!;
                        _isCurrentlyUpdatingEthernet = false;
                    }

                    //
                    // Reconnect drive if necessary
                    //
                    if (wasDriveOnline)
                    {
                        // This line is not reached after an exception, so after a failed or
                        // cancelled update the drive is left offline.
                        await Drive.GoOnLine().ConfigureAwait(false);
                    }
                }
            }
            catch (Exception ex)
            {
                // Cases are tested top to bottom, so an exception that matches several types gets
                // the first matching message. A TaskCanceledException is an
                // OperationCanceledException and reports cancellation.
                isError = true;
                switch (ex)
                {
                    case OperationCanceledException:
                        status = ErrorMessageStrings.UpdateCancelled;
                        break;

                    case FileWriteException writeException:
                        status = string.Format(ErrorMessageStrings.Prog_WriteFailure, writeException.Status);
                        break;

                    case InvalidOperationException:
                        status = ErrorMessageStrings.CouldNotCommunicate;
                        break;

                    case NoResponseException:
                        status = ErrorMessageStrings.NoResponse_Drive;
                        break;

                    case ProgrammingException progException:
                        status = GetProgrammingError(progException.Status);
                        break;

                    default:
                        status = ErrorMessageStrings.Prog_unknownError;
                        break;
                }

                Log.LogError(ex, status);
                try
                {
                    // Going offline is tried again after any failure. A failure here is only
                    // logged, so the finally block still navigates.
                    await Drive!.GoOffLine().ConfigureAwait(false);
                }
                catch (Exception offlineEx)
                {
                    Log.LogWarning(offlineEx, "Could not take drive offline after update error");
                }
            }
            finally
            {
                // Runs on success, error and cancellation alike. It resolves the Finished page
                // from the service provider, passes it the drive and outcome, and navigates to it,
                // on the dispatcher because ConfigureAwait(false) may have left the UI thread.
                _dispatcher.Invoke(() =>
                {
                    var finished = _services.GetRequiredService<Finished>();
                    finished.AttachDrive(Drive!);
                    finished.ViewModel.IsError = isError;
                    finished.ViewModel.Status = status;

                    _navigationService.Navigate(finished.GetType());
                });
            }
        }

        /// <summary>
        /// Four known statuses map to specific messages, and any other status is formatted into a
        /// generic failure message.
        /// </summary>
        private string GetProgrammingError(ProgrammingStatus progExceptionStatus)
        {
            return progExceptionStatus switch
            {
                ProgrammingStatus.DeviceMustBeInInhibitMode => ErrorMessageStrings.Prog_DeviceMustBeInInhibitMode,
                ProgrammingStatus.CannotFindDevice => ErrorMessageStrings.Prog_CannotFindDevice,
                ProgrammingStatus.InvalidUpdateMode => ErrorMessageStrings.Prog_InvalidUpdateMode,
                ProgrammingStatus.FileAndDeviceDoNoMatch => ErrorMessageStrings.Prog_FileAndDeviceDoNotMatch,
                _ => string.Format(ErrorMessageStrings.Prog_FailWithStatus, progExceptionStatus),
            };
        }

        [RelayCommand]
        private void Cancel()
        {
            // Signals only the token passed to the encoder, drive and Ethernet updates; GoOffLine
            // and GoOnLine take no token.
            _cts?.Cancel();
        }
    }
}

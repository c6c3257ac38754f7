/*
 * Backs the firmware update summary page. It holds the selected drive, its encoder option and
 * Ethernet module, and the firmware file chosen for each part. It rebuilds a one-line summary for
 * a part whenever the device side or the chosen file changes, and leaves that summary empty when
 * either is missing. Next is enabled or disabled from the drive's status, which is re-checked on
 * every StatusChanged event. Next hands the file paths to the Updating page and navigates there,
 * while Previous clears the drive and goes back; StartMonitoring and StopMonitoring create and
 * tear down a parameter monitor on the drive.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Wpf.Ui;

using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Extensions;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;

using IDispatcherService = BelsaBex.Ots.Services.IDispatcherService;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate
{
    public partial class UpdateSummaryViewModel : ObservableObject
    {
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<UpdateSummaryViewModel>();

        private readonly IDispatcherService _dispatcherService;
        private readonly INavigationService _navigationService;
        private readonly IServiceProvider _services;

        [ObservableProperty]
        private bool _canGoBack;

        /// <summary>
        /// Controls NextCommand's CanExecute, and because of NotifyPropertyChangedFor every change
        /// also raises a change notification for the inverse IsNextBlocked.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(IsNextBlocked))]
        private bool _canGoNext;

        /// <summary>
        /// Setting a non-null drive subscribes to its StatusChanged event, selects its encoder
        /// option and re-evaluates CanGoNext.
        /// </summary>
        [ObservableProperty]
        private IDrive? _drive;

        [ObservableProperty]
        private FirmwareFileInformation? _encoderFirmware;

        [ObservableProperty]
        private string? _encoderSummary;

        [ObservableProperty]
        private FirmwareFileInformation? _ioFirmware;

        [ObservableProperty]
        private string? _ioSummary;

        [ObservableProperty]
        private IOption? _option;

        [ObservableProperty]
        private FirmwareFileInformation? _powerFirmware;

        [ObservableProperty]
        private string? _powerSummary;

        [ObservableProperty]
        private EthernetModule? _drivesEthernetModule;

        [ObservableProperty]
        private FirmwareFileInformation? _enetFirmwareFile;

        [ObservableProperty]
        private string? _enetFirmwareSummary;

        [ObservableProperty]
        private FirmwareFileInformation? _enetWebserverFile;

        [ObservableProperty]
        private string? _enetWebserviceSummary;

        [ObservableProperty]
        private FirmwareFileInformation? _enetProtocolFile;

        [ObservableProperty]
        private string? _enetProtocolSummary;

        /// <summary>
        /// Read once per instance. Every summary fills it with argument 0 as the device-side
        /// version and argument 1 as the file's version.
        /// </summary>
        private string _updateSummaryFormatString = AppStrings.UpdateSummary;


        public UpdateSummaryViewModel(
            INavigationService navigationService,
            IServiceProvider services,
            IDispatcherService dispatcherService)
        {
            _navigationService = navigationService;
            _services = services;
            _dispatcherService = dispatcherService;
        }

        /// <summary>
        /// Set only by StartMonitoring and cleared by StopMonitoring.
        /// </summary>
        public IParameterMonitor? ParameterMontor { get; private set; }

        public bool IsNextBlocked => !CanGoNext;

        /// <summary>
        /// Re-queries PreviousCommand, whose CanExecute is bound to CanGoBack.
        /// </summary>
        partial void OnCanGoBackChanged(bool value)
        {
            PreviousCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// The re-query goes through the dispatcher because CanGoNext is also set from the drive's
        /// StatusChanged handler, not only from UI code.
        /// </summary>
        partial void OnCanGoNextChanged(bool value)
        {
            _dispatcherService.Invoke(() =>
            {
                NextCommand.NotifyCanExecuteChanged();
            });
        }

        /// <summary>
        /// The toolkit calls this one-argument overload before the two-argument one. A null drive
        /// changes nothing here, so Option and CanGoNext keep their last values. Assigning Option
        /// fires OnOptionChanged, which rebuilds the encoder summary.
        /// </summary>
        partial void OnDriveChanged(IDrive? value)
        {
            if (value is not null)
            {
                UpdateCanGoNext();
                value.StatusChanged += Value_StatusChanged;
                Option = value.GetOptionByType(OptionType.Encoder);
            }
        }

        /// <summary>
        /// Runs for every change, including null, so the IO and power summaries empty out when
        /// Previous clears the drive.
        /// </summary>
        partial void OnDriveChanged(IDrive? oldValue, IDrive? newValue)
        {
            UpdateIoSummary();
            UpdatePowerSummary();
        }

        partial void OnEncoderFirmwareChanged(FirmwareFileInformation? value)
        {
            UpdateEncoderSummary();
        }

        partial void OnIoFirmwareChanged(FirmwareFileInformation? value)
        {
            UpdateIoSummary();
        }

        partial void OnOptionChanged(IOption? value)
        {
            UpdateEncoderSummary();
        }

        partial void OnPowerFirmwareChanged(FirmwareFileInformation? value)
        {
            UpdatePowerSummary();
        }

        /// <summary>
        /// One module feeds all three Ethernet summaries, so a module change rebuilds each of them.
        /// </summary>
        partial void OnDrivesEthernetModuleChanged(EthernetModule? value)
        {
            UpdateEnetFirmwareSummary();
            UpdateEnetWebserverSummary();
            UpdateEnetProtocolSummary();
        }

        partial void OnEnetFirmwareFileChanged(FirmwareFileInformation? value)
        {
            UpdateEnetFirmwareSummary();
        }

        partial void OnEnetWebserverFileChanged(FirmwareFileInformation? value)
        {
            UpdateEnetWebserverSummary();
        }

        partial void OnEnetProtocolFileChanged(FirmwareFileInformation? value)
        {
            UpdateEnetProtocolSummary();
        }

        private void UpdateEnetFirmwareSummary()
        {
            if (DrivesEthernetModule is null)
            {
                EnetFirmwareSummary = string.Empty;
                return;
            }

            if (EnetFirmwareFile is null)
            {
                EnetFirmwareSummary = string.Empty;
                return;
            }

            // For example, a module Version of 1.2 and a file VersionNumber of 1.3 fill argument 0
            // with 1.2 and argument 1 with 1.3.
            EnetFirmwareSummary = string.Format(_updateSummaryFormatString,
                DrivesEthernetModule.Version,
                EnetFirmwareFile.VersionNumber);
        }

        private void UpdateEnetWebserverSummary()
        {
            if (DrivesEthernetModule is null)
            {
                EnetWebserviceSummary = string.Empty;
                return;
            }

            if (EnetWebserverFile is null)
            {
                EnetWebserviceSummary = string.Empty;
                return;
            }

            EnetWebserviceSummary = string.Format(_updateSummaryFormatString,
                DrivesEthernetModule.Version,
                EnetWebserverFile.VersionNumber);
        }

        private void UpdateEnetProtocolSummary()
        {
            if (DrivesEthernetModule is null)
            {
                EnetProtocolSummary = string.Empty;
                return;
            }

            if (EnetProtocolFile is null)
            {
                EnetProtocolSummary = string.Empty;
                return;
            }

            // The protocol line compares against the module's FieldbusVersion rather than its
            // Version, unlike the firmware and webserver lines.
            EnetProtocolSummary = string.Format(_updateSummaryFormatString,
                DrivesEthernetModule.FieldbusVersion,
                EnetProtocolFile.VersionNumber);
        }

        /// <summary>
        /// Needs both the drive's encoder option, which is picked when Drive is set, and a chosen
        /// encoder file.
        /// </summary>
        private void UpdateEncoderSummary()
        {
            if (Option is null)
            {
                EncoderSummary = string.Empty;
                return;
            }

            if (EncoderFirmware is null)
            {
                EncoderSummary = string.Empty;
                return;
            }

            EncoderSummary = string.Format(_updateSummaryFormatString,
                Option.Version,
                EncoderFirmware.VersionNumber);
        }

        private void UpdateIoSummary()
        {
            if (Drive is null)
            {
                IoSummary = string.Empty;
                return;
            }

            if (IoFirmware is null)
            {
                IoSummary = string.Empty;
                return;
            }

            // An OptiDrive shows the file version with as many fields as GetMaxNumberOfFields
            // gives. Any other drive type shows the legacy version form with the checksum
            // appended.
            if (Drive is OptiDrive)
            {
                IoSummary = string.Format(_updateSummaryFormatString,
                    Drive.IoVersion,
                    IoFirmware.VersionNumber.ToString(IoFirmware.VersionNumber.GetMaxNumberOfFields()));
            }
            else
            {
                // A checksum of ABCD appends " : ABCD". A null, empty or whitespace checksum
                // appends nothing.
                var checksum = string.IsNullOrWhiteSpace(IoFirmware.Checksum) ? string.Empty : " : " + IoFirmware.Checksum;
                IoSummary = string.Format(_updateSummaryFormatString,
                    Drive.IoVersion,
                    IoFirmware.VersionNumber.GetLegacyVersionNumber() + checksum);
            }
        }

        private void UpdatePowerSummary()
        {
            if (Drive is null)
            {
                PowerSummary = string.Empty;
                return;
            }

            if (PowerFirmware is null)
            {
                PowerSummary = string.Empty;
                return;
            }
            // Unlike the IO summary, power always uses the legacy version form, whatever the drive
            // type.
            var checksum = string.IsNullOrWhiteSpace(PowerFirmware.Checksum) ? string.Empty : " : " + PowerFirmware.Checksum;

            PowerSummary = string.Format(_updateSummaryFormatString,
                Drive.PowerVersion,
                PowerFirmware.VersionNumber.GetLegacyVersionNumber() + checksum);
        }

        private void Value_StatusChanged(object? sender, EventArgs e)
        {
            UpdateCanGoNext();
        }

        /// <summary>
        /// The legacy type is tested first, so a drive matching both types follows the legacy rule.
        /// A null drive, or a drive of any other type, leaves CanGoNext unchanged.
        /// </summary>
        private void UpdateCanGoNext()
        {
            //OptiDriveLegacy
            if (Drive is OptiDriveLegacy oldDrive)
            {
                // Next stays blocked while the Running flag is set in the status, even when other
                // flags are also set.
                CanGoNext = !oldDrive.Status.HasFlag(LegacyDriveStatus.Running);
            }
            else if (Drive is OptiDrive newDrive)
            {
                // For the newer drive type, only the BootloadMode flag blocks Next.
                CanGoNext = !newDrive.Status.HasFlag(DriveStatus.BootloadMode);
            }
        }

        /// <summary>
        /// Can be called when no monitor exists. The monitor is stopped before its handler is
        /// detached, and the property is always cleared at the end.
        /// </summary>
        public void StopMonitoring()
        {
            if (ParameterMontor is not null)
            {
                ParameterMontor.Stop();
                ParameterMontor.ParameterValueChanged -= _parameterMontor_ParameterValueChanged;
            }

            ParameterMontor = null;
        }

        /// <summary>
        /// Does nothing without a drive. Connection failures are logged and swallowed. If
        /// GetParameterMonitor throws, ParameterMontor keeps its previous value. If Start throws,
        /// the monitor stays assigned and subscribed, so StopMonitoring still cleans it up.
        /// </summary>
        public void StartMonitoring()
        {
            if (Drive is not null)
            {
                try
                {
                    ParameterMontor = Drive.GetParameterMonitor("Update summary");
                    ParameterMontor.ParameterValueChanged += _parameterMontor_ParameterValueChanged;
                    ParameterMontor.Start();
                }
                catch (BelsaBex.Communications.Exceptions.LostConnectionException ex) { Log.LogError(ex, "User could not connect for monitor (Lost connection)"); }
                catch (Exception e) { Log.LogError(e, "User could not connect for monitor"); }
            }
        }

        private void _parameterMontor_ParameterValueChanged(object? sender, ParameterChangedEventArgs e)
        {
        }

        /// <summary>
        /// Enabled only while CanGoNext is true, which depends on the drive's status flags.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoNext))]
        private void Next()
        {
            _dispatcherService.Invoke(() =>
            {
                // The Updating page is resolved from the service provider, and GetRequiredService
                // throws if it is not registered. Navigation then uses that page's runtime type.
                var updateDrive = _services.GetRequiredService<Views.Pages.FirmwareUpdate.Updating>();

                updateDrive.AttachDrive(Drive);

                // Any part without a chosen file passes a null path.
                updateDrive.ViewModel.IoFirmwarePath = IoFirmware?.FilePath;
                updateDrive.ViewModel.PowerFirmwarePath = PowerFirmware?.FilePath;
                updateDrive.ViewModel.EncoderFirmwarePath = EncoderFirmware?.FilePath;
                updateDrive.ViewModel.EthernetFirmwarePath = EnetFirmwareFile?.FilePath;
                updateDrive.ViewModel.EthernetWebserverPath = EnetWebserverFile?.FilePath;
                updateDrive.ViewModel.EthernetProtocolPath = EnetProtocolFile?.FilePath;
                // The Ethernet module object itself is passed on, not just a path.
                updateDrive.ViewModel.DrivesEthernetModule = DrivesEthernetModule;

                _navigationService.Navigate(updateDrive.GetType());
            });
        }

        /// <summary>
        /// Enabled only while CanGoBack is true.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGoBack))]
        private void Previous()
        {
            // Clearing the drive first empties the IO and power summaries through OnDriveChanged
            // before the page navigates back.
            Drive = null;
            _navigationService.GoBack();
        }
    }
}

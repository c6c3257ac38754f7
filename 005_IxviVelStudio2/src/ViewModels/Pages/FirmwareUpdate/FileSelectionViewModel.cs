/*
 * Runs the firmware-update file-selection page. The user picks IO, power, encoder and
 * Ethernet-module files for the attached drive, and the Next command turns the chosen paths into
 * FirmwareFileInformation objects for the UpdateSummary page. Setting Drive decides which
 * parameters to watch and whether an Ethernet module is present. StartMonitoring then subscribes
 * to a parameter monitor, whose power-source and option-type values decide whether power and
 * encoder updates are allowed and which warning shows. Every path property's change hook
 * recomputes CanGoNext, which gates NextCommand, and StopMonitoring stops the monitor and detaches
 * the handler that StartMonitoring attached.
 */
using System;
using System.Reflection;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Views.Pages.FirmwareUpdate;
using Wpf.Ui;

namespace IxviVelStudio2.ViewModels.Pages.FirmwareUpdate;

public partial class FileSelectionViewModel : ObservableObject
{
    private readonly IDispatcherService _dispatcherService;
    private readonly IMessageService _messageService;
    private readonly INavigationService _navigationService;
    private readonly IServiceProvider _services;
    /// <summary>
    /// Backs the CanExecute of NextCommand and is recomputed from CanWeGoToTheNextScreen whenever a
    /// path or the power source changes.
    /// </summary>
    [ObservableProperty] private bool _canGoNext;
    [ObservableProperty] private bool _canUpdateEthernetModule;

    /// <summary>
    /// True only when the drive's option id is 12547 and the power source is NO_SOURCE or
    /// POWER_24V; changing it also raises ShowPowerSourceWarning.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowPowerSourceWarning))]
    private bool _canUpdateEncoder;

    /// <summary>
    /// For OptiDrive it follows the monitored power source, and for OptiDriveLegacy it follows the
    /// configuration register. It gates SelectPowerFileCommand, counts toward CanGoNext and decides
    /// whether the power file is passed on.
    /// </summary>
    [ObservableProperty] [NotifyPropertyChangedFor(nameof(ShowPowerSourceWarning))]
    private bool _canUpdatePower;

    /// <summary>
    /// Last power source reported by the monitor; until a value arrives it keeps the enum's default
    /// value.
    /// </summary>
    private PowerSource _powerSource;

    [ObservableProperty] private string _powerSourceWarning = string.Empty;

    /// <summary>
    /// Identifier compared with ParameterChangedEventArgs.Parameter to route power-source updates;
    /// the legacy branch sets it to null.
    /// </summary>
    private ObjectIdentifier _powerSourceParameter;

    // Firmware File Information containers
    private FirmwareFileInformation _ioInfo;

    [ObservableProperty] private string _ioFilePath = string.Empty;
    private FirmwareFileInformation _powerInfo;

    [ObservableProperty] private string _powerFilePath = string.Empty;
    private bool _driveHasEncoder;
    private FirmwareFileInformation _encoderInfo;

    [ObservableProperty] private string _encoderFilePath = string.Empty;

    /// <summary>
    /// Last OptionType value reported by the monitor; CheckCanUpdateEncoder compares it with 12547.
    /// </summary>
    private ushort _optionId;
    private ObjectIdentifier _optionTypeParameter;

    /// <summary>
    /// Ethernet option found on the current drive, or null; it sets CanUpdateEthernetModule and is
    /// handed to the summary page.
    /// </summary>
    private EthernetModule _drivesEthernetModule;
    [ObservableProperty] private string _enetFirmwarePath = string.Empty;
    private FirmwareFileInformation _enetFirmwareFile;
    // Ethernet Module
    [ObservableProperty] private string _enetWebserverPath = string.Empty;
    private FirmwareFileInformation _enetWebserverFile;
    [ObservableProperty] private string _enetProtocolPath = string.Empty;
    private FirmwareFileInformation _enetProtocolFile;

    private IDrive _drive;

    public FileSelectionViewModel(INavigationService navigationService, IServiceProvider services,
        IMessageService messageService, IDispatcherService dispatcherService)
    {
        _navigationService = navigationService;
        _services = services;
        _messageService = messageService;
        _dispatcherService = dispatcherService;
    }

    /// <summary>
    ///     If we're supplied this, we get our information from it.
    /// </summary>
    public IDrive Drive
    {
        get => _drive;
        set
        {
            _drive = value;
            // Pattern switch on the drive's concrete type. A null drive or any other type matches
            // no case, so the parameter fields keep their earlier values.
            switch (_drive)
            {
                
                // Gen3
                case OptiDrive gen3:
                    // Looks the parameter up by name; if the manager or parameter is missing, the
                    // fixed IdlParameterObject(13, 28) is used so the power source can still be
                    // monitored.
                    _powerSourceParameter = value?.ParameterManager?.GetParameter("PowerSource")?.ObjectId ??
                                            // Fall back to the manual IDL ID number if we couldn't find it in the drive's parameter list.
                                            new IdlParameterObject(13, 28);
                    // Has no fallback: a null result means StartMonitoring skips OptionType,
                    // _optionId is never updated and encoder update stays off.
                    _optionTypeParameter = value?.ParameterManager?.GetParameter("OptionType")?.ObjectId;
                     break;
                    case OptiDriveLegacy gen2:
                        // A legacy drive allows power update unless its configuration register
                        // carries POWER_UPDATE_DISABLED; no monitor value is needed.
                        CanUpdatePower = !gen2.StatusData.ConfigurationRegister.HasFlag(ConfigurationRegisterFlags.POWER_UPDATE_DISABLED);
                        CanGoNext = CanWeGoToTheNextScreen();
                        NextCommand.NotifyCanExecuteChanged();
                        // Clearing both identifiers and zeroing the option id makes
                        // CheckCanUpdateEncoder yield false, because 0 is not 12547.
                        _optionTypeParameter = null;
                        _powerSourceParameter = null;
                        _driveHasEncoder = false;
                        _optionId = 0;
                        CheckCanUpdateEncoder();
                        break;
            }
            // Ethernet Module
            if (_drive is not null)
            {
                // Keeps the option only when it is an EthernetModule; any other result, including
                // null, clears the field.
                switch (_drive.GetOptionByType(OptionType.ETHERNET))
                {
                    case EthernetModule module:
                        _drivesEthernetModule = module;
                        break;
                    
                    default:
                        _drivesEthernetModule = null;
                        break;
                }
            }
            else
            {
                _drivesEthernetModule = null;
            }
            CanUpdateEthernetModule = _drivesEthernetModule != null;
        }
    }

    /// <summary>
    /// When power update is not allowed, the warning shows. When it is, the warning shows only if
    /// the drive has the encoder option but encoder update is blocked; for example, a legacy drive
    /// with power allowed gives false because _driveHasEncoder is false.
    /// </summary>
    public bool ShowPowerSourceWarning =>
        CanUpdatePower ? _driveHasEncoder && !CanUpdateEncoder : true;

    /// <summary>
    /// Null until StartMonitoring creates it, and set back to null by StopMonitoring.
    /// </summary>
    public IParameterMonitor ParameterMontor { get; private set; }

    public void StopMonitoring()
    {
        if (ParameterMontor != null)
        {
            ParameterMontor.Stop();
            ParameterMontor.ParameterValueChanged -= ParameterMonitor_ParameterValueChanged;
        }

        ParameterMontor = null;
    }

    public void StartMonitoring()
    {
        if (Drive is not null)
        {
            // Each call creates a new monitor and overwrites ParameterMontor.
            ParameterMontor = Drive.GetParameterMonitor("File selection");

            // The handler is attached before Start, so values reported as soon as monitoring
            // begins reach ParameterMonitor_ParameterValueChanged.
            ParameterMontor.ParameterValueChanged += ParameterMonitor_ParameterValueChanged;

            // Power source is watched at HIGH priority; OptionType is added only when the Drive
            // setter resolved it.
            ParameterMontor.AddParameter(_powerSourceParameter,
                ParameterPriority.HIGH);

            if (_optionTypeParameter is not null)
                ParameterMontor.AddParameter(_optionTypeParameter,
                    ParameterPriority.HIGH);

            // If Start throws, the error is swallowed and the page keeps its current flags.
            try
            {
                ParameterMontor.Start();
            }
            catch
            {
                // ignored
            }
        }
    }

    private void ParameterMonitor_ParameterValueChanged(object sender,
        ParameterChangedEventArgs e)
    {
        // Routes the update by comparing the reported identifier with the two stored identifiers;
        // other parameters are ignored.
        if (e.Parameter == _powerSourceParameter)
        {
            UpdatePowerSourceInfo(e);
        }
        else if (e.Parameter == _optionTypeParameter)
        {
            // The integer value is narrowed to ushort before the encoder check is re-evaluated.
            _optionId = (ushort)e.Value.AsInt;
            CheckCanUpdateEncoder();
        }
    }

    private void UpdatePowerSourceInfo(ParameterChangedEventArgs e)
    {
        // The integer maps to PowerSource. A value outside the four handled members reaches the
        // default branch and throws, after CanUpdatePower and the encoder flags have already been
        // updated.
        _powerSource = (PowerSource)e.Value.AsInt;

        // Power firmware is selectable only with no external source; for example, POWER_24V gives
        // false, which disables SelectPowerFileCommand and drops a chosen power file from
        // CanGoNext.
        CanUpdatePower = _powerSource == PowerSource.NO_SOURCE;
        CheckCanUpdateEncoder();

        // NO_SOURCE leaves this empty, which clears PowerSourceWarning below.
        var warning = "";
        switch (_powerSource)
        {
            case PowerSource.POWER_24V:
                warning = AppStrings.PowerSource_24v;
                break;
            case PowerSource.USB_POWER:
                warning = AppStrings.PowerSource_Usb;
                break;
            case PowerSource.BATTERY_BACKUP:
                warning = AppStrings.PowerSource_BatteryBackup;
                break;
            case PowerSource.NO_SOURCE:
                break;
            default:
                throw new ArgumentOutOfRangeException();
        }

        if (string.IsNullOrEmpty(warning))
            PowerSourceWarning = string.Empty;
        else
            PowerSourceWarning = string.Format(AppStrings.PowerSourceWarning, warning);

        // Re-evaluated here because CanWeGoToTheNextScreen depends on CanUpdatePower. The explicit
        // notify also refreshes the command when CanGoNext itself did not change.
        CanGoNext = CanWeGoToTheNextScreen();
        NextCommand.NotifyCanExecuteChanged();
    }

    private void CheckCanUpdateEncoder()
    {
        _driveHasEncoder = _optionId == 12547;
        // Encoder update needs no source or 24 V; for example, option 12547 with USB_POWER gives
        // CanUpdateEncoder false.
        var canUserEncoderUpdate = _powerSource is PowerSource.NO_SOURCE or PowerSource.POWER_24V;
        CanUpdateEncoder = _driveHasEncoder && canUserEncoderUpdate;
    }

    [RelayCommand]
    private void SelectIoFile()
    {
        string path;
        string initialDirectory;
        // Generations 1 and 2 share the Gen2 folder and generation 3 uses the Gen3 folder; any
        // other generation passes an empty initial directory.
        switch (Drive.Generation)
        {
            case >= 1 and <= 2:
                initialDirectory = OptiToolDirectories.Gen2DriveFirmware;
                break;
            
            case 3:
                initialDirectory = OptiToolDirectories.Gen3DriveFirmware;
                break;
            
            default:
                initialDirectory = "";
                break;

        }
        
        path = _messageService.ShowFileOpenDialog(Drive.IoFirmwareExtension,
            FileExtensionStrings.IoFirmwareDesc, initialDirectory);

        // An empty result, such as a cancelled dialog, clears _ioInfo and leaves IoFilePath
        // unchanged.
        if (string.IsNullOrEmpty(path))
        {
            _ioInfo = null;
            return;
        }

        try
        {
            // Generation 3 IO files are not parsed here; Next wraps them with version 0.0.0.0. For
            // other generations, IoFilePath is set only if GetFileinformation does not throw.
            if (Drive.Generation != 3)
            {
                _ioInfo = Drive.GetFileinformation(path);
            }
            IoFilePath = path;
        }
        catch
        {
            // On failure the previous IoFilePath is kept, so CanGoNext is unchanged.
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_IO, AppStrings.ErrorCaption);
        }
    }

    /// <summary>
    /// Enabled only while CanUpdatePower is true; OnCanUpdatePowerChanged re-raises
    /// CanExecuteChanged when that flag flips.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanUpdatePower))]
    private void SelectPowerFile()
    {
        string path;
        
        string initialDirectory;
        switch (Drive.Generation)
        {
            case >= 1 and <= 2:
                initialDirectory = OptiToolDirectories.Gen2DriveFirmware;
                break;
            
            case 3:
                initialDirectory = OptiToolDirectories.Gen3DriveFirmware;
                break;
            
            default:
                initialDirectory = "";
                break;

        }
        path = _messageService.ShowFileOpenDialog(Drive.DspFirmwareExtension,
            FileExtensionStrings.PowerFirmwareDesc, initialDirectory);

        if (string.IsNullOrEmpty(path))
        {
            _powerInfo = null;
            return;
        }

        try
        {
            // The file is parsed first, and PowerFilePath is assigned only after parsing succeeds.
            _powerInfo = Drive.GetFileinformation(path);
            PowerFilePath = path;
        }
        catch
        {
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_Power, AppStrings.ErrorCaption);
        }
    }

    [RelayCommand]
    private void SelectEncoderFile()
    {
        // Opens in the Gen3 folder whatever the drive generation, and the file is not parsed; Next
        // builds its information.
        var path = _messageService.ShowFileOpenDialog(FileExtensionStrings.EncoderFirmwareExtension,
            FileExtensionStrings.EncoderFirmwareDesc, OptiToolDirectories.Gen3DriveFirmware);

        if (string.IsNullOrEmpty(path))
        {
            _encoderInfo = null;
            return;
        }

        try
        {
            EncoderFilePath = path;
        }
        catch
        {
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_Encoder, AppStrings.ErrorCaption);
        }
    }
    [RelayCommand]
    private void SelectEthernetFirmwareFile()
    {
        // Only the path is stored here; Next wraps it as an ETHERNET file. A cancelled dialog
        // leaves EnetFirmwarePath as it was.
        var path = _messageService.ShowFileOpenDialog(FileExtensionStrings.Gen3EthernetFirmwareExtension,
            FileExtensionStrings.Gen3EthernetFirmwareDesc, OptiToolDirectories.Gen3DriveFirmware);

        if (string.IsNullOrEmpty(path))
        {
            _encoderInfo = null;
            return;
        }
        try
        {
            EnetFirmwarePath = path;
        }
        catch
        {
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_Ethernet, AppStrings.ErrorCaption);
        }
    }
    [RelayCommand]
    private void SelectEthernetWebserviceFile()
    {
        // Same flow as the Ethernet firmware picker, using the webserver extension and
        // description.
        var path = _messageService.ShowFileOpenDialog(FileExtensionStrings.Gen3EthernetWebExtension,
            FileExtensionStrings.Gen3EthernetWebDesc, OptiToolDirectories.Gen3DriveFirmware);

        if (string.IsNullOrEmpty(path))
        {
            _encoderInfo = null;
            return;
        }
        try
        {
            EnetWebserverPath = path;
        }
        catch
        {
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_Ethernet_Webservice, AppStrings.ErrorCaption);
        }
    }
    [RelayCommand]
    private void SelectEthernetProtocolFile()
    {
        // Same flow as the Ethernet firmware picker, using the protocol extension and description.
        var path = _messageService.ShowFileOpenDialog(FileExtensionStrings.Gen3EthernetProtocolExtension,
            FileExtensionStrings.Gen3EthernetProtocolDesc, OptiToolDirectories.Gen3DriveFirmware);

        if (string.IsNullOrEmpty(path))
        {
            _encoderInfo = null;
            return;
        }
        try
        {
            EnetProtocolPath = path;
        }
        catch
        {
            MessageBox.Show(ErrorMessageStrings.Prog_InvalidFile_Ethernet_Protocol, AppStrings.ErrorCaption);
        }
    }

    /// <summary>
    /// Determines if we're able to continue. Returns true if at least one file has been selected.
    /// </summary>
    /// <returns></returns>
    private bool CanWeGoToTheNextScreen()
    {
        // A power file counts only while CanUpdatePower holds; for example, a chosen power file
        // with the source switching to POWER_24V and no other path returns false.
        if (!string.IsNullOrEmpty(PowerFilePath) && CanUpdatePower)
        {
            return true;
        }
        if (!string.IsNullOrEmpty(IoFilePath))
        {
            return true;
        }
        if (!string.IsNullOrEmpty(EncoderFilePath))
        {
            return true;
        }
        if (!string.IsNullOrEmpty(EnetFirmwarePath))
        {
            return true;
        }
        if (!string.IsNullOrEmpty(EnetProtocolPath))
        {
            return true;
        }
        if(!string.IsNullOrEmpty(EnetWebserverPath))
        {
            return true;
        }

        return false;
    }
    /// <summary>
    /// Generated hook; it fires only when the value actually changes, so NextCommand re-queries
    /// CanExecute.
    /// </summary>
    partial void OnCanGoNextChanged(bool value)
    {
        NextCommand.NotifyCanExecuteChanged();
    }

    /// <summary>
    /// Keeps the power-file button's enabled state in step with CanUpdatePower.
    /// </summary>
    partial void OnCanUpdatePowerChanged(bool value)
    {
        SelectPowerFileCommand.NotifyCanExecuteChanged();
    }
    partial void OnIoFilePathChanged(string value)
    {
        // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }
    partial void OnPowerFilePathChanged(string value)
    {
         // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }
    partial void OnEncoderFilePathChanged(string value)
    {
        // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }

    partial void OnEnetFirmwarePathChanged(string value)
    {
        // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }
    partial void OnEnetWebserverPathChanged(string value)
    {
        // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }
    partial void OnEnetProtocolPathChanged(string value)
    {
        // If the file path changes, we need to check if we can go to the next screen.
        CanGoNext = CanWeGoToTheNextScreen();
    }
    /// <summary>
    /// Rebuilds every file information object from the current path properties, so the data handed
    /// on matches the final selection rather than whatever the pickers cached.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanGoNext))]
    private void Next()
    {
        try
        {
            if (string.IsNullOrEmpty(IoFilePath) == false)
            {   
                if(Drive.Generation != 3)
                {
                    _ioInfo = Drive.GetFileinformation(IoFilePath);
                }
                else
                {
                    _ioInfo = new FirmwareFileInformation(IoFilePath, Version.Parse("0.0.0.0"), FirmwareFileType.DRIVE, "");
                }
                
            }
            else
            {
                _ioInfo = null;
            }

            if (string.IsNullOrEmpty(PowerFilePath) == false)
            {
                _powerInfo = Drive.GetFileinformation(PowerFilePath);
            }
            else
            {
                _powerInfo = null;
            }

            if (string.IsNullOrEmpty(EncoderFilePath) == false)
            {
                _encoderInfo = new FirmwareFileInformation(EncoderFilePath, Version.Parse("0.0.0.0"), FirmwareFileType.ENCODER, "");
            }
            else
            {
                _encoderInfo = null;
            }
            if(string.IsNullOrEmpty(EnetFirmwarePath))
            {
                _enetFirmwareFile = null;
            }
            else
            {
                // All three Ethernet files use FirmwareFileType.ETHERNET; they are told apart only
                // by the summary property they are assigned to.
                _enetFirmwareFile = new FirmwareFileInformation(EnetFirmwarePath, Version.Parse("0.0.0.0"), FirmwareFileType.ETHERNET, "");
            }
            if(string.IsNullOrEmpty(EnetProtocolPath))
            {
                _enetProtocolFile = null;
            }
            else
            {
                _enetProtocolFile = new FirmwareFileInformation(EnetProtocolPath, Version.Parse("0.0.0.0"), FirmwareFileType.ETHERNET, "");
            }
            if(string.IsNullOrEmpty(EnetWebserverPath))
            {
                _enetWebserverFile = null;
            }
            else
            {
                _enetWebserverFile = new FirmwareFileInformation(EnetWebserverPath, Version.Parse("0.0.0.0"), FirmwareFileType.ETHERNET, "");
            }
                
        }
        
        
        catch
        {
            // Any failure while building the file information shows a generic error without
            // awaiting it and stays on this page.
            _messageService.ShowErrorAsync(ErrorMessageStrings.Prog_InvalidFile_Generic, AppStrings.ErrorCaption);
            return;
        }

        // Resolving the page, filling its view model and navigating run through the dispatcher
        // service.
        _dispatcherService.Invoke(() =>
        {
            // Resolved from the service container, so whether this is a fresh page depends on how
            // UpdateSummary is registered.
            var updateSummary = _services.GetRequiredService<UpdateSummary>();
            updateSummary.AttachDrive(Drive);
            updateSummary.ViewModel.IoFirmware = _ioInfo;

            // Encoder and power files are dropped if their flags are false at this moment, even
            // when a path was selected.
            updateSummary.ViewModel.EncoderFirmware = CanUpdateEncoder ? _encoderInfo : null;
            updateSummary.ViewModel.PowerFirmware = CanUpdatePower ? _powerInfo : null;
            // Ethernet Module
            updateSummary.ViewModel.DrivesEthernetModule = _drivesEthernetModule;
            updateSummary.ViewModel.EnetFirmwareFile = _enetFirmwareFile;
            updateSummary.ViewModel.EnetProtocolFile = _enetProtocolFile;
            updateSummary.ViewModel.EnetWebserverFile = _enetWebserverFile;

            // Lets the summary page navigate back to this selection page.
            updateSummary.ViewModel.CanGoBack = true;

            _navigationService.Navigate(updateSummary.GetType());
        });
    }

    [RelayCommand]
    private void Previous()
    {
        // Clearing Drive also clears the Ethernet module and CanUpdateEthernetModule before
        // returning; monitoring is not stopped here.
        Drive = null;
        _navigationService.GoBack();
    }
}

/*
 * Walks the user through a chain of choices: drive type, firmware version, power unit, voltage,
 * power rating and size. Each change handler clears the lists below it and refills them from the
 * model. Whenever exactly one entry remains it is selected automatically, which fires the next
 * handler, so one choice can ripple down the chain. A nonzero size resolves the rating that
 * CreateNewVirtualDrive needs, along with type and version, to build a drive and place it in a
 * project. The last successful choices are saved as XML and replayed by LoadSettings in chain
 * order, because each assignment fills the list the next search relies on.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications.Enums;
using BelsaBex.FileUtilities;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Models;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Project;
using IdlVersion = BelsaBex.UserFiles.IdlVersion;
using PowerInformation = BelsaBex.Ots.Models.PowerInformation;
using VoltageInformation = BelsaBex.Ots.Models.VoltageInformation;

namespace IxviVelStudio2.ViewModels;

public partial class VirtualDriveSetupViewModel : ObservableObject
{
    private static readonly Microsoft.Extensions.Logging.ILogger Log = LogFactoryManager.CreateLogger("VirtualDriveSetupViewModel");
    private readonly IDriveDefinitionRepro _ddfRepro;
    private readonly IProjectManager _projectManager;
    private readonly ILuaServiceFactory _luaServicesFactory;
    private readonly IParameterFavouritesService _favouritesService;
    private readonly IVirtualDriveSetupModel _model;
    private readonly XmlDataProcessor _xmlProcessor = new();

    /// <summary>
    /// Invoked only after a drive has been created; the null-conditional call lets it stay unset.
    /// </summary>
    public Close CloseWindow;

    [ObservableProperty]
    private string _driveName = string.Empty;

    /// <summary>
    /// Only IsKwSelected decides the unit and triggers a voltage refill; this flag just raises
    /// SelectedPowerUnit notifications.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedPowerUnit))]
    private bool _isHpSelected;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedPowerUnit))]
    private bool _isKwSelected = true;

    [ObservableProperty]
    private DriveTypeInformation _selectedDriveType;

    /// <summary>
    /// Plain field rather than an observable property; OnSelectedSizeChanged sets it, and while it
    /// is null the create command does nothing.
    /// </summary>
    private Rating _selectedRating;

    [ObservableProperty]
    private int _selectedSize;

    [ObservableProperty]
    private PowerInformation _selectedPowerRating;

    [ObservableProperty]
    private IdlVersion _selectedVersion;

    [ObservableProperty]
    private VoltageInformation _selectedVoltage;

    public VirtualDriveSetupViewModel(IDriveDefinitionRepro ddfRepro, IProjectManager projectManager, ILuaServiceFactory luaServicesFactory, IParameterFavouritesService favouritesService)
    {
        _ddfRepro = ddfRepro;
        _projectManager = projectManager;
        _luaServicesFactory = luaServicesFactory;
        _favouritesService = favouritesService;
        _model = new VirtualDriveSetupModel(ddfRepro);

        // Populate data
        foreach (var info in _model.DriveTypes(OrderBy.DateOfCreation))
        {
            AvailableDriveTypes.Add(info);
        }

        // Assigning here runs OnSelectedDriveTypeChanged, which can cascade down the chain.
        if (AvailableDriveTypes.Count == 1)
            SelectedDriveType = AvailableDriveTypes[0];

        // Runs after the drive types are filled so a saved type name can be matched against them.
        LoadSettings();
    }

    public ObservableCollection<int> AvailableSizes { get; } = [];
    public ObservableCollection<DriveTypeInformation> AvailableDriveTypes { get; } = [];
    public ObservableCollection<IdlVersion> AvailableFirmwareVersions { get; } = [];
    public ObservableCollection<VoltageInformation> AvailableVoltages { get; } = [];
    public ObservableCollection<PowerInformation> AvailablePowerRatings { get; } = [];

    public PowerUnit SelectedPowerUnit => IsKwSelected ? PowerUnit.kW : PowerUnit.Hp;

    /// <summary>
    /// OnSelectedVersionChanged also calls this, so a unit switch or a version switch both rebuild
    /// voltages for the current type, version and unit.
    /// </summary>
    partial void OnIsKwSelectedChanged(bool value)
    {
        AvailablePowerRatings.Clear();
        AvailableVoltages.Clear();

        // Voltages depend on a chosen version, so without one the voltage list stays empty.
        if (SelectedVersion != null)
        {
            foreach (var info in _model.GetVoltages(SelectedDriveType, SelectedVersion, value))
            {
                AvailableVoltages.Add(info);
            }
        }

        // A single voltage is selected automatically, which fills the power ratings through
        // OnSelectedVoltageChanged.
        if (AvailableVoltages.Count == 1)
        {
            SelectedVoltage = AvailableVoltages[0];
        }
    }

    /// <summary>
    /// Everything below the drive type is cleared so no voltage or power from the previous type can
    /// remain on offer.
    /// </summary>
    partial void OnSelectedDriveTypeChanged(DriveTypeInformation value)
    {
        AvailablePowerRatings.Clear();
        AvailableVoltages.Clear();
        AvailableFirmwareVersions.Clear();

        foreach (var ver in _model.GetAvailableVersions(value))
        {
            AvailableFirmwareVersions.Add(ver);
        }

        if (AvailableFirmwareVersions.Count == 1)
        {
            SelectedVersion = AvailableFirmwareVersions[0];
        }
    }

    /// <summary>
    /// Zero is the reset value that OnSelectedPowerRatingChanged assigns, and it drops the rating
    /// so a stale one cannot be used.
    /// </summary>
    partial void OnSelectedSizeChanged(int value)
    {
        if (value == 0)
        {
            _selectedRating = null!;
            return;
        }

        // Every current selection feeds the lookup, so the rating reflects the whole chain, not
        // just the size.
        _selectedRating = _model.GetSelectedDriveRating(SelectedDriveType, SelectedVersion, IsKwSelected, SelectedVoltage, SelectedPowerRating, SelectedSize);
    }

    partial void OnSelectedPowerRatingChanged(PowerInformation value)
    {
        AvailableSizes.Clear();
        // Resetting to 0 before the refill drops the rating from the previous power choice.
        SelectedSize = 0;
        if (value != null)
        {
            foreach (var size in _model.GetSizes(SelectedDriveType, SelectedVersion, SelectedVoltage, value))
            {
                AvailableSizes.Add(size);
            }
        }

        if (AvailableSizes.Count == 1)
        {
            SelectedSize = AvailableSizes[0];
        }
    }

    partial void OnSelectedVersionChanged(IdlVersion value)
    {
        OnIsKwSelectedChanged(IsKwSelected);
    }

    partial void OnSelectedVoltageChanged(VoltageInformation value)
    {
        AvailablePowerRatings.Clear();
        if (value != null)
        {
            foreach (var power in _model.GetPowers(SelectedDriveType, SelectedVersion, IsKwSelected, value))
            {
                AvailablePowerRatings.Add(power);
            }
        }

        if (AvailablePowerRatings.Count == 1)
        {
            SelectedPowerRating = AvailablePowerRatings[0];
        }
    }

    /// <summary>
    /// The toolkit generates CreateNewVirtualDriveCommand from this method for the view to bind.
    /// </summary>
    [RelayCommand]
    private void CreateNewVirtualDrive()
    {
        // Incomplete selections return silently and leave the window open.
        if (string.IsNullOrEmpty(SelectedDriveType?.TypeName))
            return;

        if (SelectedVersion is null)
            return;

        if (_selectedRating is null)
            return;

        IDrive? drive = null;

        // A legacy definition takes precedence; the standard definition is tried only when none
        // exists. If neither exists, no drive is made and the window stays open.
        var newDef = _model.GetLegacyDefinition(SelectedDriveType, SelectedVersion);
        if (newDef != null)
        {
            drive = DriveFactory.CreateFromVirtualDrive(_favouritesService, _luaServicesFactory.GetNewService(true), newDef, SelectedDriveType.TypeName, _selectedRating, DriveName);
        }
        else
        {
            var def = _model.GetDefinition(SelectedDriveType, SelectedVersion);
            if (def != null)
            {
                drive = DriveFactory.CreateFromVirtualDrive(_favouritesService, _luaServicesFactory.GetNewService(true), def, SelectedDriveType.TypeName, _selectedRating, DriveName);
            }
        }

        if (drive is not null)
        {
            // With no active project, a new project is opened that holds just this drive.
            if (_projectManager.ActiveProject == null)
            {
                _projectManager.OpenProject([drive]);
            }
            else
            {
                _projectManager.ActiveProject.AddNewDrive(drive);
            }

            // A failed save is only logged, so the drive stays added and the window still closes.
            try
            {
                SaveSettings();
            }
            catch (Exception err)
            {
                Log.LogError(err, "Failed to save virtual drive settings");
            }
            CloseWindow?.Invoke();
        }
    }

    private void SaveSettings()
    {
        var settings = new VirtualDriveSettingsStorage
        {
            Name = DriveName,
            Rating = _selectedRating,
            Type = SelectedDriveType.TypeName,
            Version = (IdlVersionXml)SelectedVersion
        };
        var bytes = _xmlProcessor.SerializeXmlData(settings, false);
        File.WriteAllBytes(VirtualDriveSettingsStorage.FileName, bytes);
    }

    /// <summary>
    /// A missing file or data that deserialises to null leaves the default selections in place.
    /// </summary>
    private void LoadSettings()
    {
        if (!File.Exists(VirtualDriveSettingsStorage.FileName))
            return;

        var bytes = File.ReadAllBytes(VirtualDriveSettingsStorage.FileName);
        var data = _xmlProcessor.DeserialiseXmlData<VirtualDriveSettingsStorage>(bytes);

        if (data == null) return;

        DriveName = data.Name ?? "";

        // If no saved type name matches, the current selection, possibly the auto-selected one, is
        // kept.
        foreach (var drive in AvailableDriveTypes)
        {
            if (drive.TypeName == data.Type)
            {
                SelectedDriveType = drive;
                break;
            }
        }

        foreach (var version in AvailableFirmwareVersions)
        {
            if ((IdlVersionXml)version == data.Version)
            {
                SelectedVersion = version;
                break;
            }
        }

        // Without a saved rating, only the name, type and version are restored.
        if (data.Rating == null) return;

        // IsKwSelected starts as true, so only a saved Hp unit raises a change, and that change
        // rebuilds the voltages for horsepower.
        IsKwSelected = data.Rating.PowerUnit == PowerUnitXml.Kw;
        IsHpSelected = data.Rating.PowerUnit == PowerUnitXml.Hp;

        foreach (var voltage in AvailableVoltages)
        {
            // Voltage and phase count must both match; for example, a saved rating with 3 input
            // phases matches only entries whose IsSinglePhase is false.
            if (voltage.Voltage == data.Rating.Voltage && voltage.IsSinglePhase == (data.Rating.InputPhases == 1))
            {
                SelectedVoltage = voltage;
                break;
            }
        }

        foreach (var power in AvailablePowerRatings)
        {
            if (power.Power == data.Rating.Power && power.PowerUnit == data.Rating.PowerUnit)
            {
                SelectedPowerRating = power;
                break;
            }
        }

        // Setting the matching size runs OnSelectedSizeChanged, which resolves the rating so the
        // create command can proceed.
        foreach (var size in AvailableSizes)
        {
            if (size == data.Rating.Size)
            {
                SelectedSize = size;
                break;
            }
        }
    }
}

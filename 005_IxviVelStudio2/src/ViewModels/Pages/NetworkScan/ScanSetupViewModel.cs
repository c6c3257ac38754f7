using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Models;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Services;
using IxviVelStudio2.Views.Pages.NetworkScan;
using Wpf.Ui;

namespace IxviVelStudio2.ViewModels.Pages.NetworkScan;

/// <summary>
/// View for configuring scanning.
/// </summary>
public partial class ScanSetupViewModel : ObservableObject
{
    #region Construction/Destruction

    /// <summary>
    /// Constructor.
    /// </summary>
    /// <param name="services"></param>
    /// <param name="navigationService"></param>
    /// <param name="branding"></param>
    /// <param name="dispatcherService"></param>
    public ScanSetupViewModel(IServiceProvider services, INavigationService navigationService, IBranding branding,
        IDispatcherService dispatcherService)
    {
        // Dependencies are stored before Refresh runs, because Refresh uses the dispatcher-free
        // discovery and settings members and must find them ready.
        _services = services;
        _navigationService = navigationService;
        _dispatcherService = dispatcherService;
        
        Refresh();
        RefreshBaudRates();
        Settings.GenerateSettingString();

        // The stepper is seeded from the settings before the handler is attached, so this first
        // assignment does not write back into Settings.MaxAddress.
        MaxAddressStepperModel.Value = Settings.MaxAddress;
        MaxAddressStepperModel.ValueChanged += MaxAddressStepperModelValueChanged;
        // Supported flags only ever go from false to true here, so this must run once on a fresh
        // instance.
        GetCommsSupportStatusFromBranding(branding);
    }

    private void GetCommsSupportStatusFromBranding(IBranding branding)
    {
        // Bluetooth is offered only in dev mode, even when the branding supports BLE or classic
        // Bluetooth.
        if (CommandLineArgsService.Instance.IsInDevMode)
        {
            if (branding.SupportBle || branding.SupportBtClassic)
            {
                IsBluetoothSupported = true;
            }
        }

        // Either USB or plain wired support enables the wired options.
        if (branding.SupportUsb || branding.SupportWired)
        {
            IsWiredSupported = true;
        }

        if (branding.SupportEthernet)
        {
            IsEthernetSupported = true;
        }
    }
    #endregion

    #region Event Handling

    private void MaxAddressStepperModelValueChanged(object? sender, EventArgs e)
    {
        // The stepper holds a double, and the cast truncates toward zero, so 12.9 becomes 12.
        Settings.MaxAddress = (int)MaxAddressStepperModel.Value;
    }

    #endregion
    #region Public Properties

    /// <summary>
    /// Indicates whether or not to add compatible drives when they are identified.
    /// </summary>
    public bool AddToProject { get; set; } = true;
    /// <summary>
    /// Gets the Max address stepper model.
    /// </summary>
    public DoubleStepperControlModel MaxAddressStepperModel { get; } = new(0,1,1,247,0);
    /// <summary>
    /// Gets the settings.
    /// </summary>
    public ScanSettings Settings { get; } = new();
    /// <summary>
    /// Gets the serial port configuration options.
    /// </summary>
    public ObservableCollection<SerialPortInformation> SerialPorts { get; } = new();
    /// <summary>
    /// Gets the available baud rate configuration options.
    /// </summary>
    public ObservableCollection<string> BaudRates { get; } = new();
    /// <summary>
    /// Gets the available ethernet end point configuration options.
    /// </summary>
    public ObservableCollection<string> LocalEndPoints { get; } = new();
    /// <summary>
    /// Indicates whether or not wired comms are supported.
    /// </summary>
    [ObservableProperty]
    private bool _isWiredSupported;
    /// <summary>
    /// Indicates whether or not ethernet comms are supported.
    /// </summary>
    [ObservableProperty]
    private bool _isEthernetSupported;
    /// <summary>
    /// Indicates whether or not bluetooth comms are supported.
    /// </summary>
    [ObservableProperty]
    private bool _isBluetoothSupported;
    #endregion

    #region Presentation
    
    private void RefreshBaudRates()
    {
        // The dummy entry always sits first, ahead of the real baud rates, so the drop-down has a
        // placeholder entry.
        BaudRates.Clear();
        BaudRates.Add(Settings.DummyBaudRate);

        foreach (int baud in Settings.AvailableBaudRates)
        {
            BaudRates.Add(baud.ToString());
        }
    }
    /// <summary>
    /// Updates the drop-down of available serial ports.
    /// </summary>
    [RelayCommand]
    private void RefreshSerialPorts()
    {
        // The selection is remembered and cleared before the list is rebuilt, so the bound combo
        // box does not point at an item that is being removed. It is restored afterwards, once the
        // list is complete.
        SerialPortInformation? selected = Settings.SelectedSerialPort;

        Settings.SelectedSerialPort = null;

        SerialPorts.Clear();
        SerialPorts.Add(Settings.DummyPort);

        foreach (SerialPortInformation serialPort in CommsConnection.AvailableSerialPorts)
        {
            // Only Unknown and Bluetooth-type ports are listed here, so USB ports never appear in
            // this drop-down.
            switch (serialPort.PortType)
            {
                case SerialPortType.Unknown:
                case SerialPortType.Bluetooth:
                case SerialPortType.BluetoothLE:
                    SerialPorts.Add(serialPort);
                    break;
            }
        }

        Settings.SelectedSerialPort = selected;
    }
    /// <summary>
    /// Updates the drop-down of available ethernet end point options.
    /// </summary>
    [RelayCommand]
    private void RefreshEthernetEndPoints()
    {
        // This uses the same remember, clear and restore order as RefreshSerialPorts. An empty
        // string stands for no selection while the list is rebuilt.
        string selected = Settings.SelectedEndPoint;

        Settings.SelectedEndPoint = "";

        LocalEndPoints.Clear();
        LocalEndPoints.Add(Settings.DummyEndPoint);

        foreach (string ip in _discovery.DiscoverLocalIpAddresses())
        {
            LocalEndPoints.Add(ip);
        }

        Settings.SelectedEndPoint = selected;
    }
    /// <summary>
    /// Updates all drop-downs.
    /// </summary>
    [RelayCommand]
    private void Refresh()
    {
        // Ethernet end points are rebuilt before serial ports, and each refresh keeps its own
        // previous selection.
        RefreshEthernetEndPoints();
        RefreshSerialPorts();
    }
    /// <summary>
    /// Navigates to the scan view with the selected settings.
    /// </summary>
    [RelayCommand]
    private void Scan()
    {
        _dispatcherService.Invoke(() =>
        {
            // Lists are refreshed just before scanning, so the end points passed below reflect the
            // current adapters.
            Refresh();

            var scanning = _services.GetRequiredService<DriveScanning>();
            scanning.ViewModel.AddToProject = AddToProject;
            // Unlike the drop-down, the scan list also includes USB ports, and it is read directly
            // from CommsConnection rather than from SerialPorts.
            IEnumerable<SerialPortInformation> serialPorts = CommsConnection.AvailableSerialPorts.Where(p =>
                p.PortType is SerialPortType.Usb or SerialPortType.Unknown or SerialPortType.Bluetooth
                    or SerialPortType.BluetoothLE);

            // LocalEndPoints is passed as the live collection, including its dummy first entry.
            scanning.ViewModel.Scan(Settings, serialPorts, LocalEndPoints);
            // The scanning page is configured before navigation, so its view model already holds
            // the settings when it appears.
            _navigationService.NavigateWithHierarchy(scanning.GetType());
        });
    }
    #endregion
    #region Private Members

    private readonly INavigationService _navigationService;
    private readonly IDispatcherService _dispatcherService;
    private readonly IServiceProvider _services;
    private readonly CommsDeviceDiscoverer _discovery = new();
    #endregion
}

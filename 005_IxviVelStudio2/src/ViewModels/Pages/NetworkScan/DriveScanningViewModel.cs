/*
 * Runs the page that scans for drives and connects to the chosen ones. Scan starts one discovery
 * task per selected and branded medium: USB, RS485 serial and Ethernet, plus Bluetooth classic and
 * BLE in dev mode. The discovery service reports results through events. These fill the Ethernet
 * and BLE lists and, through AddDrive, the DiscoveredDrives collection. Connect reads parameters
 * from the selected drives and hands them to the project manager. The scan token in
 * _scanCancelSource is shared by every discovery call and is cancelled by StopScan, while
 * IsConnecting tells the USB hot-plug handlers and Scan's follow-up to stand back.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots.Devices;
using BelsaBex.Ots.Devices.Services;
using BelsaBex.Ots.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using IxviVelStudio2.Models;
using IxviVelStudio2.Project;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;
using SciChart.Core.Extensions;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Wpf.Ui;

namespace IxviVelStudio2.ViewModels.Pages.NetworkScan;
#nullable enable
public partial class DriveScanningViewModel : ObservableObject
{
    private static readonly ILogger Log = LogFactoryManager.CreateLogger<DriveScanningViewModel>();
    /// <summary>
    /// Static, so drive additions are serialised across every instance of this view model, not just
    /// this one.
    /// </summary>
    private static readonly SemaphoreSlim AddDriveSemaphore = new SemaphoreSlim(1, 1);
    /// <summary>
    /// Upper bound passed to the semaphore wait in AddDrive.
    /// </summary>
    private static readonly TimeSpan SemaphoreTimeOut = TimeSpan.FromSeconds(30);

    /// <summary>
    /// BLE devices of the OptiStick Smart type found during GetBleDrives; they become the addresses
    /// searched for drives and are matched again in AddOptistickSmart.
    /// </summary>
    private readonly List<BluetoothLeInformation> _foundBluetoothClients = new ();
    /// <summary>
    /// Ethernet modules reported during the current scan, kept unique by IP; their addresses are
    /// searched for drives and AddEthernetModule attaches them to matching drives.
    /// </summary>
    private readonly List<IOption> _foundEthernetClients = new();
    private readonly IBranding _branding;
    private readonly IDiscoveryService _deviceDiscoverer;
    private readonly IDispatcherService _dispatcherService;
    private readonly IParameterFavouritesService _favouritesService;
    private readonly IConnectionHistoryService _historyService;
    private readonly ILuaServiceFactory _luaFactory;
    private readonly IMessageService _messenger;
    private readonly INavigationService _navigationService;
    private readonly IProjectManager _projectManager;
    private readonly IServiceProvider _services;
    private readonly IUsbServices _usbServices;

    /// <summary>
    /// A null value stands for a mixed selection; true or false is pushed onto every listed drive
    /// by OnAllDrivesSelectedChanged.
    /// </summary>
    [ObservableProperty]
    private bool? _allDrivesSelected = true;

    /// <summary>
    /// Recomputed from the list size on each collection change; the attribute makes ConnectCommand
    /// re-query its CanExecute.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ConnectCommand))]
    private bool _canConnect;

    /// <summary>
    /// Cancels the current Connect run; replaced at the start of each Connect and cancelled by
    /// Back.
    /// </summary>
    private CancellationTokenSource _cts = new CancellationTokenSource();

    [ObservableProperty]
    private string _errors = string.Empty;

    /// <summary>
    /// Incremented for each drive added, decremented on USB removal and reset to 0 by Scan and
    /// Back; ScanningString is re-notified on every change.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ScanningString))]
    private int _foundDevicesCount;

    [ObservableProperty]
    private string _information;

    [ObservableProperty]
    private bool _isConnecting;

    [ObservableProperty]
    private bool _isScanning;

    /// <summary>
    /// Highest slave address passed to DiscoverDrivesAsync; int.MaxValue when the scan range is not
    /// limited.
    /// </summary>
    private int _maxAddress;

    /// <summary>
    /// Token source for all discovery calls of the current scan; replaced by each Scan and
    /// cancelled by StopScan.
    /// </summary>
    private CancellationTokenSource _scanCancelSource;


    [ObservableProperty]
    private bool _showInformation;
    /// <summary>
    /// OptiStick instances created so far, reused when another drive shares the same Bluetooth port
    /// or advertised name.
    /// </summary>
    private List<OptiStickLegacy> _foundOptisticks = new ();

    /// <summary>
    /// When false, Connect neither brings drives online, reads parameters nor adds them to a
    /// project, and Scan does not auto-connect a single drive.
    /// </summary>
    public bool AddToProject { get; set; } = true;

    public ObservableCollection<DiscoveredDriveListItemViewModel> DiscoveredDrives { get; } = new();

    public string ScanningString => string.Format(AppStrings.ScanningText, FoundDevicesCount);

    public DriveScanningViewModel(INavigationService navigationService,
                                  IDiscoveryService deviceDiscoverer,
                                 IProjectManager projectManager,
                                 IMessageService messenger,
                                 IServiceProvider services,
                                 IUsbServices usbServices,
                                 IDispatcherService dispatcherService,
                                 IBranding branding,
                                 ILuaServiceFactory luaFactory,
                                 IParameterFavouritesService favouritesService,
                                 IConnectionHistoryService historyService )
    {
        _navigationService = navigationService;
        _deviceDiscoverer = deviceDiscoverer;
        _projectManager = projectManager;
        _messenger = messenger;
        _services = services;
        _usbServices = usbServices;
        _dispatcherService = dispatcherService;
        _branding = branding;
        _luaFactory = luaFactory;
        _favouritesService = favouritesService;
        _historyService = historyService;

        // USB hot-plug notifications are wired only for brandings with USB; a failure to start
        // listening is only logged, so the page still opens without them.
        if (_branding.SupportUsb)
        {
            _usbServices.Removed += UsbServicesOnRemoved;
            _usbServices.Inserted += UsbServicesOnInserted;
            try
            {
                _usbServices.StartListening();
            }
            catch (UnauthorizedAccessException ex)
            { 
                Log.LogError(ex, "Could not access USB ports"); 
            }
            catch (Exception e)
            { 
                Log.LogError(e, "Could not scan USB ports");
               
            }
        }
        
        // Cleared before CollectionChanged is hooked, so this clear does not touch CanConnect.
        DiscoveredDrives.Clear();
        _scanCancelSource = new CancellationTokenSource();


        // These subscriptions last as long as the view model; DriveDiscovered hands each drive to
        // the dispatcher before the collection is touched.
        _deviceDiscoverer.DriveDiscovered += DriveDiscovered;
        _deviceDiscoverer.UnSupportedDriveDiscovered += UnsupportedDriveDiscovered;
        _deviceDiscoverer.ConnectionError += ConnectionError;
        _deviceDiscoverer.EthernetDeviceDiscovered += EthernetDeviceDiscovered;
        _deviceDiscoverer.BleDeviceDiscovered += BleDeviceDiscovered;
        DiscoveredDrives.CollectionChanged += DiscoveredDrives_CollectionChanged;
    }

    /// <summary>
    /// Keeps CanConnect and ShowInformation opposite: the information text is shown only while no
    /// drive is listed.
    /// </summary>
    private void DiscoveredDrives_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
    {
        CanConnect = DiscoveredDrives.Count > 0;
        ShowInformation = !CanConnect;
    }
    /// <summary>
    /// Ignored while Connect runs. If a listed USB drive already uses the inserted port, the
    /// foreach returns on its first match. Otherwise the port is probed at 115200 baud, and a drive
    /// found there arrives through DriveDiscovered.
    /// </summary>
    private async void UsbServicesOnInserted(object? sender, UsbSerialEventArgs e)
    {
        if (IsConnecting)
        {
            return;
        }

        //Check if the drive is already in the list
        foreach (var drive in from drive in DiscoveredDrives
                              let connectionType = drive.Launcher.Drive.ConnectionAddress?.Type
                              where connectionType != null && connectionType == ConnectionType.Usb
                              where drive.Launcher.Drive.ConnectionAddress?.SerialPort == e.SerialPortInfo.ConnectionString
                              select drive)
        {
            return;
        }
        try
        {
            // Uses no scan token, so StopScan does not stop this probe; any exception is swallowed
            // so the async void handler cannot bring down the process.
            await _deviceDiscoverer?.GetDriveUsbAsync(CancellationToken.None, new ConnectionAddress(e.SerialPortInfo, 115200));
        }
        catch
        {

        }
    }

    /// <summary>
    /// Ignored while Connect runs. Otherwise it finds the listed USB drive on the removed serial
    /// port and removes it on the dispatcher; if several match, the last one is removed.
    /// </summary>
    private void UsbServicesOnRemoved(object? sender, UsbSerialEventArgs e)
    {
        if (IsConnecting)
        {
            return;
        }

        // Check if the drive is removed and remove it  from the list
        DiscoveredDriveListItemViewModel? toRemove = null;
        foreach (var drive in from drive in DiscoveredDrives
                              let connectionType = drive.Launcher.Drive.ConnectionAddress?.Type
                              where connectionType != null && connectionType == ConnectionType.Usb
                              where drive.Launcher.Drive.ConnectionAddress?.SerialPort == e.SerialPortInfo.ConnectionString
                              select drive)
        {
            toRemove = drive;
        }
        if (toRemove != null)
        {
            _dispatcherService.Invoke(() =>
            {
                DiscoveredDrives.Remove(toRemove);
            });
            // The count is lowered only when a matching drive was found, keeping it in step with
            // the list.
            FoundDevicesCount--;
        }
    }

    /// <summary>
    /// StopScan blocks for at least 500 ms before the Connect token is cancelled and the list and
    /// count are reset.
    /// </summary>
    [RelayCommand]
    private void Back()
    {
        StopScan();
        _cts.Cancel();
        DiscoveredDrives.Clear();
        FoundDevicesCount = 0;
        _navigationService.GoBack();
    }

    /// <summary>
    /// Resets the scan state, starts the discovery tasks and waits for all of them. With exactly
    /// one drive, AddToProject set and no cancellation, that drive is selected and connected at
    /// once. Otherwise every listed drive is taken offline, for example when two drives are found.
    /// Both steps are skipped if a Connect started meanwhile.
    /// </summary>
    public async Task Scan(ScanSettings settings, IEnumerable<SerialPortInformation> SerialPorts, IEnumerable<string> LocalEndPoints)
    {
        _foundOptisticks.Clear();
        _scanCancelSource = new CancellationTokenSource();
        Errors = string.Empty;
        DiscoveredDrives.Clear();
        IsScanning = true;
        FoundDevicesCount = 0;

        if (settings.IsRangeLimited)
        { 
            // For example, a MaxAddress of 10 limits each drive search to slave addresses up to
            // 10.
            _maxAddress = settings.MaxAddress;
        }
        else
        {
            _maxAddress = int.MaxValue;
        }

        Information = AppStrings.ScanningForDrives;
        List<Task> tasks = new List<Task>();

        if (settings.IsWiredSelected || settings.IsAllSelected)
        {
            var connections = new List<ConnectionAddress>();

            // "All ports" expands to every listed port except the All Ports entry itself and
            // Bluetooth ports, which GetBtDrives handles. USB and serial ports share this list,
            // and each task filters it by type.
            if (settings.SelectedSerialPort?.FriendlyName == AppStrings.AllPorts)
            {
                connections.AddRange(SerialPorts.Select(p =>
                        new ConnectionAddress(p, 115200))
                    .Where(p => p.FriendlyName != AppStrings.AllPorts && p.Type != ConnectionType.Bluetooth
                    ));
            }
            else
            {
                // A single chosen port is scanned at 115200 baud; GetRs485Drives may later change
                // the baud on its own copies.
                connections.Add(new ConnectionAddress(settings.SelectedSerialPort.Value, 115200));
            }
            if (_branding.SupportUsb)
            {
                // The USB and RS485 tasks receive the same list. GetRs485Drives works on a
                // filtered copy, so its baud changes do not reach the USB addresses.
                tasks.Add(GetUsbDrives(connections));
            }
            if (_branding.SupportWired)
            {
                tasks.Add(GetRs485Drives(settings, connections));
            }
        }

        if (settings.IsEthernetSelected || settings.IsAllSelected)
        {
            // Cleared so modules from an earlier scan are not searched again or attached to new
            // drives.
            _foundEthernetClients.Clear();
            if (_branding.SupportEthernet)
            {
                tasks.Add(GetEthernetDrives(settings, LocalEndPoints));
            }
        }
        // Bluetooth classic and BLE scanning are only offered when the command line enables dev
        // mode.
        if (CommandLineArgsService.Instance.IsInDevMode)
        {
            if (settings.IsBluetoothSelected || settings.IsAllSelected)
            {
                _foundBluetoothClients.Clear();
                if (_branding.SupportBtClassic)
                {
                    tasks.Add(GetBtDrives(SerialPorts.ToArray()));
                }
                if (_branding.SupportBle)
                {
                    tasks.Add(GetBleDrives());
                }
            }
        }

        // All media are scanned concurrently. Because of ConfigureAwait(false), the code after
        // this may continue off the UI thread.
        await Task.WhenAll(tasks).ConfigureAwait(false);

        //if the selection has been changed and then canceled don't connect or take the drives offline.
        if (!IsConnecting)
        {
            //if there's only one device, and it's not been cancelled, connect to it
            if (DiscoveredDrives.Count == 1 && AddToProject)
            {
                // A scan stopped by the user does not auto-connect even when exactly one drive was
                // found.
                if (!_scanCancelSource.IsCancellationRequested)
                {
                    DiscoveredDrives.ToList().ForEach(d => d.IsSelected = true);
                    Connect();
                }
            }
            else
            {
                // Taken offline here; Connect brings the selected drives back online when
                // AddToProject is set.
                foreach (var drive in DiscoveredDrives)
                {
                    await drive.Launcher.Drive.GoOffLine().ConfigureAwait(false);
                }
            }
        }

        if (DiscoveredDrives.Count == 0)
        {
            // Shown instead of the scanning text once every task finished with nothing found.
            Information = AppStrings.ScanNoDrivesFound;
        }
        IsScanning = false;
    }

    /// <summary>
    /// A negative SelectedBaudRate means the baud rate is not fixed, so each available rate is
    /// tried in turn. An exception at one rate is ignored so the next rate still runs. After each
    /// pass, ports that already yielded a drive are dropped from the serial list, so later rates
    /// only probe the remaining ports.
    /// </summary>
    private async Task GetRs485Drives(ScanSettings settings, List<ConnectionAddress> connections)
    {
        var serialConnections = connections.Where(p => p.Type == ConnectionType.Serial).ToList();
        var baudRate = settings.SelectedBaudRate;
        if (baudRate < 0)
        {
            foreach (var baud in settings.AvailableBaudRates)
            {
                try
                {
                    await DiscoverRs485WithBaud(baud, serialConnections);
                }
                catch
                {
                }
                foreach (var dvm in DiscoveredDrives.Where(d => connections.Contains(d.Launcher.Drive.ConnectionAddress.Value)))
                {
                    if (serialConnections.Contains(dvm.Launcher.Drive.ConnectionAddress.Value))
                    {
                        serialConnections.Remove(dvm.Launcher.Drive.ConnectionAddress.Value);
                    }
                }
            }
        }
        else
        {
            await DiscoverRs485WithBaud(baudRate, serialConnections);
        }
    }

    private Task DiscoverRs485WithBaud(int baud, List<ConnectionAddress> serialConnections)
    {
        // The baud is set on the addresses before the search uses them.
        UpdateBaud(baud, serialConnections);
        return _deviceDiscoverer.DiscoverDrivesAsync(_scanCancelSource.Token, serialConnections, _maxAddress);
    }

    /// <summary>
    /// ConnectionAddress is a value type, so each element is read, changed and written back;
    /// setting BaudRate on the indexer result would change only a copy.
    /// </summary>
    private void UpdateBaud(int newBaud, List<ConnectionAddress> serialConnections)
    {
        for (var i = 0; i < serialConnections.Count; i++)
        {
            var origin = serialConnections[i];
            origin.BaudRate = newBaud;
            serialConnections[i] = origin;
        }
    }

    private async Task GetUsbDrives(List<ConnectionAddress> connections)
    {
        // USB ports are probed one after another with the scan token.
        foreach (var connectionAddress in connections.Where(a => a.Type == ConnectionType.Usb))
        {
            await _deviceDiscoverer.GetDriveUsbAsync(_scanCancelSource.Token, connectionAddress).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Runs in two stages. First, Ethernet modules are discovered and reported through
    /// EthernetDeviceDiscovered into _foundEthernetClients. Then drives are searched on the
    /// addresses of those modules.
    /// </summary>
    private async Task GetEthernetDrives(ScanSettings settings, IEnumerable<string> LocalEndPoints)
    {
        List<ConnectionAddress> connectionAddresses = new List<ConnectionAddress>();
        // Choosing the dummy endpoint means every local endpoint except the dummy is searched.
        if (settings.SelectedEndPoint == settings.DummyEndPoint)
        {
            await _deviceDiscoverer.DiscoverEthernetDeviceAsync(_scanCancelSource.Token,
                LocalEndPoints.Select(ip => ip).Where(ip => ip != settings.DummyEndPoint));
        }
        else
        {
            await _deviceDiscoverer.DiscoverEthernetDeviceAsync(_scanCancelSource.Token, new[] { settings.SelectedEndPoint });
        }

        // When only Ethernet is selected and no module answered, the drive search is skipped; with
        // All selected it runs even with an empty address list.
        if (!settings.IsAllSelected && _foundEthernetClients.Count == 0)
        {
            return;
        }

        connectionAddresses.AddRange(_foundEthernetClients.Where(ethernetOption => ethernetOption.ConnectionAddress.HasValue)
            .Select(ethernetOption => ethernetOption.ConnectionAddress!.Value));
        await _deviceDiscoverer.DiscoverDrivesAsync(_scanCancelSource.Token, connectionAddresses, _maxAddress);
    }

    /// <summary>
    /// Only ports of Bluetooth type are searched, at 115200 baud.
    /// </summary>
    private Task GetBtDrives(SerialPortInformation[] serialPorts)
    {
        var connections = new List<ConnectionAddress>();
        connections.AddRange(serialPorts.Select(p =>
                new ConnectionAddress(p, 115200))
            .Where(p => p.FriendlyName != AppStrings.AllPorts && p.Type == ConnectionType.Bluetooth
            ));
        return _deviceDiscoverer.DiscoverDrivesAsync(_scanCancelSource.Token, connections, _maxAddress);
    }
    private async Task GetBleDrives()
    {
        // The BLE search runs for five seconds without the scan token, and BleDeviceDiscovered
        // fills _foundBluetoothClients meanwhile.
        await _deviceDiscoverer.DiscoverBleDeviceAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(false);
        if (_foundBluetoothClients.Count == 0)
        {
            Log.LogInformation("No bluetooth devices found");
            return;
        }

        // A cancel during the fixed BLE search is honoured here, before any drive search starts.
        if (_scanCancelSource.Token.IsCancellationRequested)
        {
            Log.LogInformation("Scan for bluetooth devices finished, but user has cancelled");
            return;
        }

        Log.LogInformation("Scan for bluetooth devices finished. now looking for drives");
        // Each OptiStick Smart client found becomes a connection address to search for drives.
        await _deviceDiscoverer.DiscoverDrivesAsync(_scanCancelSource.Token, _foundBluetoothClients.Select(client => new ConnectionAddress(client)).ToArray(), _maxAddress)
            .ConfigureAwait(false);
    }

    // EventHandler

    private void EthernetDeviceDiscovered(object? sender, EthernetModuleDiscoveredEventArgs args)
    {
        // The module's IP is compared as a string against the peer IP of each stored module, so a
        // module reported twice is kept once.
        if (IsEthernetDeviceAlreadyFound(args.DiscoveredModule.ModuleIp.ToString())) return;
        _foundEthernetClients.Add(args.DiscoveredModule);
    }

    private bool IsEthernetDeviceAlreadyFound(string ipAddress)
    {
        return _foundEthernetClients.FirstOrDefault(o => o.ConnectionAddress.Value.PeerIpAddress == ipAddress) != null;
    }


    private void BleDeviceDiscovered(object? sender, BleDeviceDiscoveredEventArgs e)
    {
        // IxviVel drives found over BLE are only logged; only OptiStick Smart devices are kept
        // for the later drive search.
        if (e.DeviceDiscovered.DeviceType == BluetoothLowEnergyDeviceType.IxviVelDrive)
            Log.LogInformation("Found BLE device {dev}", e.DeviceDiscovered.AdvertisedDeviceName);
        if (e.DeviceDiscovered.DeviceType == BluetoothLowEnergyDeviceType.OptiStickSmart)
        {
            Log.LogInformation("Found BLE device {dev}", e.DeviceDiscovered.AdvertisedDeviceName);
            _foundBluetoothClients.Add(e.DeviceDiscovered);
        }
    }

    /// <summary>
    /// Each error goes on its own line. Only unauthorised access and lost connections produce a
    /// message naming the connection; other exception types add no message.
    /// </summary>
    private void ConnectionError(object? sender, ConnectionErrorEventArgs e)
    {
        if (!string.IsNullOrEmpty(Errors))

        {
            Errors += Environment.NewLine;
        }

        var conn = e.Address.FriendlyName;
        switch (e.Exception)
        {
            case UnauthorizedAccessException _:
                Errors += string.Format(ErrorMessageStrings.UnauthorizedAccess, conn);
                return;
            case LostConnectionException _:
                Errors += string.Format(ErrorMessageStrings.ConnectionNotAvailable, conn);
                return;
        }
    }

    /// <summary>
    /// Unsupported drives are only reported in the error text and are never listed.
    /// </summary>
    private void UnsupportedDriveDiscovered(object? sender, UnSupportedDriveFoundEventArgs e)
    {
        if (!string.IsNullOrEmpty(Errors))
        {
            Errors += Environment.NewLine;
        }

        Errors += string.Format(AppStrings.UnknownDriveFoundOn, e.Address.FriendlyName);
    }

    private void DriveDiscovered(object? sender, DriveDiscoveredEventArgs e)
    {
        // The add is done on the dispatcher because it ends up changing the bound collection.
        _dispatcherService.Invoke(async () => await AddDrive(e));
    }

    // Methods
    private async Task AddDrive(DriveDiscoveredEventArgs e)
    {
        // AddDrive waits on the shared semaphore, attaches any matching options to the drive and
        // then lists it. A drive whose address is already in the active project is not listed.
        try
        {
            // After this await the method may run off the UI thread, which is why the list update
            // below goes through the dispatcher again.
            await AddDriveSemaphore.WaitAsync(SemaphoreTimeOut).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            throw new InvalidOperationException("Failed to acquire semaphore within the timeout period.");
        }

        try
        {
            // Each option step returns at once when the drive does not match it, so every drive
            // passes through all three.
            await AddEthernetModule(e.Drive);
            await AddOptistickSmart(e.Drive);
            await AddOptistickClassic(e.Drive);
            var driveLauncher = new DriveView(_services, e.Drive);
            // Drives already in the active project are skipped, but only after the option steps
            // above have run for them.
            if (_projectManager.ActiveProject != null && _projectManager.ActiveProject.Drives.Any(drive => drive.Drive.ConnectionAddress.Equals(driveLauncher.Drive.ConnectionAddress)))
                return;
            _dispatcherService.Invoke(() =>
            {
                DiscoveredDrives.Add(new DiscoveredDriveListItemViewModel(_dispatcherService) { Launcher = driveLauncher });
                FoundDevicesCount++;
            });
        }
        finally
        {
            // Released in finally, so an exception in an option step cannot block later additions.
            AddDriveSemaphore.Release();
        }
    }

    private async Task AddEthernetModule(IDrive drive)
    {
        // The module whose connection address equals the drive's is attached after its values are
        // initialised.
        var ethernetOption = _foundEthernetClients.FirstOrDefault(option => option.ConnectionAddress.Value.Equals(drive.ConnectionAddress.Value));
        if (ethernetOption == null)
        {
            return;
        }
        Log.LogInformation("Adding ethernet module to drive");
        await ethernetOption.InitialiseValues();
        drive.ConnectedOptions.Add(ethernetOption);
    }
    private async Task AddOptistickClassic(IDrive drive)
    {
        // Only drives reached over Bluetooth classic can carry this option.
        if(drive.ConnectionAddress?.Type != ConnectionType.Bluetooth)
        {
            return;
        }
        var settings = new ConnectionSettings() { Address = drive.ConnectionAddress.Value };
       // A separate connection on the drive's address is used to build the OptiStick, and it is
       // stopped in finally whether or not that succeeds.
       var comms = new CommsConnection(settings);
        try
        {
            Log.LogInformation("Adding Optistick classic to drive");
            await comms.Start();
            // An OptiStick already found on the same Bluetooth port is reused instead of creating
            // another.
            var optistick = _foundOptisticks.FirstOrDefault(x => x.ConnectionAddress.Value.BluetoothPort.Equals(drive.ConnectionAddress.Value.BluetoothPort));
            if (optistick == null)
            {
                optistick = await OptiStickLegacy.CreateOptiStick(comms, _luaFactory.GetNewService(true), CancellationToken.None);
                _foundOptisticks.Add(optistick);
            }
            drive.ConnectedOptions.Add(optistick);

        }
        catch {
            Log.LogError("Failed to add Optistick classic to options list");
        }
        finally
        { 
            await comms.Stop();
        }
    }
    private async Task AddOptistickSmart(IDrive drive)
    {
        // Runs only when the drive's Bluetooth info matches a BLE client collected during this
        // scan.
        if (_foundBluetoothClients.FirstOrDefault(option => option.Equals(drive.ConnectionAddress.Value.BluetoothInfo)) == null)
        {
            return;
        }

        try
        {
            Log.LogInformation("Adding Optistick Smart to drive");
            var optistick = _foundOptisticks.FirstOrDefault(x => x.ConnectionAddress.Value.BluetoothInfo!.AdvertisedDeviceName.Equals(drive.ConnectionAddress.Value.BluetoothInfo!.AdvertisedDeviceName));
            if (optistick == null)
            {
                // Unlike the classic case, the OptiStick Smart is built on the drive's own
                // connection, and reuse is keyed by advertised name.
                optistick = await OptiStickLegacy.CreateOptiStick(drive.ConnectionManager.Connection, _luaFactory.GetNewService(true), CancellationToken.None);
                _foundOptisticks.Add(optistick);
            }
            drive.ConnectedOptions.Add(optistick);

        }
        catch
        {
            Log.LogError("Failed to add Optistick smart to options list");
        }
    }
    /// <summary>
    /// Connect brings the selected drives online and reads their parameters, at most four at a
    /// time. Drives read successfully and not cancelled go to the active project, or open a new
    /// project when none is active. A history entry is added for each of them.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanConnect))]
    private async Task Connect()
    {
        // Set first so USB hot-plug events and Scan's follow-up no longer alter the list.
        IsConnecting = true;
        _cts = new CancellationTokenSource();

        try
        {
            // USB listening is stopped so plugging or unplugging cannot change the list during
            // connection; failures are only logged.
            _usbServices.StopListening();
        }
        catch (UnauthorizedAccessException ex)
        {
            Log.LogError(ex, "Could not access USB ports");
        }
        catch (Exception e)
        {
            Log.LogError(e, "Could not stop scan USB ports");

        }

        StopScan();
        var driveList = new List<IDrive>();
        var tasks = new List<Task>();
        // Caps concurrent parameter reads at four; each task waits for a slot before touching its
        // drive.
        var semaphore = new SemaphoreSlim(4);
        if (AddToProject)
        {
            // Drives go online one at a time on the dispatcher before any parameter read starts.
            foreach (var selectedDrive in DiscoveredDrives.Where(d => d.IsSelected))
            {
                await _dispatcherService.InvokeAsync(async () => await selectedDrive.Launcher.Drive.GoOnLine().ConfigureAwait(false)).ConfigureAwait(false);
            }
        }

        foreach (var discoveredVm in DiscoveredDrives)
        {
            if (discoveredVm != null && discoveredVm.IsSelected && discoveredVm.Launcher != null)
            {
                {
                    tasks.Add(Task.Run(async () =>
                    {
                        await semaphore.WaitAsync();

                        try
                        {
                            if (AddToProject)
                            {
                                // The read reports to the item's own progress and stops when Back
                                // cancels the connect token.
                                await discoveredVm.Launcher.Drive.ReadParametersFromDrive(discoveredVm.Progress, _cts.Token);
                            }
                            // A cancelled run leaves the drive out of driveList, so it is not
                            // added to the project.
                            if (_cts.IsCancellationRequested)
                            {
                                IsConnecting = false;
                                return;
                            }

                            // driveList is a plain List filled from several pool threads, so
                            // additions are made under a lock.
                            lock (driveList)
                            {
                                driveList.Add(discoveredVm.Launcher.Drive);
                            }
                            // A history entry is built from the connection address and slave ID,
                            // and is skipped for a device without an address.
                            var history = GetConnectionForHistory(discoveredVm.Launcher.Drive);
                            if (history != null)
                            {
                                _historyService.AddToCollection(history);
                            }
                            
                        }
                        catch (LostConnectionException)
                        {
                            // On a lost connection the user is asked; answering No clears
                            // IsConnecting. Either way this drive is not added.
                            if (await _messenger.ShowYesNoAsync(string.Format(AppStrings.FailedToConnectHelp, discoveredVm.Launcher.Drive.ConnectionAddress),
                                    ErrorMessageStrings.FailedToConnect).ConfigureAwait(true) == BelsaBex.Ots.Services.MessageResult.No)
                            {
                                IsConnecting = false;
                            }
                        }
                        catch (OperationCanceledException)
                        {
                            IsConnecting = false;
                        }
                        catch
                        {
                            IsConnecting = false;
                        }
                        finally
                        {
                            semaphore.Release();
                        }
                    }));
                }
            }
        }

        await Task.WhenAll(tasks).ConfigureAwait(false);
        // Project changes and closing the scan window happen only when at least one drive was read
        // successfully.
        if (!driveList.IsEmpty())
        {
            _dispatcherService.Invoke(() =>
            {
                if (AddToProject)
                {
                    if (_projectManager.ActiveProject != null)
                    {
                        _projectManager.ActiveProject.AddNewDrives(driveList.ToArray());
                    }
                    else
                    {
                        _projectManager.OpenProject(driveList);
                    }
                }
                // The scan window closes through a callback on the window view model, if one is
                // set.
                _services.GetRequiredService<ScanNetworkWindowViewModel>().CloseWindow?.Invoke();
                try
                {
                    _usbServices.StopListening();
                }
                catch (UnauthorizedAccessException ex)
                {
                    Log.LogError(ex, "Could not access USB ports");
                }
                catch (Exception e)
                {
                    Log.LogError(e, "Could not stop scan USB ports");

                }
            });
        }
        // History is saved even when no drive was added.
        _historyService.Save();
        IsConnecting = false;
    }

    private DeviceConnection? GetConnectionForHistory(IDevice device)
    {
        // A device without a connection address gets no history entry.
        ConnectionAddress? connAddress = device.ConnectionAddress;
        if(connAddress == null)
        {
            return null;
        }
        byte slaveId = device.DeviceAddress.SlaveId;

        return DeviceConnection.GetConnection(connAddress.Value, slaveId);
        
    }

    partial void OnAllDrivesSelectedChanged(bool? value)
    {
        // A null value is the mixed state, and it leaves the individual selections as they are.
        if (!value.HasValue) return;
        foreach (var drive in DiscoveredDrives)
        {
            drive.IsSelected = value.Value;
        }
    }

    public void StopScan()
    {
        // StopScan cancels the scan token, then blocks the calling thread in 500 ms steps until
        // IsScanning clears or three steps pass. The loop sleeps at least once, so a finished scan
        // still costs 500 ms, and a scan still running after cancellation costs 1.5 s.
        _scanCancelSource?.Cancel();
        int counter = 3;
        do
        {
            Thread.Sleep(500);
            counter--;
        } while (counter != 0 && IsScanning == true);
    }
}

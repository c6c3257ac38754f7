/*
 * Edits a drive's connection settings and pushes them into the drive. The constructor builds the
 * label-to-type map from the branding flags, preselects a choice from the drive's stored address
 * (or the first label), then fills the serial-port and local-endpoint lists. Each change to a
 * selection, to the IP text or to the drive's online mode re-evaluates CanApply through
 * ApplySettingsCommand. Applying builds a new CommsConnection for the chosen type, hands it to the
 * drive, writes the device address and invokes CloseWindow. _connectionTypes links the displayed
 * SelectedConnection label to CurrentConnectionType.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Ots.Devices;
using FieldBus;
using Microsoft.Extensions.DependencyInjection;
using IxviVelStudio2.Resources.Branding;
using IxviVelStudio2.Resources.Strings;
using IxviVelStudio2.Services;

namespace IxviVelStudio2.ViewModels
{
    public partial class CommunicationsSettingsViewModel : ObservableObject
    {
        /// <summary>
        /// Keys are the AppStrings labels also placed in AvailableConnections.
        /// OnSelectedConnectionChanged indexes this map directly, so any label it receives must
        /// have been added here first.
        /// </summary>
        private readonly Dictionary<string, ConnectionType> _connectionTypes = new();
        private readonly CommsDeviceDiscoverer _commsDeviceDiscoverer = new();
        private IBranding _branding;

        [ObservableProperty]
        private ConnectionType _currentConnectionType;

        [ObservableProperty]
        private byte _driveAddress;

        [ObservableProperty]
        private string _ipAddress;

        [ObservableProperty]
        private string _selectedConnection;

        [ObservableProperty]
        private String? _selectedEndPoint;

        [ObservableProperty]
        private SerialPortInformation? _selectedSerialPort;

        public CommunicationsSettingsViewModel(IServiceProvider services, IDrive drive)
        {
            Services = services;
            Drive = drive;

            _branding = services.GetRequiredService<IBranding>();

            // Runs the same refresh the event would, so the command state matches the mode at
            // construction, and then subscribes for later mode changes.
            Drive_OnlineModeChanged(this,
                new OnlineModeChangedEventArgs(Drive.OnlineMode));
            Drive.OnlineModeChanged += Drive_OnlineModeChanged;

            // Must run before any selection is set, because setting SelectedConnection looks its
            // label up in _connectionTypes. It also guarantees at least one entry, so
            // AvailableConnections[0] below exists.
            AddConnectionTypes();

            DriveAddress = drive.DeviceAddress.SlaveId;

            if (drive.ConnectionAddress.HasValue)
            {
                GetCurrentSelectedConnection(drive.ConnectionAddress.Value);
            }
            else
            {
                SelectedConnection = AvailableConnections[0];
            }

            if (_branding.SupportWired)
            {
                GetSerialPorts();
            }

            if (_branding.SupportEthernet)
            {
                GetLocalEndPoints();
            }
        }

        public ObservableCollection<string> AvailableConnections { get; } = new();
        public ObservableCollection<string> LocalEndPoints { get; } = new();
        public ObservableCollection<SerialPortInformation> AvailablePorts { get; } = new();

        public IServiceProvider Services { get; }

        public IDrive Drive { get; }

        /// <summary>
        /// Replaces the list with the addresses found by the discoverer. These are the choices for
        /// SelectedEndPoint, the local side of an IP connection.
        /// </summary>
        private void GetLocalEndPoints()
        {
            LocalEndPoints.Clear();
            foreach (String validIpAddress in _commsDeviceDiscoverer
                .DiscoverLocalIpAddresses())
            {
                LocalEndPoints.Add(validIpAddress);
            }
        }

        private void Drive_OnlineModeChanged(object? sender,
            OnlineModeChangedEventArgs args)
        {
            ApplySettingsCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Keeps only Bluetooth and UsbSerial ports from the available ports and drops any other
        /// port type.
        /// </summary>
        private void GetSerialPorts()
        {
            SerialPortInformation[] currentPorts = CommsConnection.AvailableSerialPorts;

            AvailablePorts.Clear();

            foreach (var currentPort in currentPorts.Where(s
                => s.PortType == SerialPortType.Bluetooth ||
                   s.PortType == SerialPortType.UsbSerial))
            {
                AvailablePorts.Add(currentPort);
            }

        }

        /// <summary>
        /// Blocks applying while the drive is logging online or connecting. Usb needs a selected
        /// port. Ip needs both a local endpoint and peer text, and the text must parse as an
        /// address whose reserved status is Ok, so "abc" fails at TryParse. Bluetooth and any other
        /// type fall to the default case and return false.
        /// </summary>
        private bool CanApply()
        {
            OnlineMode mode = Drive.OnlineMode;
            if (mode == OnlineMode.LoggingOnline || mode == OnlineMode.Connecting)
            {
                return false;
            }

            switch (CurrentConnectionType)
            {
                case ConnectionType.Usb:
                    return SelectedSerialPort.HasValue;

                case ConnectionType.Ip:
                    if (string.IsNullOrEmpty(SelectedEndPoint)
                        || string.IsNullOrEmpty(IpAddress))
                    {
                        return false;
                    }
                    return System.Net.IPAddress.TryParse(IpAddress, out var address)
                        && IpAddressHelper.GetAddressReservedStatus(address) == ReservedStatus.Ok;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Reduces the stored address type to one of the three types offered in the list. The
        /// Bluetooth variants restore no port or endpoint. Ip restores the local endpoint from
        /// ClientIpAddress and the peer from PeerIpAddress. Any other type throws.
        /// </summary>
        private void GetCurrentSelectedConnection(ConnectionAddress connectionAddress)  
        {
            ConnectionType typeToSelect;
            switch (connectionAddress.Type)
            {
                // A stored Wired or Usb address is shown as the Usb choice with a UsbSerial port.
                case ConnectionType.Wired:
                    typeToSelect = ConnectionType.Usb;
                    SelectedSerialPort = new SerialPortInformation(
                        connectionAddress.SerialPort,
                        connectionAddress.FriendlyName,
                        SerialPortType.UsbSerial);
                    break;
                case ConnectionType.Usb:
                    typeToSelect = ConnectionType.Usb;
                    SelectedSerialPort = new SerialPortInformation(
                        connectionAddress.SerialPort,
                        connectionAddress.FriendlyName,
                        SerialPortType.UsbSerial);
                    break;
                case ConnectionType.Bluetooth:
                case ConnectionType.BleBluetooth:
                case ConnectionType.ClassicBluetooth:
                    typeToSelect = ConnectionType.Bluetooth;
                    break;
                case ConnectionType.Ip:
                    typeToSelect = ConnectionType.Ip;
                    SelectedEndPoint = connectionAddress.ClientIpAddress;
                    IpAddress = connectionAddress.PeerIpAddress;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(Type));
            }

            // Reverse lookup by value. When no label maps to typeToSelect, FirstOrDefault yields a
            // default pair and the key assigned is null.
            SelectedConnection = _connectionTypes.FirstOrDefault(
                c => c.Value == typeToSelect).Key;
        }
        
        /// <summary>
        /// The order of the adds sets the list order. AvailableConnections[0] is Wired when wired
        /// is supported, otherwise Ethernet, otherwise Bluetooth. Bluetooth is offered only in dev
        /// mode, even when the branding supports BLE or classic Bluetooth.
        /// </summary>
        private void AddConnectionTypes()
        {
            if (_branding.SupportWired)
            {
                _connectionTypes.Add(AppStrings.Wired, ConnectionType.Usb);
                AvailableConnections.Add(AppStrings.Wired);
            }

            if (_branding.SupportEthernet)
            {
                _connectionTypes.Add(AppStrings.Ethernet, ConnectionType.Ip);
                AvailableConnections.Add(AppStrings.Ethernet);
            }

            if (CommandLineArgsService.Instance.IsInDevMode)
            {
                if (_branding.SupportBle || _branding.SupportBtClassic)
                {
                    _connectionTypes.Add(AppStrings.Bluetooth, ConnectionType.Bluetooth);
                    AvailableConnections.Add(AppStrings.Bluetooth);
                }
            }

            // For example, a branding with neither wired nor Ethernet support, run outside dev
            // mode, adds nothing and ends here.
            if (_connectionTypes.Count < 1)
            {
                throw new InvalidOperationException(
                    "Branding must support at least one connection type");
            }
        }

        /// <summary>
        /// The command is enabled only when CanApply is true, and CanApply already requires the
        /// port or endpoint that the null-forgiving uses below rely on.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanApply))]
        private void ApplySettings()
        {
            bool deviceAddressStatus;
            switch (CurrentConnectionType)
            {
                case ConnectionType.Usb:
                    // Builds the serial address from the selected port with a fixed 115200.
                    Drive.UpdateComms(new CommsConnection(new ConnectionSettings
                    {
                        Address = new ConnectionAddress(SelectedSerialPort!.Value, 115200)
                        
                    }));
                    deviceAddressStatus = true;
                    break;

                case ConnectionType.Ip:
                    // The selected local endpoint comes first and the typed peer address second,
                    // the same pairing GetCurrentSelectedConnection reads back as ClientIpAddress
                    // and PeerIpAddress.
                    Drive.UpdateComms(new CommsConnection(new ConnectionSettings
                    {
                        Address = new ConnectionAddress(SelectedEndPoint!, IpAddress)
                    }));
                    deviceAddressStatus = true;
                    break;

                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Both cases that reach this point set the flag to true, so the address is written and
            // the window closed after every completed UpdateComms.
            if (deviceAddressStatus)
            {
                // DriveAddress starts as the drive's SlaveId and may have been edited. It is
                // written after the new connection is in place.
                Drive.DeviceAddress =
                    DeviceAddress.AddressDeviceDirect(DriveAddress);
                CloseWindow?.Invoke();
            }
        }

        [ExcludeFromCodeCoverage]
        partial void OnIpAddressChanged(string value)
        {
            ApplySettingsCommand.NotifyCanExecuteChanged();
        }

        [ExcludeFromCodeCoverage]
        partial void OnSelectedConnectionChanged(string value)
        {
            // Must come before the notify, because CanApply switches on CurrentConnectionType.
            CurrentConnectionType = _connectionTypes[value];
            ApplySettingsCommand.NotifyCanExecuteChanged();
        }

        [ExcludeFromCodeCoverage]
        partial void OnSelectedEndPointChanged(string? value)
        {
            ApplySettingsCommand.NotifyCanExecuteChanged();
        }

        [ExcludeFromCodeCoverage]
        partial void OnSelectedSerialPortChanged(SerialPortInformation? value)
        {
            ApplySettingsCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Invoked at the end of a successful ApplySettings. If it is left null, the ?.Invoke does
        /// nothing.
        /// </summary>
        public Close CloseWindow;
    }
}

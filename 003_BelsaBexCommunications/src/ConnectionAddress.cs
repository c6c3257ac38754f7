/*
 * Describes one physical link to a device as a value. Each constructor fills only the fields its
 * transport needs and sets the connection type; the other text fields stay empty and the baud rate
 * stays at 115200 unless set. Equality and hashing use every field except Properties, so two
 * addresses built from the same inputs compare equal. ToString picks its wording from the type,
 * and ConnectionSettings reads the type to decide which fields to compare.
 */
using System;
using System.Collections.Generic;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications;

public struct ConnectionAddress : IEquatable<ConnectionAddress>
{
    private readonly string _myBluetoothPort = string.Empty;
    private readonly BluetoothLeInformation? _myBluetoothInfo = null;
    private readonly string _mySerialPort = string.Empty;
    /// <summary>
    /// Not readonly because BaudRate has a public setter. The 115200 initializer applies to every
    /// constructor that does not assign BaudRate, such as the Ethernet and BLE ones.
    /// </summary>
    private int _myBaudRate = 115200;
    private readonly string _myClientIpAddress = string.Empty;
    private readonly string _myPeerIpAddress = string.Empty;
    private readonly string _myFriendlyName; //For nice representation of the connection
    private readonly ConnectionType _myType;
    /// <summary>
    /// A struct copy copies only this reference, so all copies of an address share one dictionary.
    /// Its contents take no part in Equals or GetHashCode.
    /// </summary>
    private readonly Dictionary<string, string> _properties = new Dictionary<string, string>();

    public ConnectionAddress(string clientIpAddress, string peerIpAddress)
    {
        _myClientIpAddress = clientIpAddress;
        _myPeerIpAddress = peerIpAddress;
        _myType = ConnectionType.Ethernet;
        // Reads the property, so it relies on the peer field being assigned on the line above; the
        // friendly name becomes the peer IP text.
        _myFriendlyName = PeerIpAddress;
    }

    public ConnectionAddress(BluetoothLeInformation bluetoothInfo)
    {
        _myBluetoothInfo = bluetoothInfo ?? throw new ArgumentNullException(nameof(bluetoothInfo));
        _myType = ConnectionType.BluetoothLowEnergy;
        _myFriendlyName = bluetoothInfo.DisplayDeviceName;
    }

    public ConnectionAddress(BluetoothLeInformation bluetoothInfo, string serialPort)
    {
        if (string.IsNullOrEmpty(serialPort))
        {
            // Empty text, as well as null, is reported as ArgumentNullException here.
            throw new ArgumentNullException(nameof(serialPort));
        }
        _myBluetoothInfo = bluetoothInfo ?? throw new ArgumentNullException(nameof(bluetoothInfo));
        _mySerialPort = serialPort;
        _myType = ConnectionType.BluetoothLowEnergyDongle;
        _myFriendlyName = bluetoothInfo.DisplayDeviceName;
    }

    public ConnectionAddress(BluetoothLeInformation bluetoothInfo, SerialPortInformation serialPort)
    {
        _myBluetoothInfo = bluetoothInfo ?? throw new ArgumentNullException(nameof(bluetoothInfo));
        _mySerialPort = serialPort.ConnectionString;
        _myType = ConnectionType.BluetoothLowEnergyDongle;
        _myFriendlyName = bluetoothInfo.DisplayDeviceName;
    }

    public ConnectionAddress(SerialPortInformation serialPort, int baudRate = 115200)
    {
        // Maps the discovered port kind to a transport. Incoming Bluetooth classic ports and BLE
        // dongle ports are refused, and any unlisted kind keeps the type's current default value.
        _myType = serialPort.PortType switch
        {
            SerialPortType.Usb => ConnectionType.Usb,
            SerialPortType.Unknown or SerialPortType.Rs485 => ConnectionType.Serial,
            SerialPortType.BtClassicOutGoing => ConnectionType.BluetoothClassic,
            SerialPortType.BtClassicInComing => throw new ArgumentException("Cannot use this port for bluetooth classic"),
            SerialPortType.BleDongle => throw new ArgumentException("Invalid selection"),
            _ => Type,
        };

        // Bluetooth classic keeps its port text in the Bluetooth field and every other kind in the
        // serial field, which is where ToString and the compatibility checks look for it.
        if (Type == ConnectionType.BluetoothClassic)
        {
            _myBluetoothPort = serialPort.ConnectionString;
        }
        else
        {
            _mySerialPort = serialPort.ConnectionString;
        }

        BaudRate = baudRate;
        _myFriendlyName = serialPort.FriendlyName;

        // Copies the port's extra properties into this address's dictionary. A key already present
        // is skipped, so the first value for a key is kept.
        foreach (var kvp in serialPort.Properties)
        {
            if (!Properties.ContainsKey(kvp.Key))
            {
                _ = Properties.TryAdd(kvp.Key, kvp.Value);
            }
        }
    }

    public ConnectionAddress(string serialPort, ConnectionType connectionType, int baudRate = 115200)
    {
        if (string.IsNullOrEmpty(serialPort))
        {
            throw new ArgumentException("Serial port cannot be empty or null");
        }

        // Only port-based types are accepted; BLE, BLE dongle and Ethernet need Bluetooth
        // information or IP addresses that this overload cannot carry, so they throw.
        if (connectionType is ConnectionType.BluetoothLowEnergy or ConnectionType.BluetoothLowEnergyDongle or ConnectionType.Ethernet)
        {
            throw new ArgumentException("Invalid type");
        }

        _myFriendlyName = serialPort;
        if (connectionType == ConnectionType.BluetoothClassic)
        {
            _myBluetoothPort = serialPort;
        }
        else
        {
            _mySerialPort = serialPort;
        }

        BaudRate = baudRate;
        _myType = connectionType;
    }

    /// <summary>
    /// The text is stored as given, with no empty or null check, and becomes both the Bluetooth
    /// port and the friendly name.
    /// </summary>
    public ConnectionAddress(string bluetoothPort)
    {
        _myBluetoothPort = bluetoothPort;
        _myType = ConnectionType.BluetoothClassic;
        _myFriendlyName = bluetoothPort;
    }

    public readonly string BluetoothPort => _myBluetoothPort;

    public readonly BluetoothLeInformation? BluetoothInfo => _myBluetoothInfo;

    public readonly string SerialPort => _mySerialPort;

    public int BaudRate
    {
        readonly get => _myBaudRate;
        set => _myBaudRate = value;
    }

    public readonly string ClientIpAddress => _myClientIpAddress;

    public readonly string PeerIpAddress => _myPeerIpAddress;

    public readonly string FriendlyName => _myFriendlyName;

    public readonly ConnectionType Type => _myType;

    public readonly Dictionary<string, string> Properties => _properties;

    public override string ToString()
    {
        // Example: a Serial address on COM3 at 9600 baud prints "Serial on COM3 @ 9600". The BLE
        // forms print no name when BluetoothInfo is null.
        return Type switch
        {
            ConnectionType.Usb => "USB on " + SerialPort,
            ConnectionType.Serial => $"Serial on {SerialPort} @ {BaudRate}",
            ConnectionType.BluetoothClassic => "BT on " + BluetoothPort,
            ConnectionType.BluetoothLowEnergy => "BLE on " + BluetoothInfo?.AdvertisedDeviceName,
            ConnectionType.BluetoothLowEnergyDongle => "BLED on " + SerialPort + " and " + BluetoothInfo?.AdvertisedDeviceName,
            ConnectionType.Ethernet => "Eth on P:" + PeerIpAddress + " C:" + ClientIpAddress,
            _ => base.ToString()
        };
    }

    public bool Equals(ConnectionAddress other)
    {
        // Compares field by field. BluetoothInfo goes through the static object.Equals, which
        // treats two nulls as equal and otherwise uses that type's own Equals.
        return BluetoothPort == other.BluetoothPort && Equals(BluetoothInfo, other.BluetoothInfo) && SerialPort == other.SerialPort && BaudRate == other.BaudRate && ClientIpAddress == other.ClientIpAddress && PeerIpAddress == other.PeerIpAddress && FriendlyName == other.FriendlyName && Type == other.Type;
    }

    public override bool Equals(object? obj)
    {
        return obj is ConnectionAddress address && Equals(address);
    }

    public static bool operator ==(ConnectionAddress connection1, ConnectionAddress connection2)
    {
        return connection1.Equals(connection2);
    }

    public static bool operator !=(ConnectionAddress connection1, ConnectionAddress connection2)
    {
        return !connection1.Equals(connection2);
    }

    public override int GetHashCode()
    {
        // Feeds Hasher the same fields that Equals compares, with the type passed as an int.
        return Hasher.Combine(new object?[] { BluetoothPort, BluetoothInfo, SerialPort, BaudRate, ClientIpAddress, PeerIpAddress, FriendlyName, (int) Type });
    }
}

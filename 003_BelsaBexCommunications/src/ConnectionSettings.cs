/*
 * Wraps a connection address and decides whether two settings describe the same link.
 * CheckForCompatibleConnection compares only settings of the same transport type and hands off to
 * one private check per type. It returns a ConnectionMatch that separates a full match from near
 * misses sharing the port or the client IP.
 */
using System;
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications;

public class ConnectionSettings
{
    public ConnectionAddress Address { get; set; }

    public bool IsUsb => Address.Type == ConnectionType.Usb;

    public bool IsSerial => Address.Type == ConnectionType.Serial;

    public bool IsBleDongle => Address.Type == ConnectionType.BluetoothLowEnergyDongle;

    public bool IsBle => Address.Type == ConnectionType.BluetoothLowEnergy;

    public bool IsBtClassic => Address.Type == ConnectionType.BluetoothClassic;

    public bool IsEthernet => Address.Type == ConnectionType.Ethernet;

    public ConnectionMatch CheckForCompatibleConnection(ConnectionSettings? other)
    {
        // Address is a struct, so this is true only when other is null.
        if (other?.Address is null)
        {
            return ConnectionMatch.NoMatch;
        }

        if (IsUsb && other.IsUsb)
        {
            return CheckForCompatibleConnectionUsb(other);
        }

        if (IsEthernet && other.IsEthernet)
        {
            return CheckForCompatibleConnectionEthernet(other);
        }

        if (IsBtClassic && other.IsBtClassic)
        {
            return CheckForCompatibleConnectionBtClassic(other);
        }

        if (IsSerial && other.IsSerial)
        {
            return CheckForCompatibleConnectionSerial(other);
        }

        if (IsBle && other.IsBle)
        {
            return CheckForCompatibleConnectionBle(other);
        }

        if (IsBleDongle && other.IsBleDongle)
        {
            return CheckForCompatibleConnectionBleDongle(other);
        }

        // Settings of different transport types never match, even when they name the same port.
        return ConnectionMatch.NoMatch;
    }

    private ConnectionMatch CheckForCompatibleConnectionBle(ConnectionSettings other)
    {
        // BLE links match only when both sides carry a plugin device with equal Id values; a
        // missing device on either side gives NoMatch.
        if (Address.BluetoothInfo!.BlePluginDevice == null)
        {
            return ConnectionMatch.NoMatch;
        }

        if (other.Address.BluetoothInfo!.BlePluginDevice == null)
        {
            return ConnectionMatch.NoMatch;
        }

        if (!Address.BluetoothInfo!.BlePluginDevice.Id.Equals(other.Address.BluetoothInfo!.BlePluginDevice.Id))
        {
            return ConnectionMatch.NoMatch;
        }

        return ConnectionMatch.Match;
    }

    private ConnectionMatch CheckForCompatibleConnectionUsb(ConnectionSettings other)
    {
        if (IsStringMatch(Address.SerialPort, other.Address.SerialPort))
        {
            // The same port at a different speed returns NoMatchSamePhy, e.g. COM3 at 115200
            // against com3 at 9600.
            return Address.BaudRate == other.Address.BaudRate ? ConnectionMatch.Match : ConnectionMatch.NoMatchSamePhy;
        }

        return ConnectionMatch.NoMatch;
    }

    private ConnectionMatch CheckForCompatibleConnectionBleDongle(ConnectionSettings other)
    {
        if (IsStringMatch(Address.SerialPort, other.Address.SerialPort))
        {
            bool allMatch = true;
            // Every byte of this side's Bluetooth address must equal the byte at the same index on
            // the other side. The loop runs over this side's length and does not stop at the first
            // difference.
            for (int i = 0; i < Address.BluetoothInfo!.BluetoothAddress.Length; i++)
            {
                byte mine = Address.BluetoothInfo!.BluetoothAddress[i];
                byte other1 = other.Address.BluetoothInfo!.BluetoothAddress[i];
                if (mine != other1)
                {
                    allMatch = false;
                }
            }

            if (allMatch)
            {
                return ConnectionMatch.Match;
            }
        }

        return ConnectionMatch.NoMatch;
    }

    private ConnectionMatch CheckForCompatibleConnectionSerial(ConnectionSettings other)
    {
        if (IsStringMatch(Address.SerialPort, other.Address.SerialPort))
        {
            // Serial follows the same rule as USB: port names are compared ignoring case, then the
            // baud rate decides between Match and NoMatchSamePhy.
            return Address.BaudRate == other.Address.BaudRate ? ConnectionMatch.Match : ConnectionMatch.NoMatchSamePhy;
        }

        return ConnectionMatch.NoMatch;
    }

    private ConnectionMatch CheckForCompatibleConnectionBtClassic(ConnectionSettings other)
    {
        // Bluetooth classic ignores baud rate and matches on the port name alone.
        if (IsStringMatch(Address.BluetoothPort, other.Address.BluetoothPort))
        {
            return ConnectionMatch.Match;
        }

        return ConnectionMatch.NoMatch;
    }

    private ConnectionMatch CheckForCompatibleConnectionEthernet(ConnectionSettings other)
    {
        // IP texts are compared with ordinal, case-sensitive == rather than IsStringMatch. The
        // same client with another peer gives NoMatchSameClient.
        if (Address.ClientIpAddress == other.Address.ClientIpAddress)
        {
            return Address.PeerIpAddress == other.Address.PeerIpAddress ? ConnectionMatch.Match : ConnectionMatch.NoMatchSameClient;
        }

        return ConnectionMatch.NoMatch;
    }

    private static bool IsStringMatch(string? string1, string? string2)
    {
        // Ordinal and case-insensitive, so "COM3" matches "com3", but text that differs in
        // anything other than letter case does not.
        return string1!.Equals(string2, StringComparison.OrdinalIgnoreCase);
    }

    public override string ToString()
    {
        return Address.ToString();
    }

    /// <summary>
    /// NoMatchSameClient and NoMatchSamePhy report that only the peer IP, or only the baud rate,
    /// differs.
    /// </summary>
    public enum ConnectionMatch
    {
        Match,
        NoMatch,
        NoMatchSameClient,
        NoMatchSamePhy
    }
}

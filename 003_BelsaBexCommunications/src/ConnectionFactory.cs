/*
 * Chooses the concrete connection class from the address type. Serial and USB share one class, and
 * BLE and BLE dongle share another that gets an empty string argument. An unrecognised type gives
 * null, which ConnectionManager turns into an exception.
 */
namespace BelsaBex.Communications;

internal static class ConnectionFactory
{
    public static Connection? CreateConnection(ConnectionSettings settings)
    {
        if (settings.IsSerial)
        {
            return new SerialConnection(settings);
        }

        if (settings.IsUsb)
        {
            return new SerialConnection(settings);
        }

        if (settings.IsEthernet)
        {
            return new EthernetConnection(settings);
        }

        if (settings.IsBle || settings.IsBleDongle)
        {
            return new BluetoothLowEnergyConnection(settings, "");
        }

        if (settings.IsBtClassic)
        {
            return new BluetoothClassicConnection(settings);
        }

        return null;
    }
}

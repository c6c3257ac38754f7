namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Kinds of link to a device.
    /// </summary>
    public enum ConnectionType
    {
        Usb,
        Serial,
        BluetoothClassic,
        BluetoothLowEnergy,
        BluetoothLowEnergyDongle,
        Ethernet,
    }
}

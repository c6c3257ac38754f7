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
        /// <summary>A Bluetooth link whose kind is chosen later.</summary>
        Bluetooth,
        /// <summary>A link through an FTDI USB adapter.</summary>
        Ftdi,
        /// <summary>An analogue link of an Optistick.</summary>
        Analog,
        USB = Usb,
        Rs485 = Serial,
        SerialConnection = Serial,
        Wired = Serial,
        Bt = BluetoothClassic,
        ClassicBluetooth = BluetoothClassic,
        BLE = BluetoothLowEnergy,
        BluetoothLe = BluetoothLowEnergy,
        BluetoothLE = BluetoothLowEnergy,
        BleBluetooth = BluetoothLowEnergy,
        Enet = Ethernet,
        Ip = Ethernet,
        EthernetAdapter = Ethernet,
        FTDI = Ftdi,
    }
}

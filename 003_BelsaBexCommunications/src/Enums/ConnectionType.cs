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
        /// <summary>Classic Bluetooth as the connection settings name it beside Bluetooth; no link is made of this kind.</summary>
        ClassicBluetooth,
        /// <summary>A link through an FTDI USB adapter.</summary>
        Ftdi,
        /// <summary>An analogue link of an Optistick.</summary>
        Analog,
        USB = Usb,
        Rs485 = Serial,
        SerialConnection = Serial,
        Wired = Serial,
        Bt = BluetoothClassic,
        Bluetooth = BluetoothClassic,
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

namespace BelsaBex.Communications
{
    /// <summary>
    /// Kinds of serial port.
    /// </summary>
    public enum SerialPortType
    {
        Unknown,
        Usb,
        Rs485,
        BtClassicOutGoing,
        BtClassicInComing,
        BleDongle,
        /// <summary>A port behind an FTDI USB adapter.</summary>
        Ftdi,
        /// <summary>Not a port: the choice of every port in a list.</summary>
        FilterAllPorts,
        UsbSerial = Usb,
        OtiUsb = Usb,
        Generic = Rs485,
        Bluetooth = BtClassicOutGoing,
        BluetoothLE = BleDongle,
    }
}

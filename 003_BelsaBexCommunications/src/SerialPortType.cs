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
    }
}

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The kinds of option a drive can carry. ETHERNET is another spelling of Ethernet.
    /// </summary>
    public enum OptionType
    {
        Ethernet,
        Encoder,
        BluetoothClassic,
        Analog,
        OptistickSmart,
        ETHERNET = Ethernet
    }
}

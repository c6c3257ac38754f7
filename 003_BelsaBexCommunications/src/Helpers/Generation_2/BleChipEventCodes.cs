namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// HCI event codes of the Bluetooth chip update.
    /// </summary>
    internal enum BleChipEventCodes : byte
    {
        ConnectionComplete = 0x03,
        DisconnectionComplete = 0x05,
        ReadBuffer = 0x0E,
        CommandStatus = 0x0F,
        NumberOfCompletedPackets = 0x13,
    }
}

namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// HCI command opcodes of the Bluetooth chip update.
    /// </summary>
    internal enum HciCommandOpCodes
    {
        CreateConnection = 0x0405,
        Disconnect = 0x0406,
        ReadBufferSize = 0x1005,
    }
}

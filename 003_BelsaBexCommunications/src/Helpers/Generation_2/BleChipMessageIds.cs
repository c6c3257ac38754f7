namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// HCI packet indicators of the Bluetooth chip update.
    /// </summary>
    internal enum BleChipMessageIds : byte
    {
        Command = 1,
        Data = 2,
        Event = 4,
    }
}

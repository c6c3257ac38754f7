namespace BelsaBex.Communications.Helpers.Generation_2
{
    /// <summary>
    /// Flash opcodes of the Bluetooth chip's update data packets.
    /// </summary>
    internal enum HciIsdapFlashCommandOpCodes
    {
        LockAndUnLock = 0x0001,
        WriteMemory = 0x0002,
        WriteContinue = 0x0003,
        EraseMemory = 0x0004,
    }
}

namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Error codes of a Gen2 error reply (command 0xFF).
    /// </summary>
    public enum OptibusGen2ErrorCode
    {
        DriveIsBusy = 1,
        OptistickIsBusy = 2,
        ParameterIndexOverLimit = 3,
        CommandIsNotSupported = 4,
        NoValidDataInMemory = 5,
        ValueOutOfRange = 6,
        WriteProtect = 7,
        Function_not_supported = CommandIsNotSupported,
        PLC_program_does_not_exist = NoValidDataInMemory,
    }
}

namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Status of a Gen3 firmware update; errors are negative.
    /// </summary>
    public enum FirmwareUpdateResponse : sbyte
    {
        Ok = 0,
        Completed = 1,
        Rebooting = 2,
        Ready = 3,
        ErrorInvalidState = -1,
        ErrorIncompatible = -2,
        ErrorNoValidImage = -3,
        ErrorInvalidRequest = -4,
        ErrorAccessDenied = -5,
        ErrorTimeout = -6,
    }
}

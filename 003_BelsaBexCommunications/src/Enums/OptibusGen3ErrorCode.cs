namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Error codes of a Gen3 exception reply.
    /// </summary>
    public enum OptibusGen3ErrorCode : ushort
    {
        CommandNotSupported = 1,
        ParameterDoesNotExist = 2,
        GatewayResponseTimeout = 3,
        UnknownError = 65535,
    }
}

/*
 * Lists the 16-bit status codes an Ethernet wrapper acknowledgement can carry, numbered 0 to 9,
 * where 0 is Success.
 */
namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Status of an Ethernet wrapper acknowledgement.
    /// </summary>
    internal enum AckStatus : ushort
    {
        Success = 0,
        MessageValidationError = 1,
        UnknownMessage = 2,
        SessionValidation = 3,
        DriveDataBufferFull = 4,
        ResourceNotAvailable = 5,
        SecondaryProtocolActive = 6,
        SessionActive = 7,
        DiagnosticsNotSupported = 8,
        DiagnosticsDisabled = 9,
    }
}

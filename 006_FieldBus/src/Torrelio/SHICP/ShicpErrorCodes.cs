/*
 * Byte-backed error codes; NoError is 0xff while RequestRejected is 0x00, so an unset value reads
 * as RequestRejected, not NoError.
 */
namespace FieldBus.Torrelio.SHICP
{
    public enum ShicpErrorCodes : byte
    {
        NoError = 0xff,

        RequestRejected = 0x00,
        AuthenticationFailed = 0x01,
        AuthenticationRequired = 0x02,
        UnsupportedMessageType = 0x03,
        HostNameTooLong = 0x1f,
        PasswordTooLong = 0x20,
        BadConfig = 0x21,
        Unknown = 0x22
    }
}

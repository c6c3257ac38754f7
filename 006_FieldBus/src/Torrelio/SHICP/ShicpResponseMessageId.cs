/*
 * Byte-backed reply identifiers where Unknown is 0, so an unset value reads as Unknown;
 * HostNameTooLong, PasswordTooLong and ConfigurationRejected share their numbers with
 * ShicpErrorCodes 0x1f, 0x20 and 0x21.
 */
using FieldBus.Modules;

namespace FieldBus.Torrelio.SHICP
{
    internal enum ShicpResponseMessageId : byte
    {
        Unknown = 0,
        ModuleDetected = 1,
        ConfigurationReceived = 2,
        RequestRejected = 3,
        AuthenticationFailed = 4,
        AuthenticationRequired = 5,
        UnsupportedMessage = 6,
        WinkReceived = 7,
        RestartReceived = 8,
        PingReceived = 9,
        HostNameTooLong = 31,
        PasswordTooLong = 32,
        ConfigurationRejected = 33,
        InternalError = 255
    }
}

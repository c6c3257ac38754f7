/*
 * Status codes with fixed uint values, so a raw number casts straight to a name; 0x04 to 0x63 have
 * no name.
 */
namespace FieldBus.EIP.Enums
{
    internal enum StatusEnum : uint
    {
        Success = 0x00,
        InvalidCommand = 0x01,
        InsufficientMemory = 0x02,
        IncorrectData = 0x03,
        InvalidSessionHandle = 0x64,
        InvalidLength = 0x65,
        UnsupportedEncapsulationProtocol = 0x69,
        EncapsulatedCipServiceNotAllowedOnPort = 0x6A,
        Unknown = 0x6B,
    }
}

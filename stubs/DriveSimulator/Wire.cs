// Stand-in for a drive: byte values of the wire fields the stand-in reads and writes, as the drive's protocols define them.
namespace DriveSimulator;

internal static class Wire
{
    // Optibus binary addressing schemes (a Slot or OptiFlow target carries one more byte).
    public const byte SchemeSelf = 0, SchemeSlot = 1, SchemeOptiFlow = 2;

    // Optibus binary data types.
    public const byte Bool = 0x00, Int8 = 0x01, UInt8 = 0x02, Int16 = 0x03, UInt16 = 0x04, Int32 = 0x05, UInt32 = 0x06,
        Int64 = 0x07, UInt64 = 0x08, Float = 0x0B, Double = 0x0C, String = 0x0D;

    // Optibus binary value and file statuses.
    public const byte ValueOk = 0x00, ValueDoesNotExist = 0x01, ValueOutOfRange = 0x02, ValueReadOnly = 0x03;
    public const byte FileOk = 0x00, FileOkEof = 0x01, FileInvalidHandle = 0x02, FileDoesNotExist = 0x05, FileCrcError = 0x0B;

    // Optibus binary identity attributes answered with a string.
    public const byte IdentitySoftwareVersion = 3, IdentityModelName = 7, IdentityPowerstageSoftwareVersion = 14;

    // Optibus binary error codes (answer 0xFE).
    public const byte ErrorCommandNotSupported = 0x01;

    // Ethernet wrapper message types and identifiers.
    public const byte TypeStandard = 0, TypeRequest = 1, TypeRequestAck = 2, TypeResponse = 3, TypeAcknowledgement = 4,
        TypeDataTransfer = 5, TypeDataTransferAck = 6;
    public const ushort IdDiscovery = 0x0001, IdKeepAlive = 0x0002, IdOpenSession = 0x0003, IdConnect = 0x0004,
        IdDisconnect = 0x0005, IdConfigureSession = 0x0101, IdDrivePacket = 0x0102, IdSessionStatus = 0x0103,
        IdDrivePacketModbus = 0x0104;
    public const ushort AckSuccess = 0, AckUnknownMessage = 2, AckSessionActive = 7;
    public const ushort PrimarySessionActive = 1;
}

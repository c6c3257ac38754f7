/*
 * Byte codes for binary Optibus commands, grouped by high nibble: 0x0_ general, 0x1_ objects, 0x2_
 * files and 0x3_ system.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary;

internal enum CommandId : byte
{
    // General
    Ping = 0x0,
    Identity = 0x1,
    ProtocolInfo = 0x2,
    Wink = 0x3,

    // Objects
    ReadObjectRaw = 0x10,
    ReadObjectExtended = 0x11,
    WriteObject = 0x12,
    ObjectInfo = 0x13,
    TraverseObjects = 0x14,

    // Files
    FileOpen = 0x20,
    FileClose = 0x21,
    FileRead = 0x22,
    FileWrite = 0x23,
    FileInfo = 0x24,
    FileSeek = 0x25,
    FileDelete = 0x26,
    FileList = 0x27,

    // System
    Reset = 0x30,
    Action = 0x31,
    Status = 0x32,
    /// <summary>
    /// 0x7E lies outside all four group ranges, so it stays apart from the ordinary commands.
    /// </summary>
    Error = 0x7E
}

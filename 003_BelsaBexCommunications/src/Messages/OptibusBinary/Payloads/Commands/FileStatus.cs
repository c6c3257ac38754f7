/*
 * Byte result codes for file commands, numbered 0x00 to 0x16 without gaps, so a received byte
 * above 0x16 matches no member.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

public enum FileStatus : byte
{
    Ok = 0x00,
    /// <summary>
    /// Reports success at end of file, so a check for Ok alone would miss this success case.
    /// </summary>
    OkEof = 0x01,
    InvalidHandle = 0x02,
    InvalidMode = 0x03,
    InvalidRequest = 0x04,
    DoesNotExist = 0x05,
    AccessDenied = 0x06,
    ReadOnly = 0x07,
    WriteOnly = 0x08,
    Incompatible = 0x09,
    TooBig = 0x0A,
    CrcError = 0x0B,
    InvalidState = 0x0C,
    Timeout = 0x0D,
    AdditionalDataSchemeNotSupported = 0x0E,
    NotSupported = 0x0F,
    InvalidArgument = 0x10,
    NoFreeHandles = 0x11,
    NoSpace = 0x12,
    DirectoryNotEmpty = 0x13,
    AlreadyExists = 0x14,
    Busy = 0x15,
    /// <summary>
    /// Successful; the file did not exist and was created.
    /// </summary>
    Created = 0x16,
}

/*
 * Byte codes for file operations: read, write, append or directory creation.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

internal enum FileOperation : byte
{
    Read = 0x00,
    Write = 0x01,
    Append = 0x02,
    CreateDirectory = 0x03
}

/*
 * Identifies metadata entries; only a terminator, value zero, is defined.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary;

internal enum MetaDataId : byte
{
    Terminator = 0x0
}

/*
 * Reply byte for a wink command: 0 means it cannot wink, 1 means success.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

internal enum WinkStatus : byte
{
    CannotWink = 0x00,
    Success = 0x01
}

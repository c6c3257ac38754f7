/*
 * Each payload reports the command id it belongs to.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads;

internal interface IPayload
{
    CommandId CmdId { get; }
}

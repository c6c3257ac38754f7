/*
 * Lets callers test any status reply for success through a single flag.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

internal interface IStatusResponse
{
    bool IsOk { get; }   
}

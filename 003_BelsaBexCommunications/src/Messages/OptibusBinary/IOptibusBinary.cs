/*
 * Shape of a binary Optibus message: a transaction byte, optional metadata entries and an optional
 * payload.
 */
using BelsaBex.Communications.Messages.OptibusBinary.MetaData;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads;

#nullable enable
namespace BelsaBex.Communications.Messages.OptibusBinary;

internal interface IOptibusBinary
{
    byte TxId { get; }

    IMetaData[]? MetaData { get; set; }

    IPayload? Data { get; set; }
}

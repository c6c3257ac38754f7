/*
 * Pairs a Modbus request with the completion source that the queue worker resolves once the
 * connection replies or throws, so the caller can await the outcome.
 */
using BelsaBex.Communications.Messages.Modbus;
using System.Threading.Tasks;

namespace BelsaBex.Communications.Queue;

internal class ModbusQueueMessage : QueueMessage
{
    public ModbusQueueMessage(TaskCompletionSource<ModbusQueueResponse> completionSource,
        ModbusMessageSend msg, System.Threading.CancellationToken token) : base(token)
    {
        CompletionSource = completionSource;
        Msg = msg;
    }

    /// <summary>
    /// Resolved with SetResult even when sending fails, so awaiting never throws; check the
    /// response's Exception.
    /// </summary>
    public TaskCompletionSource<ModbusQueueResponse> CompletionSource { get; }
    public ModbusMessageSend Msg { get; }
}

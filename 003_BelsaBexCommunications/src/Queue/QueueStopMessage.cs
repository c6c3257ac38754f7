/*
 * Control item that ends the worker loop and discards the items still pending.
 */
using System.Threading;

namespace BelsaBex.Communications.Queue;

public class QueueStopMessage : QueueMessage
{
    public QueueStopMessage() : base(CancellationToken.None)
    {
    }
}

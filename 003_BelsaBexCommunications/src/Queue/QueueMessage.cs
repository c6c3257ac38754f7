/*
 * Base of every queued item: the token is fixed at construction, and MessageQueue.Enqueue stamps
 * EnqueueTime in UTC.
 */
using System;
using System.Threading;

namespace BelsaBex.Communications.Queue;

public abstract class QueueMessage
{
    protected QueueMessage(CancellationToken cancellationToken)
    {
        CancellationToken = cancellationToken;
    }

    public DateTime EnqueueTime
    {
        get;
        set;
    }

    public CancellationToken CancellationToken { get; }
}

/*
 * Base of every reply: ResponseTime is the UTC time of construction, and Exception stays null
 * unless the handler caught an error.
 */
using System;

namespace BelsaBex.Communications.Queue;

public abstract class QueueResponse
{
    protected QueueResponse(QueueMessage originalRequest)
    {
        OriginalRequest = originalRequest;
        ResponseTime = DateTime.UtcNow;
    }

    public DateTime ResponseTime { get; }

    public QueueMessage OriginalRequest { get; }

    public Exception Exception { get; set; }
}

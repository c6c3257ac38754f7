/*
 * Reply type for a start item; it adds nothing to QueueResponse.
 */
using System.Collections.Generic;

namespace BelsaBex.Communications.Queue;

internal class QueueStartResponse : QueueResponse
{
    public QueueStartResponse(QueueMessage originalRequest) : base(originalRequest) { }
}

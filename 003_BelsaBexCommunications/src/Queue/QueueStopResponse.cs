/*
 * Reply type for a stop item; it adds nothing to QueueResponse.
 */
namespace BelsaBex.Communications.Queue;

internal class QueueStopResponse : QueueResponse
{
    public QueueStopResponse(QueueMessage originalRequest) : base(originalRequest)
    {
    }
}

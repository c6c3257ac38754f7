/*
 * Holds the reply as an IOptibusMessageReceive; when the send fails, Msg is null and the inherited
 * Exception holds the error.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Queue;

internal class OptibusAsciiQueueResponse : QueueResponse
{
    public IOptibusMessageReceive Msg { get; }

    public OptibusAsciiQueueResponse(QueueMessage originalRequest, IOptibusMessageReceive msg) : base(originalRequest)
    {
        Msg = msg;
    }
}

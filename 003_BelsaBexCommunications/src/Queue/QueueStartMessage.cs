/*
 * Control item that makes MessageQueue start its worker; its token is None.
 */
using System.Threading;

namespace BelsaBex.Communications.Queue;

public class QueueStartMessage : QueueMessage
{
    public QueueStartMessage() : base(CancellationToken.None)
    {
    }
}

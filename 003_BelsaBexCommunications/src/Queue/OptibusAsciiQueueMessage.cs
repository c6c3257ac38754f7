/*
 * Carries an ASCII Optibus request, its cancellation token and the completion source that
 * MessageQueue's worker resolves after Connection.SendAndReceiveAsync returns or throws.
 */
using BelsaBex.Communications.Messages.OptibusAscii;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications.Queue;

internal class OptibusAsciiQueueMessage : QueueMessage
{
    public OptibusAsciiQueueMessage(TaskCompletionSource<OptibusAsciiQueueResponse> completionSource, OptibusMessageAscii msg, CancellationToken token) : base(token)
    {
        CompletionSource = completionSource;
        Msg = msg;
    }

    public TaskCompletionSource<OptibusAsciiQueueResponse> CompletionSource { get; }
    public OptibusMessageAscii Msg { get; }
}

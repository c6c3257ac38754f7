/*
 * Queue lifecycle states, numbered implicitly from Idle = 0 in declared order.
 */
namespace BelsaBex.Communications.Queue;

public enum QueueState
{
    Idle,
    Starting,
    Running,
    Stopping,
    Stopped,
    Cancelled
}

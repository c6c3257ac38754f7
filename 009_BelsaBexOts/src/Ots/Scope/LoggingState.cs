/*
 * Names three states: idle, logging and streaming.
 */
namespace BelsaBex.Ots.Scope
{
    public enum LoggingState
    {
        Idle,
        Logging,
        Streaming
    }
}

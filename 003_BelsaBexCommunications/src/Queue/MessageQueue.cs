using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace BelsaBex.Communications.Queue;

/// <summary>
/// Represents a message queue which issues request, managing any of the timeouts,
/// retries that may be necessary.
/// </summary>
internal class MessageQueue
{
    /// <summary>
    /// The Worker task that drains the queue. It is replaced on each successful Start.
    /// </summary>
    private Task _task;
    /// <summary>
    /// Counts releases, one per enqueue. The worker may drain several messages per wake-up, leaving
    /// surplus counts that only cause empty passes.
    /// </summary>
    private readonly SemaphoreSlim _queueEvent = new(0);
    private readonly System.Collections.Concurrent.ConcurrentQueue<QueueMessage> _queueMessages = new ();
    private object _lock = new();

    public int GetQueueCount() => _queueMessages.Count;
    public QueueState State { get; internal set; }
    public IConnection Connection { get; internal set; }

    /// <summary>
    /// Queues up a message for handling.
    /// </summary>
    /// <param name="message">The message</param>
    /// <returns>True if queued otherwise false (if the queue is stopping or stopped, or a Start command could not be processed)</returns>
    public bool Enqueue(QueueMessage message)
    {
        // A Stop makes the queue reject everything afterwards, including a later Start, because
        // State is never reset from Stopped.
        if(State is QueueState.Stopping or QueueState.Stopped)
        {
            //discard the message
            return false;
        }

        // A Start does not begin the worker a second time if one is already starting or running.
        // The Start message itself is still queued, so the worker can move State to Running.
        if (message is QueueStartMessage)
        {
            lock (_lock) //this lock will never create an issue as it would never be interlocked with the Worker (that method always does a lock prior to performing operations anyway).
            {
                if (State is QueueState.Starting or QueueState.Running)
                {
                    //Not really an exception - should just ignore it really...
                    return false;
                }


                if (_task?.Status == TaskStatus.Running)
                {
                    return false;
                }

                State = QueueState.Starting;
                _task = Task.Run(Worker);
            }
        }

        if (message is QueueStopMessage)
        {
            // State changes here before the Stop message is queued, so any Enqueue arriving later
            // is rejected.
            State = QueueState.Stopping;
        }

        message.EnqueueTime = DateTime.UtcNow;
        _queueMessages.Enqueue(message);
        _queueEvent.Release(1); //Notify someone that there is something new on the queue

        return true;
    }

    public bool Enqueue(QueueMessage[] messages)
    {
        // All stops at the first rejected message, so the remaining messages are never queued.
        return messages
            .Select(Enqueue) // bool
            .All(isQueued => isQueued == true);
    }

    public QueueMessage Dequeue()
    {
        if (_queueMessages.TryDequeue(out var result))
        {
            return result;
        }
        return null;
    }

    private async Task Worker()
    {
        var run = true;
        while (run)
        {
            // Waiting on the semaphore avoids spinning while the queue is empty.
            await _queueEvent.WaitAsync().ConfigureAwait(false);

            var newMessage = Dequeue();
            while (newMessage != null)
            {
                switch (newMessage)
                {
                    case QueueStartMessage:
                        HandleStartMessage();
                        break;
                    case QueueStopMessage:
                        HandleStopMessage();
                        // After Stop, the queue is cleared and the loop exits. Any messages still
                        // waiting are dropped, and their completion sources are never set, so
                        // anyone awaiting them waits indefinitely.
                        run = false; //The only way this thread can end
                        break;
                    case OptibusAsciiQueueMessage optiMsg:
                        await HandleOptibusAsciiMessage(optiMsg).ConfigureAwait(false);
                        break;
                    case ModbusQueueMessage modbusMsg:
                        await HandleModbusMessage(modbusMsg).ConfigureAwait(false);
                        break;
                    default:
                        // An unknown message type ends the worker with a faulted task, and State
                        // stays as it was.
                        throw new Exception("Unknown message type");
                }

                if (!run)
                {
                    break; //We want to completely shut down, not just clear the queue.
                }

                //Check to see if there is something new on the queue
                newMessage = Dequeue();
            }
        }
        // Reached only after a Stop message.
        State = QueueState.Stopped;
    }

    private async Task HandleOptibusAsciiMessage(OptibusAsciiQueueMessage optiMsg)
    {
        try
        {
            var result = await Connection.SendAndReceiveAsync(optiMsg.Msg, optiMsg.CancellationToken).ConfigureAwait(false);
            // Failures are passed back on the response's Exception property rather than faulting
            // the task, so callers must check Exception.
            optiMsg.CompletionSource.SetResult(new OptibusAsciiQueueResponse(optiMsg, result));
        }
        catch (Exception e)
        {
            optiMsg.CompletionSource.SetResult(new OptibusAsciiQueueResponse(optiMsg, null) { Exception = e });
        }
    }

    private async Task HandleModbusMessage(ModbusQueueMessage modbusMsg)
    {
        try
        {
            var result = await Connection.SendAndReceiveAsync(modbusMsg.Msg, modbusMsg.CancellationToken).ConfigureAwait(false);
            modbusMsg.CompletionSource.SetResult(new ModbusQueueResponse(modbusMsg, result));
        }
        catch (Exception e)
        {
            modbusMsg.CompletionSource.SetResult(new ModbusQueueResponse(modbusMsg, null) { Exception = e });
        }
    }

    private void HandleStartMessage()
    {
        // Moves to Running only from Starting. A Start processed in any other state does nothing.
        if (State == QueueState.Starting)
        {
            State = QueueState.Running;
        }
    }

    private void HandleStopMessage()
    {
        State = QueueState.Stopping;
        Clear();
    }

    /// <summary>
    /// Removes pending messages without completing their completion sources.
    /// </summary>
    public void Clear()
    {
        _queueMessages.Clear();
    }
}

/*
 * Wraps the Modbus reply; if sending fails, the worker builds it with a null Msg and sets
 * Exception.
 */
using BelsaBex.Communications.Messages.Modbus;

namespace BelsaBex.Communications.Queue;

internal class ModbusQueueResponse : QueueResponse
{
    public ModbusQueueResponse(QueueMessage originalRequest, ModbusMessageReceive msg) : base(originalRequest)
    {
        Msg = msg;
    }
    public ModbusMessageReceive Msg { get; }
}

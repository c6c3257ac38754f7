namespace BelsaBex.Communications.Messages.Modbus
{
    /// <summary>
    /// A Modbus message, sent or received.
    /// </summary>
    internal interface IModbusMessage
    {
    }
}

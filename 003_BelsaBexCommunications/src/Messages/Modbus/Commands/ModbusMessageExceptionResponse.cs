/*
 * Holds a Modbus exception reply: the single body byte after the base header is the exception
 * code.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Received a modbus exception message.
    /// </summary>
    internal class ModbusMessageExceptionResponse : ModbusMessageReceive
    {
        public ModbusMessageExceptionResponse(byte[] msgBytes) : base(msgBytes)
        {
            ExceptionCode = Reader.ReadByte();
        }

        public byte ExceptionCode { get; }
    }
}

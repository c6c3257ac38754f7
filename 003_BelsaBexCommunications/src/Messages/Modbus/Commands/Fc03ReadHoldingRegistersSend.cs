/*
 * Builds a read-holding-registers request by appending the starting address and register count,
 * each as a big-endian 16-bit value, after the header written by the base class.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 3
    /// </summary>
    internal class Fc03ReadHoldingRegistersSend : ModbusMessageSend
    {
        public Fc03ReadHoldingRegistersSend(byte slaveAddress, ushort startingAddress, ushort numberOfRegisters) :
            base(slaveAddress, ModbusFunctionCode.ReadHoldingRegisters)
        {
            Writer.Write(startingAddress);
            Writer.Write(numberOfRegisters);
        }
    }
}

/*
 * Builds a read-input-registers request by appending the starting address and register count as
 * big-endian 16-bit values after the base header.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 4
    /// </summary>
    internal class Fc04ReadInputRegisterSend : ModbusMessageSend
    {
        public Fc04ReadInputRegisterSend(byte slaveAddress, ushort startingAddress, ushort numberOfRegisters) :
            base(slaveAddress, ModbusFunctionCode.ReadInputRegister)
        {
            Writer.Write(startingAddress);
            Writer.Write(numberOfRegisters);
        }
    }
}

/*
 * Builds a write-single-register request by appending the register address and value as big-endian
 * 16-bit words after the base header.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 6
    /// </summary>
    internal class Fc06WriteSingleRegisterSend : ModbusMessageSend
    {
        public Fc06WriteSingleRegisterSend(byte slaveAddress, ushort registerAddress, ushort registerValue) :
            base(slaveAddress, ModbusFunctionCode.WriteSingleRegister)
        {
            Writer.Write(registerAddress);
            Writer.Write(registerValue);
        }
    }
}

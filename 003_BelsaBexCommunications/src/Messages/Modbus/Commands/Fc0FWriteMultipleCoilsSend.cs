/*
 * Creates a write-multiple-coils frame that contains only the slave address and function code.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 15
    /// </summary>
    internal class Fc0FWriteMultipleCoilsSend : ModbusMessageSend
    {
        public Fc0FWriteMultipleCoilsSend(byte slaveAddress) : base(slaveAddress, ModbusFunctionCode.WriteMultipleCoils)
        {
        }
    }
}

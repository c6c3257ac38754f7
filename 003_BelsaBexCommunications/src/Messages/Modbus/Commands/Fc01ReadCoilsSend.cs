/*
 * Builds a read-coils request by appending the starting address and the coil count, each as a
 * big-endian 16-bit value, after the header written by the base class.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 1
    /// </summary>
    internal class Fc01ReadCoilsSend : ModbusMessageSend
    {
        public Fc01ReadCoilsSend(byte slaveAddress, ushort startingAddress, ushort numberOfCoils) :
            base(slaveAddress, ModbusFunctionCode.ReadCoils)
        {
            Writer.Write(startingAddress);
            Writer.Write(numberOfCoils);
        }
    }
}

/*
 * Builds a read-discrete-inputs request by appending the starting address and input count, each as
 * a big-endian 16-bit value, after the base header.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 2
    /// </summary>
    internal class Fc02ReadDiscreteInputsSend : ModbusMessageSend
    {
        public Fc02ReadDiscreteInputsSend(byte slaveAddress, ushort startingAddress, ushort numberOfInputs) :
            base(slaveAddress, ModbusFunctionCode.ReadDiscreteInputs)
        {
            Writer.Write(startingAddress);
            Writer.Write(numberOfInputs);
        }
    }
}

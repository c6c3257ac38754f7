/*
 * Builds a write-multiple-registers request. It writes the starting address, the register count, a
 * byte count, then each value as a big-endian 16-bit word.
 */
namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 16
    /// </summary>
    internal class Fc10WriteMultipleRegistersSend : ModbusMessageSend
    {
        public Fc10WriteMultipleRegistersSend(byte slaveAddress, ushort startingAddress, ushort[] values) :
            base(slaveAddress, ModbusFunctionCode.WriteMultipleRegisters)
        {
            Writer.Write(startingAddress);
            Writer.Write((ushort) values.Length);
            Writer.WriteByte(GetByteCount(values));
            foreach (var value in values)
            {
                Writer.Write(value);
            }
        }

        private static byte GetByteCount(ushort[] values)
        {
            // The byte count is two per register, kept to the low eight bits. Three values give 6;
            // 128 values give 256, which masks to 0.
            return (byte) (values.Length * 2 & 0xFF);
        }
    }
}

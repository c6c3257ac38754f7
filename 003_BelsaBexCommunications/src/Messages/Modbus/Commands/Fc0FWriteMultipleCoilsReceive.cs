/*
 * Accepts a write-multiple-coils reply. Beyond the base class's CRC check and header read, it only
 * confirms the function code and exposes no body fields.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 15
    /// </summary>
    internal class Fc0FWriteMultipleCoilsReceive : ModbusMessageReceive
    {
        public Fc0FWriteMultipleCoilsReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.WriteMultipleCoils)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 15);
            }
        }
    }
}

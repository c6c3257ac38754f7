/*
 * Parses the write-single-register reply into the register address and value it carries. The base
 * class has already checked the CRC and read the header.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 6
    /// </summary>
    internal class Fc06WriteSingleRegisterReceive : ModbusMessageReceive
    {
        public Fc06WriteSingleRegisterReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.WriteSingleRegister)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 6);
            }

            RegisterAddress = Reader.ReadUInt16();
            RegisterValue = Reader.ReadUInt16();
        }

        public ushort RegisterAddress { get; }
        public ushort RegisterValue { get; }
    }
}

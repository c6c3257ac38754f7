/*
 * Parses the write-multiple-registers reply into the starting address and register count it
 * echoes. The base class has already validated the CRC and read the header.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 16
    /// </summary>
    internal class Fc10WriteMultipleRegistersReceive : ModbusMessageReceive
    {
        public Fc10WriteMultipleRegistersReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.WriteMultipleRegisters)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 16);
            }

            StartingAddress = Reader.ReadUInt16();
            NumberOfRegisters = Reader.ReadUInt16();
        }

        public ushort StartingAddress { get; }
        public ushort NumberOfRegisters { get; }
    }
}

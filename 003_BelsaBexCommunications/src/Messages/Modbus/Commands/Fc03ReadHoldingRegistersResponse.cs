/*
 * Parses a read-holding-registers reply into 16-bit register values. The base class has already
 * checked the CRC and read the header.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 3
    /// </summary>
    internal class Fc03ReadHoldingRegistersResponse : ModbusMessageReceive
    {
        public Fc03ReadHoldingRegistersResponse(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.ReadHoldingRegisters)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 3);
            }

            // The byte count is halved to get the register count: 6 gives 3 registers. An odd
            // count drops the last byte, because integer division rounds down.
            var count = Reader.ReadByte() / 2;
            Values = new ushort[count];
            for (var i = 0; i < count; i++)
            {
                Values[i] = Reader.ReadUInt16();
            }
        }

        public ushort[] Values { get; }
    }
}

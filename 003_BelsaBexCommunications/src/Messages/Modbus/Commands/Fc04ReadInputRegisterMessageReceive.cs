/*
 * Parses a read-input-registers reply into 16-bit values. The base class has already checked the
 * CRC and read the header.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 4
    /// </summary>
    internal class Fc04ReadInputRegisterMessageReceive : ModbusMessageReceive
    {
        public Fc04ReadInputRegisterMessageReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.ReadInputRegister)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 4);
            }

            // Two bytes per register, so a byte count of 4 gives 2 values. An odd count drops its
            // last byte through integer division.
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

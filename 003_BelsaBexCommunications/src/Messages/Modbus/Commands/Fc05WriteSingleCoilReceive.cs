/*
 * Parses the write-single-coil reply into the coil address and an on/off flag. The base class has
 * already checked the CRC and read the header.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 5
    /// </summary>
    internal class Fc05WriteSingleCoilReceive : ModbusMessageReceive
    {
        public Fc05WriteSingleCoilReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.WriteSingleCoil)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 5);
            }

            OutputAddress = Reader.ReadUInt16();
            var outputValue = Reader.ReadUInt16();

            // Only the exact word 0xFF00 counts as on. The word 0x0000, and any other value, reads
            // as off.
            OutputValue = outputValue == 0xFF00;
        }

        public ushort OutputAddress { get; }
        public bool OutputValue { get; }
    }
}

/*
 * Parses a Modbus read-coils reply into a flat array of coil states. The base class has already
 * checked the CRC and read the slave address and function code.
 */
using System.Collections;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 1
    /// </summary>
    internal class Fc01ReadCoilsMessageReceive : ModbusMessageReceive
    {
        public Fc01ReadCoilsMessageReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.ReadCoils)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 1);
            }

            // The value is not used; the array length comes from the bytes that remain.
            _ = Reader.ReadByte(); // Readout the byte count
            // Each remaining byte gives eight entries, least significant bit first. The array
            // length is therefore a multiple of eight and can hold padding bits beyond the coils
            // requested.
            var bits = new BitArray(Reader.ReadRemainingBytes());
            Coils = new bool[bits.Length];
            bits.CopyTo(Coils, 0);
        }

        public bool[] Coils { get; }
    }
}

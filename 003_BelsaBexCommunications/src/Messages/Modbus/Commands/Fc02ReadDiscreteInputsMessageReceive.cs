/*
 * Parses a Modbus read-discrete-inputs reply into one boolean per input bit. The base class has
 * already checked the CRC and read the slave address and function code.
 */
using System.Collections;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.Modbus.Commands
{
    /// <summary>
    /// Modbus Function Code 2
    /// </summary>
    internal class Fc02ReadDiscreteInputsMessageReceive : ModbusMessageReceive
    {
        public Fc02ReadDiscreteInputsMessageReceive(byte[] msgBytes) : base(msgBytes)
        {
            if (FunctionCode != ModbusFunctionCode.ReadDiscreteInputs)
            {
                throw new OptibusIncorrectCommandException((byte) FunctionCode, 2);
            }

            // The byte count is discarded, so the array size depends only on how many body bytes
            // arrived.
            _ = Reader.ReadByte(); // Readout the byte count
            // Bits are taken least significant first from each byte. Two data bytes give 16
            // entries, even if fewer inputs were requested.
            var bits = new BitArray(Reader.ReadRemainingBytes());
            InputStatus = new bool[bits.Length];
            bits.CopyTo(InputStatus, 0);
        }

        public bool[] InputStatus { get; }
    }
}

/*
 * Base for every parsed Modbus reply. The constructor compares the trailing two CRC bytes with a
 * CRC-16 computed over the rest of the frame, then reads the slave address and function code.
 * Subclasses continue reading their body from the shared Reader, which stops before the CRC.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Messages.Modbus
{
    internal abstract class ModbusMessageReceive : IModbusMessage
    {
        private readonly byte[] _fullMessageBytes;

        protected ModbusMessageReceive(in byte[] msgBytes)
        {
            // Body bytes are the message bytes less the last 2 including the CRCs.
            Reader = new BigEndianBinaryReader(msgBytes.Take(msgBytes.Length - 2).ToArray());
            _fullMessageBytes = msgBytes;

            // For input of one byte, Take(-1) yields an empty sequence without error, so this
            // check is what rejects it.
            if (msgBytes.Length < 4)
            {
                throw new ArgumentException(nameof(msgBytes));
            }

            var crcWord = GetCrcWord(msgBytes);


            // The CRC covers every byte except the last two, matching the bytes the Reader was
            // given.
            using var crc16 = new Crc16();
            crc16.Append(msgBytes.Take(msgBytes.Length - 2).ToArray());
            var crcCalculated = crc16.GetHashAndReset();

            if (crcWord != crcCalculated)
            {
                throw new ChecksumException();
            }


            SlaveAddress = Reader.ReadByte();
            FunctionCode = Reader.ReadEnumByte<ModbusFunctionCode>();
        }

        private static ushort GetCrcWord(byte[] msgBytes)
        {
            // The second-to-last byte is the high byte: trailing bytes 0x12, 0x34 give 0x1234.
            return (ushort) ((msgBytes[^2] << 8) + msgBytes[^1]);
        }

        public byte SlaveAddress { get; set; }
        public ModbusFunctionCode FunctionCode { get; set; }

        protected BigEndianBinaryReader Reader { get; }

        public override string ToString()
        {
            // The hex dump includes the CRC bytes; bytes 0x01, 0x03 print as "0103".
            return string.Concat(Array.ConvertAll(_fullMessageBytes, x => x.ToString("X2")));
        }
    }
}

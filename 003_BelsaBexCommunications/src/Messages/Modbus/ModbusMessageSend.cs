/*
 * Base for outgoing Modbus frames. The constructor writes the slave address and function code, and
 * subclass constructors append the body. Build then appends the CRC once and returns the bytes.
 */
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Messages.Modbus
{
    internal abstract class ModbusMessageSend : IModbusMessage
    {
        private readonly object _lock = new();
        /// <summary>
        /// Ensures the CRC is appended only once, so repeated Build or ToString calls return the
        /// same frame.
        /// </summary>
        private bool _isChecksumAddedToWriter;

        protected ModbusMessageSend(byte slaveAddress, ModbusFunctionCode functionCode)
        {
            SlaveAddress = slaveAddress;
            FunctionCode = functionCode;
            Writer.WriteByte(SlaveAddress);
            Writer.WriteEnum(FunctionCode);
        }

        protected BigEndianBinaryWriter Writer { get; } = new BigEndianBinaryWriter();
        public byte SlaveAddress { get; set; }
        public ModbusFunctionCode FunctionCode { get; set; }

        public byte[] Build(Crc16 crc16)
        {
            // The lock covers the check and the append together, so two concurrent Build calls
            // cannot both add a checksum.
            lock (_lock)
            {
                if (!_isChecksumAddedToWriter)
                {
                    // The CRC covers everything written so far. The body must therefore be
                    // complete before Build is first called, because later writes would land after
                    // the checksum.
                    crc16.Append(Writer.Serialise());
                    var checksum = crc16.GetHashAndReset();
                    Writer.Write(checksum);
                    _isChecksumAddedToWriter = true;
                }

                return Writer.Serialise();
            }
        }

        public override string ToString()
        {
            using var crc = new Crc16();
            // Calling ToString runs Build, so it also seals the frame with its CRC.
            return string.Concat(Array.ConvertAll(Build(crc), x => x.ToString("X2")));
        }
    }
}

/*
 * Parses a discovery response from an Optibus module, continuing where the base constructor
 * stopped after the 15-byte header (protocol identifier, session handle, message type and message
 * id). A wrong message id or type throws NoResponseException, and a total length that disagrees
 * with the length prefix throws OptibusLengthException. The body is then read strictly in wire
 * order. The protocol version byte decides how wide the version fields are and whether the
 * trailing fieldbus fields exist.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using System.Net;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// This message provides about the Optibus module to identify itself on the network
    /// </summary>
    sealed class Cmd0001DiscoveryReceive : OptibusEthernetReceive
    {
        /// <summary>
        /// These five keep their -1 or empty defaults for protocol versions 1 and 0x82, whose
        /// responses do not carry them.
        /// </summary>
        public int Svn { get; } = -1;
        public int HardwareVersion { get; } = -1;
        public string FieldbusName { get; } = string.Empty;
        public int FieldbusVersion { get; } = -1;
        public int FieldbusRevision { get; } = -1;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0001DiscoveryReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0001DiscoveryReceive(IEnumerable<byte> messageBytes)
                : base(messageBytes)
        {
            if (MessageId != MessageIdentifiers.Discovery)
            {
                throw new NoResponseException();
            }

            if (MessageType != MessageType.Response)
            {
                throw new NoResponseException();
            }

            // DataLength consumes the variable-length prefix and advances Reader, so adding
            // Position gives the total expected size; e.g. a one-byte prefix of 32 leaves Position
            // at 16, requiring exactly 48 bytes.
            var expectedLength = DataLength() + Reader.Position;
            if (PayLoad.Count != expectedLength)
            {
                throw new OptibusLengthException((int)expectedLength, PayLoad.Count, (int)expectedLength);
            }

            ProtocolVersion = Reader.ReadByte();
            ConnectionUniqueIdentifier = Reader.ReadStringWithVariableLength();
            ProductCode = Reader.ReadStringWithVariableLength();
            BrandedCustomerName = Reader.ReadStringWithVariableLength();

            if (ProtocolVersion == 1 || ProtocolVersion == 0x82)
            {
                // Older versions send the version as one byte in hundredths, so 150 becomes 1.50.
                Version = (decimal)Reader.ReadByte() / 100M;
                Revision = Reader.ReadByte();
            }
            else
            {
                // Newer versions use 16-bit fields; 1234 becomes 12.34.
                Version = (decimal)Reader.ReadUInt16() / 100M;
                Revision = Reader.ReadUInt16();
                Svn = Reader.ReadUInt16();
                HardwareVersion = Reader.ReadUInt16();
            }

            ModuleSerialNumber = Reader.ReadStringWithVariableLength();

            // The MAC bytes carry their own length prefix; bytes 0x0A, 0xFF format as "0A:FF".
            var byteLength = GetPayloadLength();
            var bytes = Reader.ReadBytes(byteLength);
            MacAddress = string.Join(":", bytes.Select(m => m.ToString("X2")));
            BuildData = Reader.ReadStringWithVariableLength();

            // If the text does not parse as an address, ModuleIpAddress stays null.
            if (IPAddress.TryParse(Reader.ReadStringWithVariableLength(), out var address))
            {
                ModuleIpAddress = address;
            }

            if (ProtocolVersion is 1 or 0x82)
            {
                /*nothing more*/
                return;
            }

            FieldbusName = Reader.ReadStringWithVariableLength();
            FieldbusVersion = Reader.ReadUInt16();
            FieldbusRevision = Reader.ReadUInt16();
        }

        public int ProtocolVersion { get; }
        public string ConnectionUniqueIdentifier { get; }
        public string ProductCode { get; }
        public string BrandedCustomerName { get; }
        public decimal Version { get; }
        public int Revision { get; }
        public string ModuleSerialNumber { get; }
        public string MacAddress { get; }
        public string BuildData { get; }
        public IPAddress ModuleIpAddress { get; }
    }
}

using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.EthernetWrapper
{
    /// <summary>
    /// Base class for all Optibus Ethernet messages
    /// </summary>
    internal abstract class OptibusEthernet
    {
        #region "Data Members"

        /// <summary>
        /// The Optibus Ethernet Protocol unique identifier
        /// </summary>
        protected static internal ulong ProtocolIdentifier => 16860977635905451272;

        /// <summary>
        /// All of the build data for the messages
        /// </summary>
        public List<byte> PayLoad = new();

        /// <summary>
        /// Frame starts in received data are found by searching for this sequence.
        /// </summary>
        internal static byte[] ProtocolIdentifierBytes { get; } = new byte[] { 0xE9, 0xFE, 0x39, 0xD3, 0x99, 0xF3, 0x35, 0x08 };
        #endregion

        #region "Public Functions"

        /// <summary>
        /// Represents the according packet data on screen
        /// </summary>
        /// <returns>A string representing the packet contents</returns>
        public override string ToString()
        {
            // Prints the payload as uppercase hex with no separators, two digits per byte.
            return string.Concat(Array.ConvertAll(PayLoad.ToArray(), x => x.ToString("X2")));
        }

        #endregion
    }

    /// <summary>
    /// Base class for all Optibus Ethernet Received messages
    /// </summary>
    abstract class OptibusEthernetReceive : OptibusEthernet
    {
        #region "Data Members"
        protected BigEndianBinaryReader Reader { get; }

        public uint SessionHandle { get; }
        public MessageType MessageType { get; }
        public MessageIdentifiers MessageId { get; }

        #endregion

        #region "Constructor"

        public OptibusEthernetReceive(IEnumerable<byte> messageBytes)
        {
            // The header is read in a fixed order: 8-byte identifier (skipped, not compared),
            // 4-byte session handle, 1-byte type, 2-byte id. Subclasses continue reading from
            // position 15.
            PayLoad = messageBytes.ToList();
            Reader = new BigEndianBinaryReader(PayLoad.ToArray());
            Reader.ReadUInt64(); // Protocol Identifier
            SessionHandle = Reader.ReadUInt32();
            MessageType = Reader.ReadEnumByte<MessageType>();
            MessageId = Reader.ReadEnumUInt16<MessageIdentifiers>();
        }
        #endregion

        /// <summary>
        /// Returns the payload length
        /// </summary>
        /// <returns>The Payload Length</returns>
        protected int DataLength()
        {
            return GetPayloadLength();
        }

        /// <summary>
        /// Gets the Payload length from the remaining bytes in the stream together with the position after it
        /// </summary>
        /// <param name="x">Not used</param>
        /// <param name="y">The reader position after the length plus one</param>
        /// <returns>The Payload Length</returns>
        public int GetPayloadLength(int x, out int y)
        {
            var value = GetPayloadLength();
            y = (int)Reader.Position + 1;
            return value;
        }

        /// <summary>
        /// Gets the Payload length from the remaining bytes in the stream
        /// </summary>
        /// <returns>The Payload Length</returns>
        protected int GetPayloadLength()
        {
            // Below 0x80, the byte is the length itself. Otherwise its low 7 bits give the number
            // of big-endian length bytes that follow. 0x25 gives 37, 0x82 0x01 0x2C gives 300, and
            // 0x80 alone gives 0.
            int size = Reader.ReadByte();
            if ((size & 0x80) == 0x80)
            {
                var numExtraBytes = (size & 0x7F);
                size = 0;
                for (var i = 0; i < numExtraBytes; i++)
                {
                    size *= 0x100;
                    size += Reader.ReadByte();
                }
            }
            else
            {
                size &= 0x7F;
            }

            return size;
        }
    }

    /// <summary>
    /// Base class for all Optibus Ethernet Send messages
    /// </summary>
    abstract class OptibusEthernetSend : OptibusEthernet
    {
        protected BigEndianBinaryWriter Writer { get; } = new();

        public OptibusEthernetSend(uint sessionHandle, MessageType messageType, MessageIdentifiers messageId)
        {
            // Every sent frame starts with this header, in the order the receive constructor reads
            // it. Subclasses then append the size field and body and copy the serialised writer
            // into PayLoad.
            Writer.Write(ProtocolIdentifier);
            Writer.Write(sessionHandle);
            Writer.WriteEnum(messageType);
            Writer.WriteEnum(messageId);
        }
    }
}

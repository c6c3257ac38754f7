/*
 * Parses one complete received frame into header fields, a single meta data entry and a command
 * payload. The constructor checks the length, reads the header through BigEndianBinaryReader, and
 * builds the meta data through the shared MetaDataFactory. It then passes the remaining bytes to
 * OptiBusBinaryFactory.BuildPayload, which picks the command type. Any step that cannot parse
 * throws from the constructor, so a constructed instance always has Data set.
 */
using System;
using System.Linq;
using System.Diagnostics;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData.Types;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads;


namespace BelsaBex.Communications.Messages.OptibusBinary
{
    internal class OptibusBinaryReceive : IOptibusBinary
    {
        private static readonly OptiBusBinaryFactory _factory = new OptiBusBinaryFactory();
        private static readonly MetaDataFactory _metaDataFactory = new MetaDataFactory();

        public OptibusBinaryReceive(byte[] messageBytes)
        {
            if (messageBytes == null)
            {
                throw new ArgumentNullException(nameof(messageBytes));
            }

            // Nine bytes is the smallest frame. With Self addressing on both sides, the header is
            // 2 length bytes + 1 target scheme + 1 source scheme + 3 bytes for tx id, status and
            // flags + 1 meta data id, which is 8 bytes, plus at least the command byte.
            if (messageBytes.Length < 9)
            {
                if (System.Diagnostics.Debugger.IsAttached)
                {
                    System.Diagnostics.Debugger.Break();
                }
                throw new OptibusLengthException(9, messageBytes.Length, 9);
            }

            using var reader = new BigEndianBinaryReader(messageBytes);
            
            // The first two bytes hold the length of the whole frame, header included, and must
            // equal the array length exactly, so both trailing and missing bytes are rejected.
            MessageLength = reader.ReadUInt16();
            if (messageBytes.Length != MessageLength)
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Length, 9);
            }

            TargetAddressScheme = reader.ReadEnumByte<AddressingScheme>();

            // Slot and OptiFlow carry one address byte after the scheme. Self carries none and
            // leaves TargetAddressValue at 0.
            switch (TargetAddressScheme)
            {
                case AddressingScheme.Slot:     TargetAddressValue = reader.ReadByte();    break; 
                case AddressingScheme.OptiFlow: TargetAddressValue = reader.ReadByte();    break;
                case AddressingScheme.Self:                                                break;
                default:                        throw new NotSupportedException($"{TargetAddressScheme} not supported currently");
            }
            
            SourceAddressScheme = reader.ReadEnumByte<AddressingScheme>();

            switch (SourceAddressScheme)
            {
                case AddressingScheme.Slot:     SourceAddressValue = reader.ReadByte();    break; 
                case AddressingScheme.OptiFlow: SourceAddressValue = reader.ReadByte();    break;
                case AddressingScheme.Self:                                                break;
                default:                        throw new NotSupportedException($"{SourceAddressScheme} not supported currently");
            }
            
            // At the point where a sent frame has its two-byte response size limit, the received
            // header has the Status and Flags bytes instead.
            TxId   = reader.ReadByte();
            Status = reader.ReadByte();
            Flags  = reader.ReadByte();

            // Start meta data
            var metaDataId = reader.ReadByte();

            int metaDataLen = -1;
            if (metaDataId == Id00TerminatorReceive.Id)
            {
                metaDataLen = Id00TerminatorReceive.ExpectedDataLength;
            }

            // The buffer given to MetaDataFactory.Build holds the id byte followed by its data.
            // For example, an ExpectedDataLength of 0 would give a one-byte array holding only the
            // terminator id.
            byte[] metaDataBytes = new byte[Math.Max(metaDataLen, 0) + 1];
            metaDataBytes[0] = metaDataId;

            if (metaDataLen > 0)
            {
                // Copies straight from messageBytes at the reader's position, which is just after
                // the id. The reader itself does not advance, which is why the payload offset is
                // computed by hand below.
                Array.Copy(messageBytes, reader.Position, metaDataBytes, 1, metaDataLen);
            }

            MetaData = new[] { _metaDataFactory.Build(metaDataBytes) };
        
            // The payload starts after the meta data bytes, so everything from there to the end of
            // the frame goes to BuildPayload, command byte first.
            var position = (int)reader.Position;
            position += metaDataLen;

            // Start reading the payload
            var payloadBytes = messageBytes.Skip(position).ToArray();
            Data = _factory.BuildPayload(payloadBytes);
        }

        public AddressingScheme TargetAddressScheme { get; set; }
        public int              TargetAddressValue  { get; }
        public AddressingScheme SourceAddressScheme { get; set; }
        public int              SourceAddressValue  { get; }
        public ushort           MessageLength       { get; set; }
        public byte             TxId                { get; } 
        public byte             Status              { get; } 
        public byte             Flags               { get; }
        public IMetaData[]      MetaData            { get; set; }
        public IPayload         Data                { get; set; }
    }
}

/*
 * Parses a drive data packet transfer into the reported free buffer space and a list of
 * sequence-numbered packets, and throws NoResponseException for any other message identifier or
 * type.
 */
using System.Collections.Generic;
using System.IO;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Commands.DataClasses;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0102DriveDataPacketReceive : OptibusEthernetReceive
{
    public int BufferFree { get; }
    public DriveDataPacket[] PackData { get; }

    public Cmd0102DriveDataPacketReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
    {
        if (MessageId != MessageIdentifiers.DrivePacketData || MessageType != MessageType.DataTransfer)
            throw new NoResponseException();

        var dataLength = DataLength() + Reader.Position;
        // If the declared data length plus the bytes already read does not equal the payload size,
        // nothing is parsed: BufferFree stays zero and PackData stays null.
        if (PayLoad.Count != dataLength) return;

        BufferFree = Reader.ReadInt32();
        var dataPackets = new List<DriveDataPacket>();
        do
        {
            ushort sequenceNumber;
            try
            {
                // Running out of bytes before a sequence number ends the list instead of failing
                // the parse.
                sequenceNumber = Reader.ReadUInt16();
            }
            catch (EndOfStreamException)
            {
                break;
            }

            var payloadLength = GetPayloadLength();
            // A zero-length entry is skipped, and continue still checks the loop condition.
            if (payloadLength <= 0)
                continue;

            var packetBytes = Reader.ReadBytes(payloadLength);
            var dataPacket = new DriveDataPacket(packetBytes, sequenceNumber);
            dataPackets.Add(dataPacket);
        } while (Reader.Position < PayLoad.Count);

        PackData = dataPackets.ToArray();
    }
}

/*
 * Parses a Modbus drive data transfer into the free buffer space and a single sequence-numbered
 * packet, and throws NoResponseException for any other identifier or type.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Commands.DataClasses;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal class Cmd0104DriveDataPacketModbusReceive : OptibusEthernetReceive
{
    public DriveDataPacket PacketData { get; }
    public int BufferFree { get; }

    public Cmd0104DriveDataPacketModbusReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
    {
        if (MessageId != MessageIdentifiers.DrivePacketDataModbus || MessageType != MessageType.DataTransfer)
            throw new NoResponseException();

        var dataLength = DataLength() + Reader.Position;
        if (PayLoad.Count != dataLength) return;

        BufferFree = Reader.ReadInt32();

        var sequenceNumber = Reader.ReadUInt16();
        var payloadLength = GetPayloadLength();
        // A zero length, or a length that runs past the end of the payload, leaves PacketData as a
        // default struct with a null byte array instead of reading short.
        if (payloadLength <= 0 || PayLoad.Count < Reader.Position + payloadLength)
            return;
        var packetBytes = Reader.ReadBytes(payloadLength);
        PacketData = new DriveDataPacket(packetBytes, sequenceNumber);
    }
}

/*
 * Builds a Modbus drive data transfer. The Modbus message is built with a CRC-16 helper, then
 * wrapped with the buffer size and sequence number in a big-endian buffer, whose length is written
 * ahead of it in the base writer.
 */
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Utils;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal class Cmd0104DriveDataPacketModbusSend : OptibusEthernetSend
{
    public Cmd0104DriveDataPacketModbusSend(
        uint sessionHandle,
        uint bufferSize,
        ModbusMessageSend messageToSend,
        ref ushort sequenceNumber) : base(sessionHandle,
        MessageType.DataTransferRequiresAcknowledgment, MessageIdentifiers.DrivePacketDataModbus)
    {
        // The CRC helper is disposed once the message bytes are built.
        using (var crc16 = new Crc16())
        {
            var messageBytes = messageToSend.Build(crc16);
            using (var writer = new BigEndianBinaryWriter())
            {
                writer.Write(bufferSize);
                writer.Write(sequenceNumber);
                // The caller's counter advances by one on each call and wraps from 65535 to 0.
                sequenceNumber++;
                writer.WriteVariableLength(messageBytes.Length);
                writer.Write(messageBytes);
                var tmp = writer.Serialise();
                Writer.WriteVariableLength(tmp.Length);
                Writer.Write(tmp);
                PayLoad.AddRange(Writer.Serialise());
            }
        }
    }
}

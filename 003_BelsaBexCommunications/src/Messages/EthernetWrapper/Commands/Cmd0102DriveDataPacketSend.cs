/*
 * Builds a drive data packet transfer carrying one or more ASCII Optibus messages, each tagged
 * with the next value of the caller's sequence counter.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusBinary;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0102DriveDataPacketSend : OptibusEthernetSend
{
    public Cmd0102DriveDataPacketSend(
        uint sessionHandle,
        uint bufferSize,
        OptibusMessageAscii[] optibusMessagesToSend,
        ref ushort sequenceNumber) : base(sessionHandle, MessageType.DataTransferRequiresAcknowledgment,
        MessageIdentifiers.DrivePacketData)
    {
        PrepareDataBytes(bufferSize, optibusMessagesToSend, ref sequenceNumber);
    }

    /// <summary>
    /// Wraps a single message in a one-element array, so the counter handling is shared with the
    /// array form.
    /// </summary>
    public Cmd0102DriveDataPacketSend(
        uint sessionHandle,
        uint bufferSize,
        OptibusMessageAscii optibusMessageToSend,
        ref ushort sequenceNumber) : this(sessionHandle, bufferSize, [optibusMessageToSend], ref sequenceNumber)
    {
    }

    /// <summary>
    /// Inside the inner buffer come the buffer size, then, for each message, its sequence number, a
    /// variable-length byte count and its bytes; the inner buffer is then written with a length
    /// prefix into the base writer.
    /// </summary>
    private void PrepareDataBytes(
        uint bufferSize,
        IEnumerable<OptibusMessageAscii> optibusMessagesToSend,
        ref ushort sequenceNumber)
    {
        using (var writer = new BigEndianBinaryWriter())
        {
            writer.Write(bufferSize);
            foreach (var optibusMessage in optibusMessagesToSend)
            {
                writer.Write(sequenceNumber);
                writer.WriteVariableLength(optibusMessage.MessageBytes.Count);
                writer.Write(optibusMessage.MessageBytes.ToArray());
                // This advances the caller's ref counter, so three messages sent from 10 leave the
                // caller holding 13; at 65535 the ushort wraps to 0.
                sequenceNumber++;
            }

            var tmp = writer.Serialise();
            Writer.WriteVariableLength(tmp.Length);
            Writer.Write(tmp);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

/*
 * Parses the drive's acknowledgement of a configure-drive-data-session request into three 16-bit
 * settings, and throws NoResponseException for any other message identifier or type.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0101ConfigDriveDataSessionReceive : AckReceive
{
    public int OptibusTimeOut { get; }
    public int EthernetLowWaterThreshold { get; }
    public int EthernetMaxDelay { get; }

    public Cmd0101ConfigDriveDataSessionReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
    {
        if (MessageId != MessageIdentifiers.ConfigureDriveDataSession || MessageType != MessageType.Acknowledgement)
            throw new NoResponseException();
        var dataLength = DataLength();
        // With no data, all three values keep their default of zero.
        if (dataLength <= 0)
            return;

        // These are read in wire order, each as an unsigned 16-bit value widened to int.
        OptibusTimeOut = Reader.ReadUInt16();
        EthernetLowWaterThreshold = Reader.ReadUInt16();
        EthernetMaxDelay = Reader.ReadUInt16();
    }
}

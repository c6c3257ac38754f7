/*
 * Parses the response to a drive data session status request: the module's primary and secondary
 * protocols with their statuses, then the buffer size and free space. Any other identifier or type
 * throws NoResponseException, and a length mismatch leaves every property at its default.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

// ReSharper disable CheckNamespace

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands;

internal sealed class Cmd0103DriveDataSessionStatusReceive : OptibusEthernetReceive
{
    public PrimaryProtocol ModulePrimaryProtocol { get; }
    public PrimaryProtocolStatus ModulePrimaryProtocolStatus { get; }
    public SecondaryProtocol ModuleSecondaryProtocol { get; }
    public SecondaryProtocolConnectionStatus ModuleSecondaryProtocolStatus { get; }
    public SecondaryProtocolOperationStatus ModuleSecondaryOperationStatus { get; }
    public int BufferSize { get; }
    public int BufferFree { get; }

    public Cmd0103DriveDataSessionStatusReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
    {
        if (MessageId != MessageIdentifiers.DriveDataSessionStatus || MessageType != MessageType.Response)
            throw new NoResponseException();

        var dataLength = DataLength() + Reader.Position;
        if (PayLoad.Count != dataLength) return;

        // Field order and widths must match the wire: byte, 16-bit, byte, 16-bit, 32-bit, 32-bit.
        ModulePrimaryProtocol = Reader.ReadEnumByte<PrimaryProtocol>();
        ModulePrimaryProtocolStatus = Reader.ReadEnumUInt16<PrimaryProtocolStatus>();
        ModuleSecondaryProtocol = Reader.ReadEnumByte<SecondaryProtocol>();
        // One 16-bit word packs two secondary statuses, which the helpers below split apart.
        var tmp = Reader.ReadUInt16();
        ModuleSecondaryProtocolStatus = GetSecondaryProtocolStatus(tmp);
        ModuleSecondaryOperationStatus = GetSecondaryProtocolOperationStatus(tmp);
        BufferSize = Reader.ReadInt32();
        BufferFree = Reader.ReadInt32();
    }

    private static SecondaryProtocolConnectionStatus GetSecondaryProtocolStatus(
        ushort secondaryProtocolStatus)
    {
        // Bits 0-1 give the connection status; for the word 0x0006 (binary 110) this is 2.
        return (SecondaryProtocolConnectionStatus)(byte)(secondaryProtocolStatus & 3);
    }

    private static SecondaryProtocolOperationStatus GetSecondaryProtocolOperationStatus(
        ushort secondaryProtocolStatus)
    {
        // Bits 2-3 give the operation status; for 0x0006, shifting right by 2 gives 1, and masking
        // keeps 1.
        return (SecondaryProtocolOperationStatus)(byte)((secondaryProtocolStatus >> 2) & 3);
    }
}

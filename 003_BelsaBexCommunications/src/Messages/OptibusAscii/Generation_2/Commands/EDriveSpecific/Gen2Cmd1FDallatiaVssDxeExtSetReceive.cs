/*
 * Decodes the DallatiaVssDxeExtSetcommand reply into a sub-command status byte, a 16-bit parameter
 * status register and six 16-bit reserved words. It first requires exactly 38 characters and the
 * matching command number.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd1FDallatiaVssDxeExtSetReceive : OptibusMessageGen2Receive
{
    /// <inheritdoc />
    public Gen2Cmd1FDallatiaVssDxeExtSetReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber((byte)Gen2CommandNumber.DallatiaVssDxeExtSetcommand);
        // Fields are read strictly in wire order, one byte then seven 16-bit values, for 15 data
        // bytes in all. The reserved words are stored but not interpreted here.
        SubCommandStatusRegister = Reader.ReadByte();
        ParameterStatusRegister = Reader.ReadUInt16();
        Reserved1 = Reader.ReadUInt16();
        Reserved2 = Reader.ReadUInt16();
        Reserved3 = Reader.ReadUInt16();
        Reserved4 = Reader.ReadUInt16();
        Reserved5 = Reader.ReadUInt16();
        Reserved6 = Reader.ReadUInt16();
    }

    public override int MessageLength => 38;
    public int SubCommandStatusRegister { get; }
    public int ParameterStatusRegister { get; }
    public int Reserved1 { get; }
    public int Reserved2 { get; }
    public int Reserved3 { get; }
    public int Reserved4 { get; }
    public int Reserved5 { get; }
    public int Reserved6 { get; }
}

/*
 * Decodes the GetParameterIndex reply. After the exact-length and command checks, it reads the
 * operation byte and three index bytes, in the same order that Gen2Cmd1CGetParameterIndexSend
 * writes them.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

internal sealed class Gen2Cmd1CGetParameterIndexReceive : OptibusMessageGen2Receive
{
    public Gen2Cmd1CGetParameterIndexReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        // The reply must be exactly 16 characters. Its four data bytes are the only fields read
        // here, so any change to that count must change MessageLength too.
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber((byte)Gen2CommandNumber.GetParameterIndex);
        Operation = Reader.ReadByte();
        Index1 = Reader.ReadByte();
        Index2 = Reader.ReadByte();
        Index3 = Reader.ReadByte();
    }

    /// <inheritdoc />
    public override int MessageLength => 16;

    /// <summary>
    /// OPERATION (SFNCTN byte copied from st_drive_fnctn)
    /// </summary>
    public int Operation { get; }

    /// <summary>
    /// Index Value 1
    /// </summary>
    public int Index1 { get; }

    /// <summary>
    /// Index Value 2
    /// </summary>
    public int Index2 { get; }

    /// <summary>
    /// Index Value 3
    /// </summary>
    public int Index3 { get; }
}

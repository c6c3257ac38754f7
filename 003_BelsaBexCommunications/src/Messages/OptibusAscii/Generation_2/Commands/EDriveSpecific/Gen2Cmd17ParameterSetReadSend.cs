/*
 * Builds the ParameterSetRead request naming one parameter set by index; the index is written as a
 * single byte and also exposed through Index.
 */
using System;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

internal sealed class Gen2Cmd17ParameterSetReadSend : OptibusMessageGen2Send
{
    public Gen2Cmd17ParameterSetReadSend(int address, int index) : base(address, (byte)Gen2CommandNumber.ParameterSetRead)
    {
        Index = index;
        Writer.WriteByte(index);
        Build();
    }

    public int Index { get; }
}

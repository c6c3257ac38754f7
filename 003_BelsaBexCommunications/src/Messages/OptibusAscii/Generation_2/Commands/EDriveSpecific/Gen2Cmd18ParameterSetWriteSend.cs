/*
 * Builds the ParameterSetWrite request: one index byte followed by exactly eight 16-bit values in
 * array order. Any other count throws ArgumentException before anything is written, and a null
 * array throws NullReferenceException at the length check.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd18ParameterSetWriteSend : OptibusMessageGen2Send
{
    /// <inheritdoc />
    public Gen2Cmd18ParameterSetWriteSend(int address, int index, int[] parameterValues) : base(address, (byte)Gen2CommandNumber.ParameterSetWrite)
    {
        if (parameterValues.Length != 8)
            throw new ArgumentException(@"Must write 8 parameter values", nameof(parameterValues));

        Index = index;
        Writer.WriteByte(index);

        foreach (int value in parameterValues)
            Writer.WriteUInt16(value);

        Build();
    }

    public int Index { get; }
}

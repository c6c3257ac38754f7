/*
 * Decodes the 'p' acknowledgement of a speed-reference write. It carries no data, so only the
 * exact 7-character length and the command letter are checked after the base frame checks.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdPWriteSpeedReferenceReceive : OptibusMessageGen1Receive
{
    /// <inheritdoc />
    public Gen1CmdPWriteSpeedReferenceReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('p');
    }

    /// <inheritdoc />
    public override int MessageLength => 7;
}

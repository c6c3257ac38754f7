/*
 * Decodes the 'n' acknowledgement, which carries no data. Construction fails unless the frame is
 * exactly 7 characters, passes the base checksum and origin checks, and carries command letter
 * 'n'.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdNFullDefaultReceive : OptibusMessageGen1Receive
{
    public Gen1CmdNFullDefaultReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('n');
    }

    /// <inheritdoc />
    public override int MessageLength => 7;
}

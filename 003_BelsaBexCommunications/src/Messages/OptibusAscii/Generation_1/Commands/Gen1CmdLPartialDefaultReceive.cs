/*
 * Decodes the 'l' acknowledgement, which carries no data. It only checks that the frame is exactly
 * the 7-character minimum and that its command letter is 'l', and throws otherwise.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdLPartialDefaultReceive : OptibusMessageGen1Receive
{
    public Gen1CmdLPartialDefaultReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('l');
    }

    /// <inheritdoc />
    public override int MessageLength => 7;
}

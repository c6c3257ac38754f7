/*
 * Decodes the 'o' reply to a parameter-list write, which carries the group and parameter indexes
 * as one ASCII digit each.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdOWriteParameterListReceive : OptibusMessageGen1Receive
{
    public Gen1CmdOWriteParameterListReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('o');

        // Subtracting 48, the code of '0', turns a digit character into its value, so '3' becomes
        // 3. This mirrors the + '0' on the send side.
        GroupIndex = (int)(Reader.ReadChar() - 48);
        ParameterIndex = (int)(Reader.ReadChar() - 48);
    }

    public int GroupIndex { get; }

    public int ParameterIndex { get; }

    /// <inheritdoc />
    public override int MessageLength => 9;
}

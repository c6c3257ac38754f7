/*
 * Decodes the 'e' error reply. After the base frame checks, it verifies the exact length 9 (seven
 * framing characters plus one two-character byte) and the command letter, then reads one error
 * byte.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using System.Linq;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdEErrorReceive : OptibusMessageGen1Receive, IOptibusErrorMessage
{
    private readonly int _errorCode;

    public Gen1CmdEErrorReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());

        CheckCommandNumber('e');
        _errorCode = Reader.ReadByte();
    }

    /// <summary>
    /// This is a plain cast, so a code with no matching enum member still yields a value rather
    /// than throwing.
    /// </summary>
    public OptibusGen1ErrorCode Error => (OptibusGen1ErrorCode)_errorCode;

    /// <inheritdoc />
    public override int MessageLength => 9;

    /// <inheritdoc />
    public int ErrorCode => _errorCode;
}

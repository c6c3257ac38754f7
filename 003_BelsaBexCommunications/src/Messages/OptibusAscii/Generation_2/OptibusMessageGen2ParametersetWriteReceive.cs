/*
 * Parses write-parameter replies. After the base constructor handles the header and checksum, the
 * reply must be exactly 10 bytes and must carry the command number the subclass passes in. A
 * single index byte is then read. MessageLength is sealed, so subclasses cannot change the 10-byte
 * rule.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Base class for receiving responses when writing parameter values
/// </summary>
internal abstract class OptibusMessageGen2ParametersetWriteReceive : OptibusMessageGen2Receive
{
    protected OptibusMessageGen2ParametersetWriteReceive(IReadOnlyCollection<byte> messageBytes, int commandNumber) :
        base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(commandNumber);

        Index = Reader.ReadByte();
    }

    public sealed override int MessageLength => 10;

    public int Index { get; }
}

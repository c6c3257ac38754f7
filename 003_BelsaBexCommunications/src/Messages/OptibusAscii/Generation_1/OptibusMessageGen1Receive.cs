/*
 * Base for Gen 1 replies. The constructor copies the bytes, checks the 7-character minimum and the
 * start flag, reads the address and command letter, and verifies the checksum, leaving Reader at
 * the first data byte. Subclass constructors then check the exact length and command letter before
 * reading their fields.
 */
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1;

/// <inheritdoc cref="OptibusMessageGen1" />
internal abstract class OptibusMessageGen1Receive : OptibusMessageGen1, IOptibusMessageReceive
{
    /// <inheritdoc />
    public abstract int MessageLength { get; }

    /// <inheritdoc />
    public OptibusMessageGen1Receive(IReadOnlyCollection<byte> messageBytes)
    {
        if (messageBytes == null)
            throw new ArgumentNullException(nameof(messageBytes));

        MessageBytes = messageBytes.ToList();
        Reader = new AsciiReader(messageBytes.ToArray());

        // This is checked before any read so that the fixed-position reads have bytes to use:
        // start flag, two address characters, command letter, two checksum characters and end
        // flag.
        if (MessageBytes.Count < SmallestResponseLength())
            throw new OptibusLengthException(SmallestResponseLength(), MessageBytes.Count, SmallestResponseLength());

        if (!CheckMessageOrigin((byte)Reader.ReadChar()))
            throw new OptibusOriginException();

        DriveAddress = Reader.ReadByte();

        CommandNumber = (byte)Reader.ReadChar();

        if (!CheckChecksum())
            throw new ChecksumException();
    }

    /// <inheritdoc cref="AsciiReader" />
    protected AsciiReader Reader { get; }

    /// <inheritdoc />
    public bool CheckChecksum()
    {
        // The checksum sits as two hexadecimal characters just before the end flag; a frame ending
        // in '5', 'A' and the end flag gives 0x5A = 90.
        int responseChecksum = OptibusUtilities.AsciiBytesToInt(new[]
        {MessageBytes[^3], MessageBytes[^2]}, 16);

        // Offset 1 and length Count - 4 skip the start flag and the last three characters, so the
        // sum covers address, command letter and data, matching what Build sums on the send side.
        byte checksum = CalculateChecksum(MessageBytes.ToArray(), 1, MessageBytes.Count - 4);

        return responseChecksum == checksum;
    }

    /// <inheritdoc />
    public bool CheckLength(int expectedLength)
    {
        return expectedLength == MessageBytes?.Count;
    }

    /// <inheritdoc />
    public bool CheckMessageOrigin(byte startFlag1 = 0)
    {
        byte cmdFlag = MessageBytes[0];

        return cmdFlag == StartFlag0Receive ||
               cmdFlag == StartFlag1Receive ||
               cmdFlag == StartFlag2Receive;
    }

    /// <inheritdoc />
    public int SmallestResponseLength()
    {
        return 7;
    }

    /// <inheritdoc />
    public virtual void CheckCommandNumber(int commandNumber)
    {
        if (commandNumber != CommandNumber)
            throw new OptibusIncorrectCommandException(commandNumber, CommandNumber);
    }
}

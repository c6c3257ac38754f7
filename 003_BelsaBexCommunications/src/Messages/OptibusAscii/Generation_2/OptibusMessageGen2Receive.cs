using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

/// <summary>
/// Base class for all messages received from OPTIBUS devices
/// </summary>
internal abstract class OptibusMessageGen2Receive : OptibusMessageGen2, IOptibusMessageReceive
{
    /// <summary>
    /// Reads the header fields in wire order, so subclasses continue reading from the shared reader
    /// just after the header.
    /// </summary>
    protected OptibusMessageGen2Receive(IReadOnlyCollection<byte> messageBytes)
    {
        if (messageBytes == null)
        {
            throw new ArgumentNullException(nameof(messageBytes));
        }

        MessageBytes = messageBytes.ToList();
        Reader = new AsciiReader(messageBytes.ToArray());

        //BLE chip messages are in a totally different format - they don't fall into the normal attributes like other OPTIBUS gen2 communications
        if (this is IBleChipMsg)
        {
            // Wireless chip pass-through bytes skip the length, origin, header and checksum
            // checks, so any byte sequence is accepted.
            return;
        }

        // Checked before any read so a short buffer raises a length error instead of a reader
        // error.
        if (MessageBytes.Count < SmallestResponseLength())
        {
            throw new OptibusLengthException(SmallestResponseLength(), MessageBytes.Count, SmallestResponseLength());
        }

        var startFlag = (byte) Reader.ReadChar();

        if (!CheckMessageOrigin(startFlag))
        {
            throw new OptibusOriginException();
        }

        // Each start flag has its own header layout; the IO form carries a 24-bit address between
        // two skipped bytes and no command number.
        if (startFlag == StartFlagIoReceive)
        {
            Reader.ReadByte();
            DriveAddress = Reader.ReadInt24();
            Reader.ReadByte();
        }
        else if (startFlag == StartFlagPowerReceive)
        {
            // The power form carries the record type character as its command number, followed by
            // a skipped byte and a 32-bit address.
            CommandNumber = (byte) Reader.ReadChar();

            Reader.ReadByte();
            DriveAddress = Reader.ReadInt32();
        }
        else
        {
            DriveAddress = Reader.ReadByte();
            CommandNumber = Reader.ReadByte();
        }

        // Replies that echo the sender's checksum are exempt, since their trailing checksum does
        // not cover their own bytes.
        if (this is not IResponseWithSendersChecksum && !CheckChecksum())
        {
            throw new ChecksumException();
        }
    }

    public abstract int MessageLength { get; }
    protected AsciiReader Reader { get; }

    /// <summary>
    /// Check the received checksum matches the calculated checksum of the bytes received.
    /// </summary>
    /// <returns></returns>
    public bool CheckChecksum()
    {
        int checksumPosition;
        var start = 1;
        int calculateEnd;

        // The checksum is the two ASCII hex characters just before the end flag, or the last two
        // bytes when there is no end flag; the summed range starts after the start flag, or one
        // byte later for power records ending in 'T'.
        if (MessageBytes[^1] == EndFlag)
        {
            checksumPosition = start + 2 + 1; //2 (checksum bytes) ahead of termination flag (2A)
            calculateEnd = MessageBytes.Count - 3;
        }
        else if (MessageBytes[^1] == Convert.ToByte('T'))
        {
            start = 2;
            checksumPosition = start + 1 + 2 + 1; //1 ( command)  2 (checksum bytes) ahead of termination flag (2A)
            calculateEnd = MessageBytes.Count - 3;
        }
        else
        {
            start = 1;
            checksumPosition = start + 2; //2 (checksum bytes)
            calculateEnd = MessageBytes.Count - 2;
        }

        var messageChecksum = OptibusUtilities.AsciiBytesToInt([MessageBytes[calculateEnd], MessageBytes[calculateEnd + 1]],
            16);
        var checksum = CalculateChecksum(MessageBytes.ToArray(), start, MessageBytes.Count - checksumPosition);

        return messageChecksum == checksum;
    }

    /// <summary>
    /// Check the message received is the expected length
    /// </summary>
    /// <param name="expectedLength"></param>
    /// <returns></returns>
    public bool CheckLength(int expectedLength)
    {
        // A null byte list compares as not equal, so it yields false rather than throwing.
        var lengthOk = expectedLength == MessageBytes?.Count;
        return lengthOk;
    }

    /// <summary>
    /// Check the received message is expected from an Optibus device
    /// </summary>
    /// <param name="startFlag"></param>
    /// <returns></returns>
    public bool CheckMessageOrigin(byte startFlag)
    {
        return startFlag == StartFlag0Receive
               || startFlag == StartFlag1Receive || startFlag == StartFlag2Receive
               || startFlag == StartFlagOptistickReceive
               || startFlag == StartFlagIoReceive || startFlag == StartFlagPowerReceive;
    }

    /// <summary>
    /// The smallest response is used in syncing
    /// </summary>
    /// <returns></returns>
    public int SmallestResponseLength()
    {
        // Eight bytes is the length of a reply with no data, such as the start, stop and reset
        // replies.
        return 8; //Commands with no additional data
    }

    /// <summary>
    /// Check the command number in response matches the command number in the send
    /// </summary>
    /// <param name="commandNumber"></param>
    /// <exception cref="OptibusIncorrectCommandException"></exception>
    public void CheckCommandNumber(int commandNumber)
    {
        if (commandNumber != CommandNumber)
        {
            throw new OptibusIncorrectCommandException(commandNumber, CommandNumber);
        }
    }

    public override bool MessageSupportsSyncing()
    {
        // IO and power framed messages have different headers, so they are excluded from syncing.
        return MessageBytes[0] != StartFlagIoSend && MessageBytes[0] != StartFlagIoReceive &&
               MessageBytes[0] != StartFlagPowerSend && MessageBytes[0] != StartFlagPowerReceive;
    }
}

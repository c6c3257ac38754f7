/*
 * Base for Gen 1 requests. The constructor writes start flag '}', address and command letter;
 * subclasses append their data and call Build last, which adds the checksum and end flag.
 */
using System.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1;

internal abstract class OptibusMessageGen1Send : OptibusMessageGen1, IOptibusMessageSend
{
    protected OptibusMessageGen1Send(int address, char command)
    {
        DriveAddress = address;
        CommandNumber = command;

        Writer = new AsciiWriter();
        ((BinaryWriter)Writer).Write('}');
        Writer.WriteByte(address);
        ((BinaryWriter)Writer).Write(command);
    }

    protected AsciiWriter Writer { get; }

    /// <inheritdoc />
    public void Build(byte startFlag = 0)
    {
        // The sum starts at index 1, so the start flag is excluded and a startFlag override to
        // byte 0 leaves the checksum valid.
        byte[] dataBytes = Writer.Serialise();
        byte checkSum = CalculateChecksum(dataBytes, 1 /*start flag is not included in checksum*/, dataBytes.Length - 1);
        Writer.WriteByte(checkSum);
        ((BinaryWriter)Writer).Write((char)EndFlag);

        MessageBytes.AddRange(Writer.Serialise());

        if (startFlag > 0)
            MessageBytes[0] = startFlag;
    }
}

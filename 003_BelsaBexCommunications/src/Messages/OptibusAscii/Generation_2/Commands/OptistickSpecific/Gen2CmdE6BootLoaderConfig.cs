/*
 * Sends the bootloader configuration as a raw frame that bypasses the usual address and command
 * framing. The frame is "<CFG", then the image size as four bytes, then the two signatures, then
 * "CFG>\r". The bytes go straight into MessageBytes. The reply is a 10-byte E6 message in which
 * any nonzero status byte means an error.
 */
using System.Text;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE6BootLoaderConfigSend : OptibusMessageGen2Send
{
    public Gen2CmdE6BootLoaderConfigSend(int expectedSize, byte[] expectedSignatureBin, byte[] expectedSignatureAes)
    {
        Writer.Write(Encoding.ASCII.GetBytes("<CFG"));
        // The size is split most significant byte first, by masking and dividing. For example,
        // 0x00012345 gives 0x00, 0x01, 0x23 and 0x45.
        Writer.WriteByte((expectedSize & 0xFF000000) / 0x01000000);
        Writer.WriteByte((expectedSize & 0x00FF0000) / 0x00010000);
        Writer.WriteByte((expectedSize & 0x0000FF00) / 0x00000100);
        Writer.WriteByte((expectedSize & 0x000000FF) / 0x00000001);
        // Both signatures are written as given, with no length prefix. The receiver must know
        // their sizes.
        Writer.Write(expectedSignatureBin);
        Writer.Write(expectedSignatureAes);
        Writer.Write(Encoding.ASCII.GetBytes("CFG>\r"));

        MessageBytes.AddRange(Writer.Serialise());
    }
}

internal sealed class Gen2CmdE6BootLoaderConfigReceive : OptibusMessageGen2Receive
{
    public Gen2CmdE6BootLoaderConfigReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xE6);

        IsError = Reader.ReadByte() != 0;
    }

    public override int MessageLength => 10;

    public bool IsError { get; }
}

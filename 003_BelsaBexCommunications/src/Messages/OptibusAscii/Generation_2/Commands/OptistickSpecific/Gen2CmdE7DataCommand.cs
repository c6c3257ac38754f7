/*
 * Sends one block of bootloader data as a raw frame: "<DAT", the block index, the packet size, the
 * data and "DAT>\r". The frame is added straight to MessageBytes, without the normal framing. The
 * 10-byte E7 reply reports an error through a nonzero status byte.
 */
using System.Text;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE7DataCommandSend : OptibusMessageGen2Send
{
    public Gen2CmdE7DataCommandSend(ushort index, ushort packetSize, byte[] dataBytes)
    {
        Writer.Write(Encoding.ASCII.GetBytes("<DAT"));
        // Index and packet size are each written high byte first. For example, index 300 (0x012C)
        // gives 0x01 and then 0x2C.
        Writer.WriteByte((index & 0xFF00) / 0x0100);
        Writer.WriteByte((index & 0x00FF) / 0x0001);
        Writer.WriteByte((packetSize & 0xFF00) / 0x0100);
        Writer.WriteByte((packetSize & 0x00FF) / 0x0001);
        // The data bytes are written as given. Nothing here checks that packetSize matches their
        // length.
        Writer.Write(dataBytes);
        Writer.Write(Encoding.ASCII.GetBytes("DAT>\r"));

        MessageBytes.AddRange(Writer.Serialise());
    }
}

internal sealed class Gen2CmdE7DataCommandReceive : OptibusMessageGen2Receive
{
    public Gen2CmdE7DataCommandReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xE7);

        IsError = Reader.ReadByte() != 0;
    }

    public override int MessageLength => 10;

    public bool IsError { get; }
}

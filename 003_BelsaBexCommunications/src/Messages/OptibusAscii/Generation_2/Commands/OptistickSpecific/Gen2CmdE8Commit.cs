/*
 * Sends the fixed "<ENDEND>\r" frame that ends a bootloader transfer. It parses the 10-byte E8
 * reply and keeps its status byte.
 */
using System.Text;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE8CommitSend : OptibusMessageGen2Send
{
    public Gen2CmdE8CommitSend()
    {
        Writer.Write(Encoding.ASCII.GetBytes("<ENDEND>\r"));

        MessageBytes.AddRange(Writer.Serialise());
    }
}

internal sealed class Gen2CmdE8CommitReceive : OptibusMessageGen2Receive
{
    public Gen2CmdE8CommitReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xE8);
        // The full status byte is kept so that callers can read the code, not just a pass or fail.
        StatusCode = Reader.ReadByte();
    }

    public override int MessageLength => 10;

    /// <summary>
    /// Zero means success. Any other value counts as an error.
    /// </summary>
    public bool IsError => StatusCode != 0;

    public int StatusCode { get; }
}

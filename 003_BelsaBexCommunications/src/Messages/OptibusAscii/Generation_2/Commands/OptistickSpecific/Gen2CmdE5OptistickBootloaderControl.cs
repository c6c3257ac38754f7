/*
 * Sends a bootloader action to the Optistick as a single byte under command E5. It then checks
 * that the 10-byte reply carries the same command and decodes the action the device echoes back.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Enums;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdE5OptistickBootloaderControlSend : OptibusMessageGen2Send
{
    public Gen2CmdE5OptistickBootloaderControlSend(OptistickSmartBootLoaderAction action) : base(255, 0xE5)
    {
        Writer.WriteByte((byte)action);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdE5OptistickBootloaderControlReceive : OptibusMessageGen2Receive
{
    public Gen2CmdE5OptistickBootloaderControlReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
    {
        if (!CheckLength(MessageLength))
        {
            throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
        }

        CheckCommandNumber(0xE5);

        // The reply byte is read as the same enum type that was sent, so the caller can compare it
        // with the request.
        Action = Reader.ReadEnumByte<OptistickSmartBootLoaderAction>();
    }

    public override int MessageLength => 10;

    public OptistickSmartBootLoaderAction Action { get; }
}

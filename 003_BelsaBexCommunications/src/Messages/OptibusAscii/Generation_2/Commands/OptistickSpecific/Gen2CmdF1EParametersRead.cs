/*
 * Defines the F1 request, which is framed for the Optistick at address 255 with one index byte,
 * and its reply, whose parsing is left entirely to the bulk-receive base class.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;

internal sealed class Gen2CmdF1EParametersReadSend : OptibusMessageGen2Send
{
    public Gen2CmdF1EParametersReadSend(int index) : base(255, 0xF1)
    {
        Writer.WriteByte(index);

        Build(StartFlagOptistickSend);
    }
}

internal sealed class Gen2CmdF1EParametersReadReceive : OptibusMessageGen2BulkReceive
{
    public Gen2CmdF1EParametersReadReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes, 0xF1)
    {
    }
}

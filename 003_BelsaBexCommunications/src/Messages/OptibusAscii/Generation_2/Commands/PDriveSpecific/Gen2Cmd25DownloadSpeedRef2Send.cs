/*
 * Builds a command 37 request with a single 16-bit speed reference, the same shape as the command
 * 36 request.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd25DownloadSpeedRef2Send : OptibusMessageGen2Send
    {
        public Gen2Cmd25DownloadSpeedRef2Send(int address, int speedReference) : base(address, 37)
        {
            Writer.WriteUInt16(speedReference);
            Build();
        }
    }
}

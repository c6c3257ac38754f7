/*
 * Builds a command 36 request holding one speed reference, written as a 16-bit value by
 * WriteUInt16, then calls Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd24DownloadSpeedRef1Send : OptibusMessageGen2Send
    {
        public Gen2Cmd24DownloadSpeedRef1Send(int address, int speedReference) : base(address, 36)
        {
            Writer.WriteUInt16(speedReference);
            Build();
        }
    }
}

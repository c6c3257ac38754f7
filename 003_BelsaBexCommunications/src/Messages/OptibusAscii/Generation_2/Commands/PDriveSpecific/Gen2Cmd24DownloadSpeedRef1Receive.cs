/*
 * Reply to command 36, parsed with the status and control register layout by passing 36 to the
 * protected base constructor.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd24DownloadSpeedRef1Receive : Gen2Cmd21StatusAndControlRegistersReceive
    {
        public Gen2Cmd24DownloadSpeedRef1Receive(IReadOnlyCollection<byte> messageBytes) : base(36, messageBytes)
        {
        }
    }
}

/*
 * Reply to command 37, parsed with the display value layout by passing 37 to the protected base
 * constructor.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd25DownloadSpeedRef2Receive : Gen2Cmd23DisplayValueReceive
    {
        public Gen2Cmd25DownloadSpeedRef2Receive(IReadOnlyCollection<byte> messageBytes) : base(37, messageBytes)
        {
        }
    }
}

/*
 * Decodes the DownLoadSpeedRef1 reply using the Gen2Cmd11StatusAndControlRegistersReceive layout
 * under its own command number.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

internal sealed class Gen2Cmd14DownloadSpeedRef1Receive : Gen2Cmd11StatusAndControlRegistersReceive
{
    public Gen2Cmd14DownloadSpeedRef1Receive(IReadOnlyCollection<byte> messageBytes) : base(
        (byte)Gen2CommandNumber.DownLoadSpeedRef1, messageBytes)
    { }
}

/*
 * Builds the DownLoadSpeedRef1 request, with the speed reference as one 16-bit field written
 * before Build.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

internal sealed class Gen2Cmd14DownloadSpeedRef1Send : OptibusMessageGen2Send
{
    public Gen2Cmd14DownloadSpeedRef1Send(int address, int speedReference) : base(address, (byte)Gen2CommandNumber.DownLoadSpeedRef1)
    {
        Writer.WriteUInt16(speedReference);
        Build();
    }
}

/*
 * Builds the DownLoadSpeedRef2 request, which carries just a 16-bit speed reference. Its reply is
 * decoded with the display-value-2 layout.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd15DownloadSpeedRef2Send : OptibusMessageGen2Send
{
    /// <inheritdoc />
    public Gen2Cmd15DownloadSpeedRef2Send(int address, int speedReference) : base(address, (byte)Gen2CommandNumber.DownLoadSpeedRef2)
    {
        Writer.WriteUInt16(speedReference);
        Build();
    }
}

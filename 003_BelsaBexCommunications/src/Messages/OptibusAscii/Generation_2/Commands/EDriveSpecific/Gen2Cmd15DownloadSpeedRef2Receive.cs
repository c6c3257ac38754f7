namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd15DownloadSpeedRef2Receive : Gen2Cmd13DisplayValue2Receive
{
    /// <inheritdoc />
    public Gen2Cmd15DownloadSpeedRef2Receive(IReadOnlyCollection<byte> messageBytes)
        : base((byte)Gen2CommandNumber.DownLoadSpeedRef2, messageBytes)
    { }
}

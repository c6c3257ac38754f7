namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd19FactoryDefaultDriveReceive : OptibusMessageGen2SimpleResponse
{
    /// <inheritdoc />
    public Gen2Cmd19FactoryDefaultDriveReceive(IReadOnlyCollection<byte> messageBytes)
        : base(messageBytes, (byte)Gen2CommandNumber.FactoryDefaultDrive)
    { }
}

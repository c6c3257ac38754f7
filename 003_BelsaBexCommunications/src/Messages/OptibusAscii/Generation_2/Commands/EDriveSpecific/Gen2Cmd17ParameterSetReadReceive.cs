namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd17ParameterSetReadReceive : OptibusMessageGen2BulkReceive
{
    /// <inheritdoc />
    public Gen2Cmd17ParameterSetReadReceive(IReadOnlyCollection<byte> messageBytes)
        : base(messageBytes, (byte)Gen2CommandNumber.ParameterSetRead)
    { }
}

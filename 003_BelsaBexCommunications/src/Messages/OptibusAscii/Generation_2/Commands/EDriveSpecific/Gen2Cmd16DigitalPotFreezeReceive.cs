namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd16DigitalPotFreezeReceive : Gen2Cmd11StatusAndControlRegistersReceive
{
    /// <inheritdoc />
    public Gen2Cmd16DigitalPotFreezeReceive(IReadOnlyCollection<byte> messageBytes)
        : base((byte)Gen2CommandNumber.DigitalPotFreeze, messageBytes)
    { }
}

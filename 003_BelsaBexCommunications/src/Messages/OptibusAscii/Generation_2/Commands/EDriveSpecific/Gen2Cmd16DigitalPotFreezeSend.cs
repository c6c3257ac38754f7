namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd16DigitalPotFreezeSend : OptibusMessageGen2SimpleSend
{
    /// <inheritdoc />
    public Gen2Cmd16DigitalPotFreezeSend(int address) : base(address, (byte)Gen2CommandNumber.DigitalPotFreeze)
    { }
}

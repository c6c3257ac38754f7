namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;

/// <inheritdoc />
internal sealed class Gen2Cmd19FactoryDefaultDriveSend : OptibusMessageGen2SimpleSend
{
    /// <inheritdoc />
    public Gen2Cmd19FactoryDefaultDriveSend(int address) : base(address, (byte)Gen2CommandNumber.FactoryDefaultDrive)
    { }
}

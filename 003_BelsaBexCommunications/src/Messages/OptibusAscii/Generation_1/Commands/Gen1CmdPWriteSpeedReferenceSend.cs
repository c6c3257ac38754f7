/*
 * Builds the 'P' request, carrying the speed reference as one 16-bit field written before Build
 * computes the checksum.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdPWriteSpeedReferenceSend : OptibusMessageGen1Send
{
    /// <inheritdoc />
    public Gen1CmdPWriteSpeedReferenceSend(int address, int speedReference) : base(address, 'P')
    {
        Writer.WriteUInt16(speedReference);
        Build();
    }
}

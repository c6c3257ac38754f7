/*
 * Builds the 'A' request, which asks a drive for its display values and carries no data.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdADisplayValueSend : OptibusMessageGen1Send
{
    /// <inheritdoc />
    public Gen1CmdADisplayValueSend(int address) : base(address, 'A')
    {
        Build();
    }
}

/*
 * Builds the 'L' request, which has no payload, so Build runs straight after the header.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdLPartialDefaultSend : OptibusMessageGen1Send
{
    public Gen1CmdLPartialDefaultSend(int address) : base(address, 'L')
    {
        Build();
    }
}

/*
 * Builds the payload-free 'Q' request; the factory decodes its reply through the 'q' case.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdQDisplayValue2Send : OptibusMessageGen1Send
{
    /// <inheritdoc />
    public Gen1CmdQDisplayValue2Send(int address) : base(address, 'Q')
    {
        Build();
    }
}

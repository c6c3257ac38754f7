/*
 * Builds the payload-free 'N' request; the frame is complete once Build appends the checksum and
 * end flag.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc />
internal sealed class Gen1CmdNFullDefaultSend : OptibusMessageGen1Send
{
    /// <inheritdoc />
    public Gen1CmdNFullDefaultSend(int address) : base(address, 'N')
    {
        Build();
    }
}

/*
 * Builds the payload-free 'M' drive-status request, which is also the IPing probe. The factory
 * enables RetryOnNoResponse for status polls and disables it for pings.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;

/// <inheritdoc cref="IPing"/>
internal sealed class Gen1CmdMDriveStatusSend : OptibusMessageGen1Send, IPing
{
    public Gen1CmdMDriveStatusSend(int address, bool retryOnNoResponse) : base(address, 'M')
    {
        RetryOnNoResponse = retryOnNoResponse;
        Build();
    }

    /// <inheritdoc />
    public bool RetryOnNoResponse { get; }
}

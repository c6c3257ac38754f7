/*
 * Reply to command 39, parsed by the bulk-receive base with command number 39.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd27ParameterSetReadReceive(IReadOnlyCollection<byte> messageBytes) : OptibusMessageGen2BulkReceive(messageBytes, 39)
    {

    }
}

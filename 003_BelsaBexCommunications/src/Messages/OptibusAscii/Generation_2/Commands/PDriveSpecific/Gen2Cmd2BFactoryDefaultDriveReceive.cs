/*
 * Reply to command 43, handled by the simple-response base with command number 43.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2BFactoryDefaultDriveReceive(IReadOnlyCollection<byte> messageBytes) : OptibusMessageGen2SimpleResponse(messageBytes, 43)
    {
    }
}

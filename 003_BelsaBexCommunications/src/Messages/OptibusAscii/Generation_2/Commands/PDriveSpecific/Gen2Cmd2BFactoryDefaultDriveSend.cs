/*
 * Command 43 request with no payload, built by the simple-send base.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2BFactoryDefaultDriveSend(int address) : OptibusMessageGen2SimpleSend(address, 43)
    {
    }
}

/*
 * Command 38 request that carries only the address, built by the simple-send base.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd26DigitalPotUpdateSend(int address) : OptibusMessageGen2SimpleSend(address, 38)
    {
    }
}

/*
 * Command 35 request with no payload beyond the address-based frame from the simple-send base.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd23DisplayValueSend(int address) : OptibusMessageGen2SimpleSend(address, 35)
    {
    }
}

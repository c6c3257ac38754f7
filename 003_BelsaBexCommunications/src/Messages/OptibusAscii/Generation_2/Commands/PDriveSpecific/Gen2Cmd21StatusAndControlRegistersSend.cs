/*
 * Command 33 request with no payload, built by the simple-send base from the address.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd21StatusAndControlRegistersSend(int address)
        : OptibusMessageGen2SimpleSend(address, 33);
}

/*
 * Command 32 request with no payload, built by the simple-send base from the address.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd20RatingInfoMessageSend(int address) : OptibusMessageGen2SimpleSend(address, 32)
    {
    }
}

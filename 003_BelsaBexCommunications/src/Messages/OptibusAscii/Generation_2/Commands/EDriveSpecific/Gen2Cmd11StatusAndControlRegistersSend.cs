/*
 * Builds the command 0x11 status and control register request for a drive address.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd11StatusAndControlRegistersSend : OptibusMessageGen2SimpleSend
    {
        public Gen2Cmd11StatusAndControlRegistersSend(int address) : base(address, 0x11)
        {
        }
    }
}

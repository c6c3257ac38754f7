/*
 * Builds the command 0x13 display-value request for a drive address through the simple-send base.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd13DisplayValue2Send : OptibusMessageGen2SimpleSend
    {
        public Gen2Cmd13DisplayValue2Send(int address) : base(address, 0x13)
        {
        }
    }
}

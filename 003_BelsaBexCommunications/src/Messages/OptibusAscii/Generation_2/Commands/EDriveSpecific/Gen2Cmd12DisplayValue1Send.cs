/*
 * Builds the command 0x12 display-value request for a drive address.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd12DisplayValue1Send : OptibusMessageGen2SimpleSend
    {
        public Gen2Cmd12DisplayValue1Send(int address) : base(address, 0x12)
        {
        }
    }
}

/*
 * Builds the command 0x10 request for a drive address through the simple-send base.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific
{
    internal sealed class Gen2Cmd10RatingInfoMessageSend : OptibusMessageGen2SimpleSend
    {
        public Gen2Cmd10RatingInfoMessageSend(int address) : base(address, 0x10)
        {
        }
    }
}

/*
 * The constructor adds no bytes; the simple-send base builds the command 14 request from the
 * address.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0EStartWithoutTripSend : OptibusMessageGen2SimpleSend
    {
        public Gen2Cmd0EStartWithoutTripSend(int address) : base(address, 14)
        {
        }
    }
}

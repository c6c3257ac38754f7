/*
 * Accepts the generation-1 stop-drive reply. It checks a length of 7 and command number 115, and
 * carries no data fields.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdSStopDriveReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdSStopDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(115);
        }

        public override int MessageLength => 7;
    }
}

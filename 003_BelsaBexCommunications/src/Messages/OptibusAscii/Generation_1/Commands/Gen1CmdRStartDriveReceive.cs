/*
 * Accepts the generation-1 start-drive reply. It checks a length of 7 and command number 114, and
 * exposes no data fields.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdRStartDriveReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdRStartDriveReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(114);
        }

        public override int MessageLength => 7;
    }
}

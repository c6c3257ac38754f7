/*
 * Accepts the generation-1 reset reply. It checks a length of 7 and command number 120, and
 * carries no data fields.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdXResetReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdXResetReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(120);
        }

        public override int MessageLength => 7;
    }
}

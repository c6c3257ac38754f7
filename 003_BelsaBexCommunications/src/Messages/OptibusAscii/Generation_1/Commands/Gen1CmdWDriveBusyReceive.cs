/*
 * Recognises the generation-1 drive-busy reply, which has length 7 and command number 119. It
 * exposes that reply as an error message.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdWDriveBusyReceive : OptibusMessageGen1Receive, IOptibusErrorMessage
    {
        public Gen1CmdWDriveBusyReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(119);
        }

        public override int MessageLength => 7;

        /// <summary>
        /// The error code is a fixed 9 and is not read from the frame.
        /// </summary>
        public int ErrorCode => 9;
    }
}

/*
 * Decodes the 10-byte reply to command 11 (0x0B) into one display index byte; a wrong length
 * throws OptibusLengthException, and the command number is verified before the read.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0BDriveMessageDisplayReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd0BDriveMessageDisplayReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(11);
            DisplayIndex = Reader.ReadByte();
        }

        public int DisplayIndex { get; }

        public override int MessageLength => 10;
    }
}

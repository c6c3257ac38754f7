/*
 * Parses the generation-1 status reply. It checks a length of 11 and command number 116, then
 * reads a drive status byte and a trip code byte in that order.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdTStatusRequestReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdTStatusRequestReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(116);

            DriveStatus = Reader.ReadByte();
            TripCode = Reader.ReadByte();
        }

        public int DriveStatus { get; }
        public int TripCode { get; }

        public override int MessageLength => 11;
    }
}

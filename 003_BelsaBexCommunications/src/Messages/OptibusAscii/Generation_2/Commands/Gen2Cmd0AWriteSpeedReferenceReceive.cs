/*
 * Decodes the 12-byte reply to command 10 (0x0A) into a single 16-bit speed reference, after the
 * length and command checks.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0AWriteSpeedReferenceReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd0AWriteSpeedReferenceReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(10);
            // Read as unsigned, so the property ranges from 0 to 65535.
            DriveSpeedReference = Reader.ReadUInt16();
        }

        public int DriveSpeedReference { get; }
        public override int MessageLength => 12;
    }
}

/*
 * Decodes the reply to command 9 with the same checks and layout as the command 8 reply: three
 * one-byte indexes followed by a 16-bit value.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd09WriteParameterListReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd09WriteParameterListReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            // A failed length check throws OptibusLengthException with the expected length, the
            // received count and SmallestResponseLength(), before any field is read.
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(9);
            Index1 = Reader.ReadByte();
            Index2 = Reader.ReadByte();
            Index3 = Reader.ReadByte();
            CurrentValue = Reader.ReadUInt16();
        }

        public int Index1 { get; }
        public int Index2 { get; }
        public int Index3 { get; }
        public int CurrentValue { get; }

        public override int MessageLength => 18;
    }
}

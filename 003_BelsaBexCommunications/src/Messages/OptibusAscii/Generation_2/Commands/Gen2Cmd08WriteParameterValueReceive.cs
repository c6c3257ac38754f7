/*
 * Decodes the reply to command 8 into three one-byte indexes and a 16-bit current value, after the
 * length check and command-number check both pass.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd08WriteParameterValueReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd08WriteParameterValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(8);
            // Reader advances on each call, so these reads must stay in wire order; swapping two
            // lines would assign bytes to the wrong fields.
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

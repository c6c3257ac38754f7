/*
 * Decodes the 44-byte reply to command 15 (0x0F): a status byte, an index byte, then eight 16-bit
 * parameter values stored in order in ParameterValues.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0FGroupZeroDataReadReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd0FGroupZeroDataReadReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }
            CheckCommandNumber(15);
            Status = Reader.ReadByte();
            Index = Reader.ReadByte();
            // Fixed at eight entries; ParameterValues[0] holds the first value after the index
            // byte.
            ParameterValues = new int[8];
            for (var i = 0; i < 8; i++)
            {
                ParameterValues[i] = Reader.ReadUInt16();
            }
        }

        public override int MessageLength => 44;

        public int Status { get; }
        public int Index { get; }
        public int[] ParameterValues { get; }
    }
}

/*
 * Parses the generation-1 read-parameter reply. It checks a length of 27 and command number 121.
 * It then reads two index digits; current, maximum and minimum as 16-bit values; and three single
 * bytes for decimal places, boundary and display symbol, in that order.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdYReadParameterValueReceive : OptibusMessageGen1Receive
    {
        public Gen1CmdYReadParameterValueReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            // Check command is correct
            CheckCommandNumber(121);

            // Extract the Group Index
            GroupIndex = Reader.ReadChar() - 48;

            // Extract the Parameter Index
            ParameterIndex = Reader.ReadChar() - 48;

            CurrentValue = Reader.ReadUInt16();
            MaxValue = Reader.ReadUInt16();

            var minValue = Reader.ReadUInt16();
            // A raw minimum above the maximum is taken as a signed 16-bit value. With max 100, raw
            // 0xFFF6 (65526) becomes -10, while raw 5 stays 5. Current and maximum are never
            // treated as signed.
            if (minValue > MaxValue)
            {
                MinValue = (short) minValue;
            }
            else
            {
                MinValue = minValue;
            }

            // The three trailing bytes are read as decimal places, then boundary, then display
            // symbol, which is not the order the properties are declared in.
            DecimalPlaces = Reader.ReadByte();

            Boundary = Reader.ReadByte();

            DisplaySymbol = Reader.ReadByte();
        }

        public int GroupIndex { get; }
        public int ParameterIndex { get; }
        public int CurrentValue { get; }
        public int MaxValue { get; }
        public int MinValue { get; }
        public int Boundary { get; }
        public int DecimalPlaces { get; }
        public int DisplaySymbol { get; }

        public override int MessageLength => 27;
    }
}

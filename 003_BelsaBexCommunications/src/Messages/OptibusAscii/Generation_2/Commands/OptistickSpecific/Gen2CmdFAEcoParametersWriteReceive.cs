/*
 * Parses the 10-byte reply to command 0xFA. It throws OptibusLengthException when CheckLength
 * fails, then checks the command number before reading a one-byte index.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdFAEcoParametersWriteReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 10;

        public Gen2CmdFAEcoParametersWriteReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xFA);

            Index = Reader.ReadByte();
        }

        public int Index { get; }
    }
}

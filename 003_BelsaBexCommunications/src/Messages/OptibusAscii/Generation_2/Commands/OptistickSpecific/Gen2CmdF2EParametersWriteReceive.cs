/*
 * Parses the 10-byte reply to command 0xF2. It throws OptibusLengthException when CheckLength
 * fails, then checks the command number before reading a one-byte index.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF2EParametersWriteReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 10;

        public Gen2CmdF2EParametersWriteReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xF2);

            Index = Reader.ReadByte();
        }

        public int Index { get; }
    }
}

/*
 * Parses the 10-byte reply to command 0xF6. It throws OptibusLengthException when CheckLength
 * fails, then checks the command number and reads a one-byte index.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF6PlcWriteReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 10;

        public Gen2CmdF6PlcWriteReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xF6);

            Index = Reader.ReadByte();
        }

        public int Index { get; }
    }
}

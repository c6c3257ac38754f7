/*
 * Parses the 50-byte reply to command 0xF8 into a written flag and a 40-length name.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF8OptistickNameReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 50;

        public bool IsNameWritten { get; }

        public string Name { get; }

        public Gen2CmdF8OptistickNameReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xF8);

            // True only when the byte is exactly 1; any other value, such as 2, reads as false.
            IsNameWritten = (Reader.ReadByte() == 1);
            Name = Reader.ReadAsciiString(40);
        }
    }
}

/*
 * Validates the 10-byte reply to command 0xF7. It reads no fields, so a successful construction
 * means the length and command-number checks passed.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF7DriveScanReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 10;

        public Gen2CmdF7DriveScanReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xF7);
        }
    }
}

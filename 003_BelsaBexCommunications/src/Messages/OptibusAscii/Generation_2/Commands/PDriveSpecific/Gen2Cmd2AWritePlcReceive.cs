/*
 * Decodes the 10-byte reply to command 42 (0x2A), which carries only an index byte, after the
 * length check and the command-number check.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2AWritePlcReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd2AWritePlcReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(42);
            Index = Reader.ReadByte();
        }

        public override int MessageLength => 10;

        public int Index { get; }
    }
}

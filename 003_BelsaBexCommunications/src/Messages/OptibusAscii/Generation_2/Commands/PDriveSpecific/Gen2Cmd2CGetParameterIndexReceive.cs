/*
 * Decodes the 16-byte reply to command 44 (0x2C) into an operation byte and three index bytes,
 * read in that order after the length and command checks; this is the same order
 * Gen2Cmd2CGetParameterIndexSend writes them in.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2CGetParameterIndexReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd2CGetParameterIndexReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(44);
            Operation = Reader.ReadByte();
            Index1 = Reader.ReadByte();
            Index2 = Reader.ReadByte();
            Index3 = Reader.ReadByte();
        }

        public override int MessageLength => 16;

        public int Operation { get; }
        public int Index1 { get; }
        public int Index2 { get; }
        public int Index3 { get; }
    }
}

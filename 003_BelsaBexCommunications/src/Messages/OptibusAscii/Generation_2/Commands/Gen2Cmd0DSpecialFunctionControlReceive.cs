/*
 * Decodes the 12-byte reply to command 13 (0x0D) into a function code byte followed by a buttons
 * byte, read in sequence after the length and command-number checks, so FunctionCode has to be
 * read first.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0DSpecialFunctionControlReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd0DSpecialFunctionControlReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(13);
            FunctionCode = Reader.ReadByte();
            Buttons = Reader.ReadByte();
        }

        public int FunctionCode { get; }
        public int Buttons { get; }
        public override int MessageLength => 12;
    }
}

/*
 * Decodes the 30-byte reply to command 12 (0x0C): the constructor reads a one-byte index, while
 * the data bytes are copied out of the raw message only when asked for.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0CRtcControlReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd0CRtcControlReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(12);
            Index = Reader.ReadByte();
        }

        public int Index { get; }
        /// <summary>
        /// Each access creates a new 20-byte array taken from offset 7 of MessageBytes.
        /// </summary>
        public byte[] DataBytes => MessageBytes.GetRange(7, 20).ToArray();
        public override int MessageLength => 30;
    }
}

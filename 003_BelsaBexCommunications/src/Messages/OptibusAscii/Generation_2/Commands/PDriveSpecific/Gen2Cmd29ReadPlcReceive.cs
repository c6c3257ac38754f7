/*
 * Decodes the 42-byte reply to command 41 (0x29): an index byte followed by sixteen single-byte
 * reads into PlcBytes.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd29ReadPlcReceive : OptibusMessageGen2Receive
    {
        /// <summary>
        /// Sets both the size of PlcBytes and the loop count, which keeps the two equal.
        /// </summary>
        private const int MaxPlcDataIndex = 16;

        public Gen2Cmd29ReadPlcReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(41);
            Index = Reader.ReadByte();
            // A new array is made for each reply; PlcBytes[0] is the byte right after the index.
            PlcBytes = new byte[MaxPlcDataIndex];
            for (var i = 0; i < MaxPlcDataIndex; i++)
            {
                PlcBytes[i] = Reader.ReadByte();
            }
        }

        public override int MessageLength => 42;

        public int Index { get; }
        public byte[] PlcBytes { get; }
    }
}

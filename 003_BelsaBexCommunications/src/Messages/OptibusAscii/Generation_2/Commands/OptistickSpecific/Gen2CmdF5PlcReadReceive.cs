/*
 * Parses the 42-byte reply to command 0xF5. After the length and command-number checks it reads an
 * index byte and then 16 data bytes into PlcData.
 */
using System.Collections.Generic;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF5PlcReadReceive : OptibusMessageGen2Receive
    {
        public override int MessageLength => 42;

        public Gen2CmdF5PlcReadReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(0xF5);

            Index = Reader.ReadByte();
            PlcData = GetPlcDataBytes();
        }

        /// <summary>
        /// Reads exactly 16 single bytes in order from the current reader position, so it must run
        /// after Index has been read.
        /// </summary>
        private byte[] GetPlcDataBytes()
        {
            var data = new byte[16];
            for (var index = 0; index < 16; index++)
            {
                data[index] = Reader.ReadByte();
            }

            return data;
        }

        public int Index { get; }

        public IEnumerable<byte> PlcData { get; }
    }
}

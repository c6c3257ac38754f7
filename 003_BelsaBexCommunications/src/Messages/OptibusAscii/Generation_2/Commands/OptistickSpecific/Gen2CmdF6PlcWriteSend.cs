/*
 * Builds the command 0xF6 request to address 255: an index byte followed by exactly 32 raw data
 * bytes. Any other length throws ArgumentException.
 */
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF6PlcWriteSend : OptibusMessageGen2Send
    {
        public Gen2CmdF6PlcWriteSend(int index, byte[] dataBytes) : base(255, 0xF6)
        {
            if (dataBytes.Length != 32)
            {
                throw new ArgumentException("Must write 32 bytes", nameof(dataBytes));
            }

            Writer.WriteByte(index);

            Writer.Write(dataBytes);
            Build(StartFlagOptistickSend);
        }
    }
}

/*
 * Builds the command 0xF5 read request to address 255, carrying one index byte.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF5PlcReadSend : OptibusMessageGen2Send
    {
        public Gen2CmdF5PlcReadSend(int index) : base(255, 0xF5)
        {
            Writer.WriteByte(index);
            Build(StartFlagOptistickSend);
        }
    }
}

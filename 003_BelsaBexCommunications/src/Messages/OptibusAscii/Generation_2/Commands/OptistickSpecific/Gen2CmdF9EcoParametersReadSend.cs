/*
 * Builds the command 0xF9 read request to address 255, carrying one index byte.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF9EcoParametersReadSend : OptibusMessageGen2Send
    {
        public Gen2CmdF9EcoParametersReadSend(int index) : base(255, 0xF9)
        {
            Writer.WriteByte(index);
            Build(StartFlagOptistickSend);
        }
    }
}

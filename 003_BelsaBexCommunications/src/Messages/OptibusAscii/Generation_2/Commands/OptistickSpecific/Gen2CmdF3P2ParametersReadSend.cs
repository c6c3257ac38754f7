/*
 * Builds the command 0xF3 read request to address 255 with a single index byte.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF3P2ParametersReadSend : OptibusMessageGen2Send
    {
        public Gen2CmdF3P2ParametersReadSend(int index) : base(255, 0xF3)
        {
            Writer.WriteByte(index);
            Build(StartFlagOptistickSend);
        }
    }
}

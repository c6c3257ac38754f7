/*
 * Builds the command 0xF7 request to address 255 with a single zero payload byte.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF7DriveScanSend : OptibusMessageGen2Send
    {
        public Gen2CmdF7DriveScanSend() : base(255, 0xF7)
        {
            Writer.WriteByte(0);
            Build(StartFlagOptistickSend);
        }
    }
}

/*
 * Builds the generation-1 start request with command 'R'; Build runs in the constructor.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdRStartDriveSend : OptibusMessageGen1Send
    {
        public Gen1CmdRStartDriveSend(int address) : base(address, 'R')
        {
            Build();
        }
    }
}

/*
 * Builds the generation-1 stop request with command 'S'; Build runs in the constructor.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdSStopDriveSend : OptibusMessageGen1Send
    {
        public Gen1CmdSStopDriveSend(int address) : base(address, 'S')
        {
            Build();
        }
    }
}

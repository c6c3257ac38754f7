/*
 * Builds the generation-1 status request with command 'T'; Build runs in the constructor.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdTStatusRequestSend : OptibusMessageGen1Send
    {
        public Gen1CmdTStatusRequestSend(int address) : base(address, 'T')
        {
            Build();
        }
    }
}

/*
 * Builds the generation-1 reset request with command 'X' and runs Build.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands
{
    internal sealed class Gen1CmdXResetSend : OptibusMessageGen1Send
    {
        public Gen1CmdXResetSend(int address) : base(address, 'X')
        {
            Build();
        }
    }
}

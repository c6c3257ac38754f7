/*
 * Builds a command 11 request holding a single display index byte, followed by Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0BDriveMessageDisplaySend : OptibusMessageGen2Send
    {
        public Gen2Cmd0BDriveMessageDisplaySend(int address, byte displayIndex) : base(address, 11)
        {
            Writer.WriteByte(displayIndex);
            Build();
        }
    }
}

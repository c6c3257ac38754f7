/*
 * Builds a command 15 request carrying a control byte and an index byte, in that order, then calls
 * Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0FGroupZeroDataReadSend : OptibusMessageGen2Send
    {
        public Gen2Cmd0FGroupZeroDataReadSend(int address, int control, int index) : base(address, 15)
        {
            Writer.WriteByte(control);
            Writer.WriteByte(index);
            Build();
        }
    }
}

/*
 * Builds a command 41 request: the index byte, then 32 bytes of the ASCII character '0', then
 * Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd29ReadPlcSend : OptibusMessageGen2Send
    {


        public Gen2Cmd29ReadPlcSend(int address, int index) : base(address, 41)
        {
            Writer.WriteByte(index);
            Writer.Write(Enumerable.Repeat((byte)'0', 32).ToArray());
            Build();
        }

    }
}

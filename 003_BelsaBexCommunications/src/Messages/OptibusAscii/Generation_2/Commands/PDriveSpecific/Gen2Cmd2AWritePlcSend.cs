/*
 * Builds a command 42 request from an index and exactly 32 data bytes; any other length throws
 * ArgumentException before anything is written.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2AWritePlcSend : OptibusMessageGen2Send
    {
        public Gen2Cmd2AWritePlcSend(int address, int index, byte[] data) : base(address, 42)
        {
            if (data.Length != 32)
            {
                throw new ArgumentException("Must write 32 bytes", nameof(data));
            }

            Writer.WriteByte(index);
            Writer.Write(data);
            Build();
        }
    }
}

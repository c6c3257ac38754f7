/*
 * Builds a command 44 request of four bytes, the operation and then three indexes, in the same
 * order the reply is decoded.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2CGetParameterIndexSend : OptibusMessageGen2Send
    {
        public Gen2Cmd2CGetParameterIndexSend(int address, int operation, int index1, int index2, int index3) : base(address, 44)
        {
            Writer.WriteByte(operation);
            Writer.WriteByte(index1);
            Writer.WriteByte(index2);
            Writer.WriteByte(index3);
            Build();
        }

    }
}

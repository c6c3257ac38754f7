/*
 * Builds the command 9 request for a drive address: three index bytes, then the value as a ushort,
 * then Build() to finish the frame.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd09WriteParameterListSend : OptibusMessageGen2Send
    {
        public Gen2Cmd09WriteParameterListSend(int address, int index1, int index2, int index3, int parameterValue) : base(address, 9)
        {
            Writer.WriteByte(index1);
            Writer.WriteByte(index2);
            Writer.WriteByte(index3);
            // In the default unchecked context the ushort cast keeps only the low 16 bits, so
            // 65536 becomes 0 and -1 becomes 65535.
            Writer.Write((ushort)parameterValue);

            Build();
        }

    }
}

/*
 * Builds a command 39 request with one index byte and keeps that index in a property after the
 * frame is built.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd27ParameterSetReadSend : OptibusMessageGen2Send
    {
        public int Index { get; }

        public Gen2Cmd27ParameterSetReadSend(int address, int index) : base(address, 39)
        {
            Index = index;
            Writer.WriteByte(index);
            Build();
        }

    }
}

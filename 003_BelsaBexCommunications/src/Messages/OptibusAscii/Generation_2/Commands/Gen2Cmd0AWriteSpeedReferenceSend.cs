/*
 * Builds a command 10 request carrying one speed reference, cut to 16 bits by the ushort cast,
 * then finished by Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0AWriteSpeedReferenceSend : OptibusMessageGen2Send
    {
        public Gen2Cmd0AWriteSpeedReferenceSend(int address, int speedReference) : base(address, 10)
        {
            Writer.Write((ushort)speedReference);
            Build();
        }
    }
}

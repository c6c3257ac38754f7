/*
 * Builds a command 46 request carrying two index bytes in order, then calls Build() to complete
 * the frame.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2EUserParameterInformationReadingSend : OptibusMessageGen2Send
    {

        public Gen2Cmd2EUserParameterInformationReadingSend(int address, int index1, int index2) : base(address, 46)
        {
            Writer.WriteByte(index1);
            Writer.WriteByte(index2);
            Build();
        }

    }
}

/*
 * Builds a command 13 request with the function code byte and then the buttons byte, the same
 * order the reply is decoded in, and finishes it with Build().
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0DSpecialFunctionControlSend : OptibusMessageGen2Send
    {
        public Gen2Cmd0DSpecialFunctionControlSend(int address, int functionCode, int buttons) : base(address, 13)
        {
            Writer.WriteByte(functionCode);
            Writer.WriteByte(buttons);
            Build();
        }
    }
}

/*
 * Builds the command 0xF8 request to address 255: a write flag byte of 1 or 0, then the name in a
 * 40-length field, empty by default.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific
{
    internal sealed class Gen2CmdF8OptistickNameSend : OptibusMessageGen2Send
    {
        public Gen2CmdF8OptistickNameSend(bool isWriting, string name = "") : base(255, 0xF8)
        {
            var writeFlag = isWriting ? 1 : 0;

            Writer.WriteByte(writeFlag);

            Writer.WriteString(name, 40);

            Build(StartFlagOptistickSend);
        }
    }
}

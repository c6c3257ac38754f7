/*
 * Builds a command 12 request from an index and exactly 20 data bytes.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands
{
    internal sealed class Gen2Cmd0CRtcControlSend : OptibusMessageGen2Send
    {
        public Gen2Cmd0CRtcControlSend(int address, int index, byte[] dataBytes) : base(address, 12)
        {
            // Any other length leaves the constructor before Build(), with MessageBytes set to
            // null instead of an exception being thrown.
            if (dataBytes.Length != 20)
            {
                // all else fails, return a nulls message
                MessageBytes = null;
                return;
            }
            Writer.WriteByte(index);
            Writer.Write(dataBytes);
            Build();
        }
    }
}

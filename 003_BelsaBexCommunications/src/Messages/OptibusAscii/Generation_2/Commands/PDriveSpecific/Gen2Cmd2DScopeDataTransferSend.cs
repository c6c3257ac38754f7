/*
 * Builds a command 45 request from a sub-command byte followed by a serialised payload object.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2DScopeDataTransferSend : OptibusMessageGen2Send
    {
        public Gen2Cmd2DScopeDataTransferSend(int address, int subCommand, IGen2Cmd2DSendData sendData) : base(address, 45)
        {
            // Each sub-command accepts one payload type: 0 needs scope control, 1 to 4 need
            // channel data, and 255 needs a data description. Any other pairing throws before a
            // byte is written, and so does a null payload, because type patterns never match null.
            switch (subCommand)
            {
                case 0 when sendData is Gen2Cmd2DScopeControl:
                case 1 when sendData is Gen2Cmd2DChannelData:
                case 2 when sendData is Gen2Cmd2DChannelData:
                case 3 when sendData is Gen2Cmd2DChannelData:
                case 4 when sendData is Gen2Cmd2DChannelData:
                case 255 when sendData is Gen2Cmd2DMessageDataDescription:
                    break;
                default:
                    throw new ArgumentException("Scope response is not expected");
            }

            Writer.WriteByte(subCommand);
            Writer.Write(sendData.Serialise());
            Build();
        }
    }
}

/*
 * Decodes the 44-byte scope data reply to command 45 (0x2D): the constructor reads only the
 * sub-command byte, and Data chooses a payload class from it.
 */
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific
{
    internal sealed class Gen2Cmd2DScopeDataTransferReceive : OptibusMessageGen2Receive
    {
        public Gen2Cmd2DScopeDataTransferReceive(IReadOnlyCollection<byte> messageBytes) : base(messageBytes)
        {
            if (!CheckLength(MessageLength))
            {
                throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
            }

            CheckCommandNumber(45);
            SubCommand = Reader.ReadByte();
        }

        public override int MessageLength => 44;

        public int SubCommand { get; }
        /// <summary>
        /// Builds a new object on each access from the 34 bytes at offset 7: sub-command 0 gives
        /// scope status, 1 to 4 give channel data, 255 gives a data description, and any other
        /// value, such as 5, returns null.
        /// </summary>
        public Gen2Cmd2DData Data
        {
            get
            {
                var data = MessageBytes.GetRange(7, 34);
                Gen2Cmd2DData returnData = SubCommand switch
                {
                    0 => new Gen2Cmd2DScopeStatus(data.ToArray()),
                    1 or 2 or 3 or 4 => new Gen2Cmd2DChannelData(data.ToArray()),
                    255 => new Gen2Cmd2DMessageDataDescription(data.ToArray()),
                    _ => null
                };
                return returnData;
            }
        }
    }
}

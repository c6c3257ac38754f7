/*
 * Carries the default device name as a fixed 40-length text field, read on receive and written
 * with the same length by Serialise.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE982SetDefaultOptistickName : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        /// <summary>
        /// Shared by reading and writing so that both sides use the same field length.
        /// </summary>
        private const int MaxNameBytesLength = 40;

        public Gen2CmdE982SetDefaultOptistickName(byte[] dataBytes) : base(dataBytes)
        {
            DefaultOptistickName = Reader.ReadAsciiString(MaxNameBytesLength);
        }

        public Gen2CmdE982SetDefaultOptistickName()
        {
        }

        public string DefaultOptistickName { get; set; }

        public byte[] Serialise()
        {
            Writer.WriteString(DefaultOptistickName, MaxNameBytesLength);
            return Writer.Serialise();
        }
    }
}

/*
 * Carries the remote unlock exchange: either a received status byte, or an action byte that the
 * caller sets and serialises for sending.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE905RemoteUnlock : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        public Gen2CmdE905RemoteUnlock(byte[] dataBytes) : base(dataBytes)
        {
            Status = Reader.ReadByte();
        }

        public Gen2CmdE905RemoteUnlock()
        {
        }

        public int Status { get; }
        public int Action { get; set; }

        /// <summary>
        /// Writes only Action; Status is never sent.
        /// </summary>
        public byte[] Serialise()
        {
            Writer.WriteByte(Action);
            return Writer.Serialise();
        }
    }
}

/*
 * Carries an action byte and a 16-bit flags word, either parsed from received bytes or set by the
 * caller and serialised.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE983SpecialFeatures : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        public Gen2CmdE983SpecialFeatures(byte[] dataBytes) : base(dataBytes)
        {
            Action = Reader.ReadByte();
            Flags = Reader.ReadUInt16();
        }

        public Gen2CmdE983SpecialFeatures()
        {
        }

        public int Action { get; set; }
        public int Flags { get; set; }

        /// <summary>
        /// Writes Action first, then Flags, matching the parsing constructor.
        /// </summary>
        public byte[] Serialise()
        {
            Writer.WriteByte(Action);
            Writer.WriteUInt16(Flags);
            return Writer.Serialise();
        }
    }
}

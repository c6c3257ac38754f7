/*
 * Carries a 64-bit serial number and a one-byte brand code, either parsed from received bytes or
 * written by Serialise for sending.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE981SetSerialNumberAndBrandCode : Gen2CmdE9Data, IGen2CmdE9SendData
    {
        public Gen2CmdE981SetSerialNumberAndBrandCode(byte[] dataBytes) : base(dataBytes)
        {
            SerialNumber = Reader.ReadUInt64();
            BrandCode = Reader.ReadByte();
        }

        public Gen2CmdE981SetSerialNumberAndBrandCode()
        {
        }

        public ulong SerialNumber { get; set; }
        public int BrandCode { get; set; }

        /// <summary>
        /// Uses the same field order as the parsing constructor: the serial number first, then the
        /// brand code byte.
        /// </summary>
        public byte[] Serialise()
        {
            Writer.Write(SerialNumber);
            Writer.WriteByte(BrandCode);
            return Writer.Serialise();
        }
    }
}

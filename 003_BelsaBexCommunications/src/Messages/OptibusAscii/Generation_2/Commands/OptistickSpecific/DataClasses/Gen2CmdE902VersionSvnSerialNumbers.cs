/*
 * Parses the version, revision, SVN, serial number and status block. The version word is divided
 * by 100, so a raw 215 reads as 2.15.
 */
using BelsaBex.Communications.Enums;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE902VersionSvnSerialNumbers : Gen2CmdE9Data
    {
        public Gen2CmdE902VersionSvnSerialNumbers(byte[] dataBytes) : base(dataBytes)
        {
            FirmwareVersion = Reader.ReadUInt16() / 100m;
            FirmwareRevision = Reader.ReadUInt16();
            FirmwareSvn = Reader.ReadUInt16();
            SerialNumber = Reader.ReadUInt64();
            OptistickStatusInt = Reader.ReadByte();
        }

        public decimal FirmwareVersion { get; }
        public int FirmwareRevision { get; }
        public int FirmwareSvn { get; }
        public ulong SerialNumber { get; }
        public int OptistickStatusInt { get; }

        /// <summary>
        /// A plain cast with no range check, so a status byte the enum does not define passes
        /// through as an unnamed enum value.
        /// </summary>
        public OptistickSmartStatus OptistickSmartStatus => (OptistickSmartStatus) OptistickStatusInt;
    }
}

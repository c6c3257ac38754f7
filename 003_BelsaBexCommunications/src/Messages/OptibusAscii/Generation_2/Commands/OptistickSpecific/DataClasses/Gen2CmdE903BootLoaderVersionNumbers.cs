/*
 * Parses the boot loader's version, revision, SVN and checksum as four 16-bit words. Only the
 * version is divided by 100, so a raw 105 reads as 1.05.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE903BootLoaderVersionNumbers : Gen2CmdE9Data
    {
        public Gen2CmdE903BootLoaderVersionNumbers(byte[] dataBytes) : base(dataBytes)
        {
            FirmwareVersion = Reader.ReadUInt16() / 100m;
            FirmwareRevision = Reader.ReadUInt16();
            FirmwareSvn = Reader.ReadUInt16();
            FirmwareChecksum = Reader.ReadUInt16();
        }

        public decimal FirmwareVersion { get; }
        public int FirmwareRevision { get; }
        public int FirmwareSvn { get; }
        public int FirmwareChecksum { get; }
    }
}

/*
 * Parses the enabled-features block. It reads a message version byte, then seven 16-bit boot
 * loader and application firmware fields kept as raw integers with no scaling, then a 64-bit
 * serial number and a 64-bit feature mask.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE906ReadEnabledFeatures : Gen2CmdE9Data
    {
        public Gen2CmdE906ReadEnabledFeatures(byte[] dataBytes) : base(dataBytes)
        {
            MessageVersion = Reader.ReadByte();
            PrimaryBootLoaderFirmwareVersion = Reader.ReadUInt16();
            PrimaryBootLoaderFirmwareRevision = Reader.ReadUInt16();
            PrimaryBootLoaderFirmwareSvn = Reader.ReadUInt16();
            PrimaryBootLoaderFirmwareChecksum = Reader.ReadUInt16();
            ApplicationFirmwareVersion = Reader.ReadUInt16();
            ApplicationFirmwareRevision = Reader.ReadUInt16();
            ApplicationFirmwareSvn = Reader.ReadUInt16();
            SerialNumber = Reader.ReadUInt64();
            EnabledFeatures = Reader.ReadUInt64();
        }

        public int MessageVersion { get; }
        public int PrimaryBootLoaderFirmwareVersion { get; }
        public int PrimaryBootLoaderFirmwareRevision { get; }
        public int PrimaryBootLoaderFirmwareSvn { get; }
        public int PrimaryBootLoaderFirmwareChecksum { get; }
        public int ApplicationFirmwareVersion { get; }
        public int ApplicationFirmwareRevision { get; }
        public int ApplicationFirmwareSvn { get; }
        public ulong SerialNumber { get; }
        /// <summary>
        /// Private, so callers see the mask only through the bit properties below: bit 0 is
        /// security, bit 1 is parameter-set erase and bit 2 is drive firmware upgrade.
        /// </summary>
        private ulong EnabledFeatures { get; }
        /// <summary>
        /// For example, a mask of 0x5 makes IsSecurityEnabled and IsDriveFirmwareUpgradeSupported
        /// true and IsParameterSetEraseSupported false.
        /// </summary>
        public bool IsSecurityEnabled => (EnabledFeatures & 0x0000000000000001) != 0;
        public bool IsParameterSetEraseSupported => (EnabledFeatures & 0x0000000000000002) != 0;
        public bool IsDriveFirmwareUpgradeSupported => (EnabledFeatures & 0x0000000000000004) != 0;
    }
}

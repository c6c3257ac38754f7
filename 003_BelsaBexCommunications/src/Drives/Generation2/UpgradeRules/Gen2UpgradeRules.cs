/*
 * Shared serial, branding, drive-type, voltage and version helpers for Gen 2 drive firmware
 * checks, with abstract match methods that each drive family implements. Subclasses decide whether
 * an IO or power file fits a drive, working either from live drive information or from a boot ID
 * record, and call these helpers along the way. The public flags set before a check change how
 * strict the checks are. The serial checks return true only when they have found a mismatch, so
 * callers can stop at once.
 */
using System;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;
using BelsaBex.Communications.Discovery;

namespace BelsaBex.Communications.Drives.Generation2.UpgradeRules
{
    // Enforces rules for Gen 2 programming. S1s and P2s have different rules.
    internal abstract class Gen2UpgradeRules
    {
        /// <summary>
        /// The last three characters of a compact drive serial string hold the sub serial, and
        /// everything before them is the main serial.
        /// </summary>
        private const int CompactDriveIoSerialOffset = 3;

        /// <summary>
        /// When true, checks that compare the file's OEM with the drive's OEM are skipped.
        /// </summary>
        internal bool IsBrandingConversionAllowed { get; set; }
        /// <summary>
        /// When true, the file's minimum and maximum firmware versions are not checked.
        /// </summary>
        internal bool IgnoreMinAndMaxFirmwares { get; set; }

        public bool IgnoreDriveTypeConversions { get; set; }
        /// <summary>
        /// Defaults to true, which raises a file's maximum version to the top of its major version
        /// (see GetMaxFileVersion).
        /// </summary>
        internal bool IsDowngradeAllowed { get; set; } = true;
        /// <summary>
        /// Defaults to true, so an update is refused whenever the drive and file types differ.
        /// </summary>
        internal bool MustFileAndDriveMatchExactly { get; set; } = true;

        internal abstract ProgrammingStatus IsDriveAndFileMatchedIo(DriveUpdateMode updateMode, IoFileContents ioFile, DriveInformation driveInformation, bool isBleDrive, DeviceId deviceId = DeviceId.Unknown);
        internal abstract ProgrammingStatus IsDriveAndFileMatchedIoProg1(DriveUpdateMode updateMode, IoFileContents ioFile, Gen2BootIdRecordIoReceive ioRecord);

        internal abstract ProgrammingStatus IsDriveAndFileMatchedPower(DriveUpdateMode updateMode, PowerFileContents powerFile,
            DriveInformation driveInformation, int driveHardwareId);

        internal abstract ProgrammingStatus IsDriveAndFileMatchedPowerProg2(DriveUpdateMode updateMode, PowerFileContents powerFile,
            Gen2BootIdRecordPowerReceive powerRecord);

        /// <summary>
        /// Returns true with SerialNumberMismatch when the serials differ, and false with Success
        /// otherwise, including when the file has no serial.
        /// </summary>
        internal bool CheckSerialNumber(ulong fileMainSerialNumber, int fileSubSerialNumber,
            ulong mainSerialNumber, int subSerialNumber, out ProgrammingStatus isDriveAndFileMatchedIoProg1)
        {
            // The serial numbers are going to be zero if the file created from an X1 so only check the serial number if it's populated
            if (fileMainSerialNumber > 0)
            {
                // The main serial is compared only when the file carries one; a file main serial
                // of 0 skips the whole check.
                if (fileMainSerialNumber != mainSerialNumber)
                {
                    isDriveAndFileMatchedIoProg1 = ProgrammingStatus.SerialNumberMismatch;
                    return true;
                }

                // There won't always be a sub serial number
                if (fileSubSerialNumber > 0 && fileSubSerialNumber != subSerialNumber)
                {
                    isDriveAndFileMatchedIoProg1 = ProgrammingStatus.SerialNumberMismatch;
                    return true;
                }
            }

            isDriveAndFileMatchedIoProg1 = ProgrammingStatus.Success;
            return false;
        }

        /// <summary>
        /// Splits a drive serial string at CompactDriveIoSerialOffset; for example, "123456789"
        /// gives main serial 123456 and sub serial 789. A null or empty string, or either part
        /// failing to parse, counts as a mismatch.
        /// </summary>
        internal bool CheckSerialNumber(ulong fileMainSerialNumber, int fileSubSerialNumber,
            string driveSerialNumber, out ProgrammingStatus isDriveAndFileMatchedIoProg1)
        {
            if (string.IsNullOrEmpty(driveSerialNumber))
            {
                isDriveAndFileMatchedIoProg1 = ProgrammingStatus.SerialNumberMismatch;
                return true;
            }

            // With exactly three characters the main part is empty, TryParse fails and a mismatch
            // is reported.
            if (!ulong.TryParse(driveSerialNumber[..(driveSerialNumber.Length - CompactDriveIoSerialOffset)], out ulong driveMainSerialNumber))
            {
                isDriveAndFileMatchedIoProg1 = ProgrammingStatus.SerialNumberMismatch;
                return true;
            }

            if (!int.TryParse(driveSerialNumber[^CompactDriveIoSerialOffset..], out int subSerialNumber))
            {
                isDriveAndFileMatchedIoProg1 = ProgrammingStatus.SerialNumberMismatch;
                return true;
            }

            return CheckSerialNumber(fileMainSerialNumber, fileSubSerialNumber, driveMainSerialNumber,
                subSerialNumber, out isDriveAndFileMatchedIoProg1);
        }

        internal int GetC2BadgeId(string fileOem)
        {
            // Matching is exact and case-sensitive; any other label gives -1, which callers treat
            // as an unknown OEM. No label maps to 11.
            return fileOem switch
            {
                "IDL" => 0,
                "SGE" => 1,
                "SEW" => 2,
                "WEI" => 3,
                "XYL" => 4,
                "EME" => 5,
                "EAT" => 6,
                "BIT" => 7,
                "ABB" => 8,
                "LAF" => 9,
                "BEI" => 10,
                "PAR" => 12,
                "DAN" => 13,
                "GEI" => 14,
                "ARE" => 15,
                "ESC" => 16,
                "MAE" => 17,
                _ => -1,
            };
        }

        internal int GetC2DriveType(int fileDriveType)
        {
            // Only the low byte is used; for example, 0x1224 masks to 0x24 (36) and gives 11.
            // Anything not listed gives -1.
            return (fileDriveType & 0xFF) switch
            {
                32 => 14,
                34 => 13,
                35 => 12,
                36 => 11,
                37 => 10,
                38 => 9,
                39 => 8,
                255 => 15,
                _ => -1,
            };
        }

        /// <summary>
        /// Several voltages share an index (400 and 460 both give 4). Any unlisted voltage gives 0.
        /// </summary>
        internal int GetVoltageIndexFromVoltage(int voltage)
        {
            switch (voltage)
            {
                case 110: return 1;
                case 230: return 2;
                case 400: return 4;
                case 460: return 4;
                case 525: return 5;
                case 575: return 6;
                case 600: return 6;
                default: return 0;
            }
        }


        /// <summary>
        /// When downgrades are allowed, the maximum becomes the top of its major version: 2.3
        /// becomes 2.99, so a drive at 2.5 is still within range.
        /// </summary>
        internal decimal GetMaxFileVersion(decimal fileMaxVersion)
        {
            decimal maxFileVersion = fileMaxVersion;
            if (IsDowngradeAllowed)
            {
                maxFileVersion = Math.Truncate(fileMaxVersion) + 0.99M;
            }

            return maxFileVersion;
        }

        /// <summary>
        /// Values not defined in the enum become Unknown, so comparing them with a record's enum
        /// never gives an undefined value.
        /// </summary>
        internal Gen2ProcessorType IntToProcessorType(int processorId)
        {
            return Enum.IsDefined(typeof(Gen2ProcessorType), processorId) ? (Gen2ProcessorType)processorId : Gen2ProcessorType.Unknown;
        }

        internal DeviceId IntToDeviceId(int deviceId)
        {
            return Enum.IsDefined(typeof(DeviceId), deviceId) ? (DeviceId)deviceId : DeviceId.Unknown;
        }

        /// <summary>
        /// Returns true when the drive ID code falls outside what these rules handle; callers then
        /// return UpdatingDeviceNotSupported.
        /// </summary>
        internal abstract bool IsDriveTypeIncorrectForRules(int driveIdCode);
    }
}

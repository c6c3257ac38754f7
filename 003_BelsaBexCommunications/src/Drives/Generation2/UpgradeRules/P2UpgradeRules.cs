/*
 * Decides whether a P2 IO or power firmware file may be written to a drive, returning the first
 * failing ProgrammingStatus or Success. Each entry point first rejects drive ID codes outside the
 * P2 family. It then takes bit fields (OEM, size, voltage, phases, conversion code) from either
 * the drive's information or a boot ID record, and compares them with the file. Branding, device,
 * drive-type conversion, power rating, firmware version range and serial checks run in a fixed
 * order, so the order decides which status is reported. Power files with a zero kW rating take a
 * separate path built on OEM badge IDs, drive type indices and hardware IDs.
 */
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;
using System;
using BelsaBex.Communications.Discovery;

namespace BelsaBex.Communications.Drives.Generation2.UpgradeRules
{
    // Enforces rules for P2 programming.
    internal sealed class P2UpgradeRules : Gen2UpgradeRules
    {
        /// <summary>
        /// Bits 4–7 of a drive type hold the conversion code; the values below are the codes
        /// compared under this mask.
        /// </summary>
        private const int ConversionCodeMask = 0xF0;
        private const int P2ConversionCode = 0x00;
        private const int SpindleConversionCode = 0x30;
        private const int P2EcoConversionCode = 0x40;
        private const int SolarConversionCode = 0x60;
        private const int GenericConversionCode = 0xF0;

        private decimal MinP2S6FirmwareVersion => 2.5M;
        private decimal MinP2S8FirmwareVersion => 2.51M;

        internal override ProgrammingStatus IsDriveAndFileMatchedIo(DriveUpdateMode updateMode, IoFileContents ioFile,
            DriveInformation driveInformation, bool isBleDrive, DeviceId deviceId = DeviceId.Unknown)
        {
            // Masks bits 4–7 and 12–15; for example, 0x1385 masks to 0x1080 and counts as compact.
            // 0x10F0 is excluded and is handled as Coolvert below.
            static bool IsCompactP2DeviceId(int idCode) => (idCode & 0xF0F0) >= 0x1080 && (idCode & 0xF0F0) < 0x10F0;

            bool IsCoolvertDeviceId(int idCode) => (idCode & 0xF0F0) == 0x10F0;

            // Runs before any field is taken, so drives outside the P2 family never reach the file
            // comparisons.
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
                return ProgrammingStatus.UpdatingDeviceNotSupported;

            int driveType = driveInformation.IdCode & GenericConversionCode; // Remove size, but retain conversion ID
            // The drive size is the top nibble of the rating code; sizes 0–3 give DeviceId value
            // 0, and 4 and above give value 1.
            int driveSize = (driveInformation.RatingCode & 0xF000) >> 12;
            int driveOem = (driveInformation.IdCode & 0x0F00) >> 8;
            var driveDeviceId = (DeviceId)(driveSize < 4 ? 0 : 1);

            // Each later override wins. An explicit deviceId replaces the size default, then the
            // compact, RapidLink and Coolvert patterns replace it in turn.
            if (deviceId != DeviceId.Unknown)
                driveDeviceId = deviceId;

            if (IsCompactP2DeviceId(driveInformation.IdCode))
                driveDeviceId = DeviceId.Compact2P2Control;

            // Ignoring the low nibble, this matches 0x1680–0x168F and 0x16A0–0x16AF. 0x1680 also
            // passes the compact test, so RapidLink takes precedence.
            if ((driveInformation.IdCode & 0xFFF0) == 0x1680 || (driveInformation.IdCode & 0xFFF0) == 0x16A0)
                driveDeviceId = DeviceId.RapidLinkControl;

            // The Coolvert pattern is not applied when the OEM nibble is 4.
            if (IsCoolvertDeviceId(driveInformation.IdCode) && 0x400 != (driveInformation.IdCode & 0xF00))
                driveDeviceId = DeviceId.CoolvertControl;

            // Branding is checked before the device ID, so a drive that mismatches on both reports
            // BrandingMisMatch.
            if (CheckCustomerCode(ioFile.FileDriveType, ioFile.OemLabel, driveOem, out ProgrammingStatus isDriveAndFileMatchedIo))
                return isDriveAndFileMatchedIo;

            if (driveDeviceId != IntToDeviceId(ioFile.DeviceId))
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            if (!DriveAndFileTypeMatched(updateMode, driveType, ioFile.FileDriveSubType, ioFile.DeviceId, ioFile.ProcessorType, true))
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            // A revision of 0 means IsDowngradeBlocked's S1 emulation case can never apply on this
            // path.
            ProgrammingStatus fileIsAllowed = CheckFirmwareFileCanBeUsedWithCurrentFirmware(ioFile.FileMaxVersion, ioFile.FileMinVersion, ioFile.FileNewVersion,
                 driveInformation.IoFirmwareVersion, 0);

            if (fileIsAllowed != ProgrammingStatus.Success)
                return fileIsAllowed;

            // The returned bool is not needed here, because the out status is returned as it is,
            // whether Success or SerialNumberMismatch.
            CheckSerialNumber(ioFile.SerialMainPart, ioFile.SerialSubPart, driveInformation.SerialNumber, out ProgrammingStatus isCorrect);
            return isCorrect;
        }

        internal override ProgrammingStatus IsDriveAndFileMatchedIoProg1(DriveUpdateMode updateMode, IoFileContents ioFile, Gen2BootIdRecordIoReceive ioRecord)
        {
            // Unlike IsDriveAndFileMatchedIo, all drive fields come from the boot ID record read
            // from the drive, including its software revision.
            int driveType = ioRecord.DriveType;

            if (IsDriveTypeIncorrectForRules(driveType))
                return ProgrammingStatus.UpdatingDeviceNotSupported;

            int driveOem = (driveType & 0x0F00) >> 8;

            // Get the customer code from code programmed into drive
            if (CheckCustomerCode(ioFile.FileDriveType, ioFile.OemLabel, driveOem, out ProgrammingStatus isDriveAndFileMatchedIo))
                return isDriveAndFileMatchedIo;

            // Do file device and drive device match?
            if (ioRecord.ProcessorTypeEnum != IntToProcessorType(ioFile.ProcessorType))
                return ProgrammingStatus.FileAndDeviceDoNotMatch;
            if (ioRecord.DeviceIdEnum != IntToDeviceId(ioFile.DeviceId))
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            ProgrammingStatus fileIsAllowed = CheckFirmwareFileCanBeUsedWithCurrentFirmware(ioFile.FileMaxVersion, ioFile.FileMinVersion,
                ioFile.FileNewVersion, ioRecord.SoftwareVersion, ioRecord.SoftwareRevision);

            if (fileIsAllowed != ProgrammingStatus.Success)
                return fileIsAllowed;

            // The serial check runs before the drive type check here, so a drive that fails both
            // reports SerialNumberMismatch.
            if (CheckSerialNumber(ioFile.SerialMainPart, ioFile.SerialSubPart, ioRecord.MainSerial, ioRecord.SubSerial, out ProgrammingStatus isDriveAndFileMatchedIoProg1))
                return isDriveAndFileMatchedIoProg1;

            // Only the conversion code bits are passed, so the size nibble cannot affect the type
            // comparison.
            int driveRating = driveType & ConversionCodeMask;
            if (!DriveAndFileTypeMatched(updateMode, driveRating, ioFile.FileDriveSubType, ioFile.DeviceId, ioFile.ProcessorType, true))
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            return ProgrammingStatus.Success;
        }

        internal override ProgrammingStatus IsDriveAndFileMatchedPower(DriveUpdateMode updateMode, PowerFileContents powerFile, DriveInformation driveInformation, int driveHardwareId)
        {
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
                return ProgrammingStatus.UpdatingDeviceNotSupported;

            // Only the low nibble is kept here, unlike the IO check's 0xF0;
            // DriveAndFileTypeMatched shifts it left by 4 when isIo is false, so a 3 becomes 0x30.
            int driveType = driveInformation.IdCode & 0x0F;
            int driveSize = (driveInformation.RatingCode & 0xF000) >> 12;
            int driveOem = (driveInformation.IdCode & 0x0F00) >> 8;
            // Phases come from bit 6 of the rating code, and the voltage index comes from bits
            // 8–11, for comparison with GetVoltageIndexFromVoltage.
            int drivePhases = GetDrivePhases(driveInformation.RatingCode);
            int driveVoltage = (driveInformation.RatingCode & 0x0F00) >> 8;

            // Non power files have no power info, so just check a couple of things, before moving on
            bool isNonPowerFile = powerFile.PowerRatingKw == 0M;

            // Non-power files skip the voltage lookup; the index is only compared in the
            // power-file branch.
            int voltageIndex = isNonPowerFile ? 0 : GetVoltageIndexFromVoltage(powerFile.Voltage);

            if (isNonPowerFile)
            {
                // Non-power files are checked by hardware ID, OEM badge and drive type index
                // instead of size, voltage, power and phases.
                ProgrammingStatus status = CheckC2Power(powerFile, driveHardwareId, driveOem, driveType, driveVoltage, driveInformation.RatingCode);

                if (status != ProgrammingStatus.Success)
                    return status;
            }
            else
            {
                if (!DriveAndFileTypeMatched(updateMode, driveType, powerFile.DriveSubType))
                    return ProgrammingStatus.FileAndDeviceDoNotMatch;
                if (CheckCustomerCode(powerFile.DriveType, powerFile.OemLabel, driveOem, out ProgrammingStatus isDriveAndFileMatchedIo))
                    return isDriveAndFileMatchedIo;
                if (powerFile.Size != driveSize)
                    return ProgrammingStatus.DriveAndFileSizeMisMatch;
                if (voltageIndex != driveVoltage)
                    return ProgrammingStatus.DriveAndFileVoltageMisMatch;
                // Power must match exactly, in whichever unit the drive reports. If PowerUnit is
                // neither Kw nor Hp, power is not compared.
                if ((driveInformation.PowerUnit == PowerUnit.Kw) &&
                    (Math.Abs(driveInformation.PowerRating - powerFile.PowerRatingKw) > 0))
                    return ProgrammingStatus.DriveAndFilePowerMisMatch;
                if ((driveInformation.PowerUnit == PowerUnit.Hp) &&
                    (Math.Abs(driveInformation.PowerRating - powerFile.PowerRatingHp) > 0))
                    return ProgrammingStatus.DriveAndFilePowerMisMatch;
                if (drivePhases != powerFile.Phases)
                    return ProgrammingStatus.DriveAndFilePhaseMisMatch;
                // Runs before the general version range check, so a size 8 drive reports
                // CannotDowngradeFirmware even when the version range would also fail.
                if (IsSize8DowngradeBlocked(driveSize, driveInformation.PsFirmwareVersion, powerFile.FileNewVersion))
                    return ProgrammingStatus.CannotDowngradeFirmware;
            }

            ProgrammingStatus fileIsAllowed = CheckFirmwareFileCanBeUsedWithCurrentFirmware(powerFile.FileMaxVersion, powerFile.FileMinVersion, powerFile.FileNewVersion,
                driveInformation.PsFirmwareVersion, 0);

            if (fileIsAllowed != ProgrammingStatus.Success)
                return fileIsAllowed;

            CheckSerialNumber(powerFile.SerialMainPart, powerFile.SerialSubPart, driveInformation.SerialNumber, out ProgrammingStatus isDriveAndFileMatchedPower);
            return isDriveAndFileMatchedPower;
        }

        /// <summary>
        /// For example, a rating code of 0x2244 has bit 6 set and gives 1 phase, while 0x2204 gives
        /// 3.
        /// </summary>
        private static int GetDrivePhases(int RatingCode)
        {
            return ((RatingCode & P2EcoConversionCode) == P2EcoConversionCode) ?
                1 : 3;
        }

        private ProgrammingStatus CheckC2Power(PowerFileContents powerFile, int driveHardwareId, int driveOemNumber, int driveTypeIndex, int driveVoltageIndex, int ratingCode)
        {
            // A drive hardware ID above the file's DriveSubType is rejected, except 65535, which
            // passes this test.
            if (driveHardwareId > powerFile.DriveSubType && driveHardwareId != 65535)
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            int fileOemNumber = GetC2BadgeId(powerFile.OemLabel);

            // File created for different OEMs should not be allowed to go onto a drive branded for a different OEM, unless they've explicitly allowed it
            if (!IsBrandingConversionAllowed)
            {
                // Without branding conversion, the drive OEM nibble must equal the file's badge
                // ID, and a file whose label is not recognised is refused.
                if (driveOemNumber != fileOemNumber)
                    return ProgrammingStatus.BrandingMisMatch;
                if (fileOemNumber == -1)
                    return ProgrammingStatus.BrandingMisMatch;
            }

            // The file's drive type index must equal the low nibble of the drive ID code; for
            // example, a file type of 0x24 maps to 11 and needs a drive nibble of 11.
            int fileDriveTypeIndex = GetC2DriveType(powerFile.DriveType);
            if (fileDriveTypeIndex != driveTypeIndex)
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            if (fileDriveTypeIndex == -1)
                return ProgrammingStatus.FileAndDeviceDoNotMatch;

            // Only has an effect for Coolvert files (index 15); any other type returns Success.
            ProgrammingStatus driveHardwareMatchStatus = GetCoolvertFileMatchStatus(powerFile.Target, fileDriveTypeIndex, driveHardwareId, ratingCode, driveVoltageIndex);
            if (driveHardwareMatchStatus != ProgrammingStatus.Success)
                return driveHardwareMatchStatus;

            return ProgrammingStatus.Success;
        }

        internal override ProgrammingStatus IsDriveAndFileMatchedPowerProg2(DriveUpdateMode updateMode, PowerFileContents powerFile, Gen2BootIdRecordPowerReceive powerRecord)
        {
            // The boot ID record supplies the drive type, rating info, hardware ID, firmware
            // version and revision instead of the drive information.
            int driveType = powerRecord.DriveType;

            if (IsDriveTypeIncorrectForRules(driveType))
                return ProgrammingStatus.UpdatingDeviceNotSupported;

            int driveSize = (powerRecord.DriveRatingInfo & 0xF000) >> 12;
            int driveOem = (driveType & 0x0F00) >> 8;
            int drivePhases = GetDrivePhases(powerRecord.DriveRatingInfo);
            int driveVoltage = (powerRecord.DriveRatingInfo & 0x0F00) >> 8;

            // Non power files have no power info, so just check a couple of things, before moving on
            bool isNonPowerFile = powerFile.PowerRatingKw == 0M;

            int voltageIndex = isNonPowerFile ? 0 : GetVoltageIndexFromVoltage(powerFile.Voltage);

            if (isNonPowerFile)
            {
                // Unlike CheckC2Power, the PCB hardware ID is compared with the file's HardwareId,
                // and 65535 passes this test.
                if (powerRecord.PcbHardwareId > powerFile.HardwareId && powerRecord.PcbHardwareId != 65535)
                    return ProgrammingStatus.FileAndDeviceDoNotMatch;

                int fileOemNumber = GetC2BadgeId(powerFile.OemLabel);

                // File created for different OEMs should not be allowed to go onto a drive branded for a different OEM, unless they've explicitly allowed it
                if (!IsBrandingConversionAllowed)
                {
                    if (fileOemNumber == -1)
                        return ProgrammingStatus.BrandingMisMatch;
                    if (fileOemNumber != driveOem)
                        return ProgrammingStatus.BrandingMisMatch;
                }

                // The file's drive type index is not compared with the drive here; it only has to
                // be recognised, and it then selects the Coolvert hardware check.
                int fileDriveTypeIndex = GetC2DriveType(powerFile.DriveType);
                if (fileDriveTypeIndex == -1)
                    return ProgrammingStatus.FileAndDeviceDoNotMatch;

                ProgrammingStatus driveHardwareMatchStatus = GetCoolvertFileMatchStatus(powerFile.Target, fileDriveTypeIndex, powerRecord.PcbHardwareId, powerRecord.DriveRatingInfo, driveVoltage);

                if (driveHardwareMatchStatus != ProgrammingStatus.Success)
                    return driveHardwareMatchStatus;
            }
            else
            {
                // Here branding is checked before the drive type match, the reverse of the order
                // in IsDriveAndFileMatchedPower.
                if (CheckCustomerCode(powerFile.DriveType, powerFile.OemLabel, driveOem, out ProgrammingStatus isDriveAndFileMatchedIo))
                    return isDriveAndFileMatchedIo;

                if (!DriveAndFileTypeMatched(updateMode, driveType, powerFile.DriveSubType))
                    return ProgrammingStatus.FileAndDeviceDoNotMatch;
                if (powerFile.Size != driveSize)
                    return ProgrammingStatus.DriveAndFileSizeMisMatch;
                if (voltageIndex != driveVoltage)
                    return ProgrammingStatus.DriveAndFileVoltageMisMatch;
                //We are comparing kw value since we are receiving the value as int32, we cannot bring that value to int64. Hence, it will try to achive max precision of 6.
                if (Math.Abs(powerRecord.PowerRating - powerFile.PowerRatingKw) > 0)
                    return ProgrammingStatus.DriveAndFilePowerMisMatch;
                if (drivePhases != powerFile.Phases)
                    return ProgrammingStatus.DriveAndFilePhaseMisMatch;
                if (IsSize8DowngradeBlocked(driveSize, powerRecord.FirmwareVersion, powerFile.FileNewVersion))
                    return ProgrammingStatus.CannotDowngradeFirmware;
            }

            ProgrammingStatus fileIsAllowed = CheckFirmwareFileCanBeUsedWithCurrentFirmware(powerFile.FileMaxVersion, powerFile.FileMinVersion, powerFile.FileNewVersion,
                powerRecord.FirmwareVersion, powerRecord.FirmwareRevision);

            if (fileIsAllowed != ProgrammingStatus.Success)
                return fileIsAllowed;
            if (CheckSerialNumber(powerFile.SerialMainPart, powerFile.SerialSubPart, powerRecord.MainSerial, powerRecord.SubSerial, out ProgrammingStatus isDriveAndFileMatchedPowerProg2))
                return isDriveAndFileMatchedPowerProg2;

            return ProgrammingStatus.Success;
        }

        /// <summary>
        /// Checks run in this order: the bypass flag, the minimum version, the S1 emulation
        /// downgrade block, then the maximum version. IgnoreMinAndMaxFirmwares therefore also skips
        /// the downgrade block.
        /// </summary>
        private ProgrammingStatus CheckFirmwareFileCanBeUsedWithCurrentFirmware(decimal fileMaxVersion, decimal fileMinVersion, decimal fileNewVersion,
            decimal ioFirmwareVersion, int softwareRevision)
        {
            if (IgnoreMinAndMaxFirmwares)
                return ProgrammingStatus.Success;

            // A minimum of 0 means the file sets no lower limit.
            if (fileMinVersion != 0 && fileMinVersion > ioFirmwareVersion)
                return ProgrammingStatus.DeviceVersionIsBelowFileMinimumVersion;

            decimal tempMaxFileVersion = fileMaxVersion;

            if (IsDowngradeBlocked(fileNewVersion, softwareRevision))
                return ProgrammingStatus.CannotDowngradeFirmware;            

            // Same widening as GetMaxFileVersion: with a maximum of 2.3 and downgrades allowed, a
            // drive at 2.5 passes. Without downgrades it fails with
            // DeviceVersionIsAboveFileMaximumVersion.
            if (IsDowngradeAllowed)
                tempMaxFileVersion = Math.Truncate(fileMaxVersion) + 0.99M;

            // Max version equal to zero allows programming of any version...
            if (fileMaxVersion != 0 && tempMaxFileVersion < ioFirmwareVersion)
                return ProgrammingStatus.DeviceVersionIsAboveFileMaximumVersion;

            return ProgrammingStatus.Success;
        }

        /// <summary>
        /// Returns true with BrandingMisMatch only when branding conversion is off and the drive
        /// OEM matches neither the low nibble of the file drive type nor the badge ID from the
        /// file's OEM label. For example, drive OEM 2 passes with file drive type 0x32.
        /// </summary>
        private bool CheckCustomerCode(int fileDriveSubType, string fileOem, int driveOemNumber, out ProgrammingStatus isDriveAndFileMatchedIo)
        {
            if (!IsBrandingConversionAllowed && driveOemNumber != (fileDriveSubType & 0x0F) &&
                GetC2BadgeId(fileOem) != driveOemNumber)
            {
                isDriveAndFileMatchedIo = ProgrammingStatus.BrandingMisMatch;
                return true;
            }

            isDriveAndFileMatchedIo = ProgrammingStatus.Success;
            return false;
        }

        /// <summary>
        /// Tries, in order: a generic drive, an exact conversion code match, then the conversion
        /// allowed for the update mode. Anything left falls back to IgnoreDriveTypeConversions.
        /// </summary>
        private bool DriveAndFileTypeMatched(DriveUpdateMode updateMode, int driveTypeIndex, int fileSubType, int fileDeviceId = -1, int fileProcessorId = -1, bool isIo = false)
        {
            bool IsCompact2() => fileDeviceId == (int)DeviceId.Compact2P2Control && fileProcessorId == (int)Gen2ProcessorType.P2Io;

            // A drive carrying the generic conversion code accepts any file type.
            if (GenericConversionCode == (driveTypeIndex & ConversionCodeMask))
                return true;

            bool isCompact2 = IsCompact2();
            if (!isIo)
            {
                // Compact2's Power file drive type only has the conversion code, we need to move the byte over to match with the file subtypinteg
                driveTypeIndex <<= 4;
            }
            else if (isCompact2 && 0xB0 <= (driveTypeIndex & ConversionCodeMask) && GenericConversionCode > (driveTypeIndex & ConversionCodeMask))
            {
                // This applies only to Compact2 P2 IO files on a drive whose conversion code is
                // 0xB0–0xE0.
                driveTypeIndex = 0; // converted C2 drive is for Head type FC10
            }

            if (IsDriveAndFileTypeTheSame(driveTypeIndex, fileSubType))
                return true;

            // With exact matching required, Update mode stops here; conversion modes still go on
            // to the checks below.
            if (MustFileAndDriveMatchExactly && updateMode == DriveUpdateMode.Update)
                return false;

            // Each mode allows only its own conversion: Update allows Spindle, ConversionSolar
            // allows Solar and ConversionEco allows Eco. For example, Update with drive 0x30 and
            // file 0x00 passes when exact matching is off.
            if (updateMode == DriveUpdateMode.Update
                && IsValidConversion(driveTypeIndex, fileSubType, SpindleConversionCode))
                return true;

            if (updateMode == DriveUpdateMode.ConversionSolar
                && IsValidConversion(driveTypeIndex, fileSubType, SolarConversionCode))
                return true;

            if (updateMode == DriveUpdateMode.ConversionEco
                && IsValidConversion(driveTypeIndex, fileSubType, P2EcoConversionCode))
                return true;

            // Any unmatched combination is accepted only when drive type conversions are ignored.
            return IgnoreDriveTypeConversions;
        }

        private bool IsDriveAndFileTypeTheSame(int driveTypeIndex, int fileSubType)
        {
            return (driveTypeIndex & 0xF0) == (fileSubType & ConversionCodeMask);
        }

        // 1st param is obtained from EEPROM or DT command, 2nd param is from the file
        private bool IsValidConversion(int driveType, int fileType, int conversionCode)
        {
            // A conversion is valid in either direction between the standard P2 code (0x00) and
            // the given code. For example, drive 0x60 with file 0x05 is a valid Solar conversion.
            return (driveType & ConversionCodeMask) == conversionCode && (fileType & ConversionCodeMask) == P2ConversionCode ||
                   (driveType & ConversionCodeMask) == P2ConversionCode && (fileType & ConversionCodeMask) == conversionCode;
        }

        /// <summary>
        /// Blocks a file older than 2.5 only on a drive reporting software revision 1. Only the
        /// boot record paths pass a real revision; the others pass 0.
        /// </summary>
        private bool IsDowngradeBlocked(decimal fileVersion, int driveSoftwareRevision)
        {
            bool isLowVersion = fileVersion < MinP2S6FirmwareVersion;
            bool isS1Emulation = driveSoftwareRevision == 1;

            return isLowVersion && isS1Emulation;
        }

        // Prevent downgrading an S8 without the conversion kit present
        private bool IsSize8DowngradeBlocked(int driveSize, decimal driveVersion, decimal fileNewVersion)
        {
            // Only size 8 drives are restricted.
            if (driveSize != 8) return false;

            static bool isLessThanMinimum(decimal file, decimal drive) => file < drive;
            // With MinP2S8FirmwareVersion fixed at 2.51, the discard arm is the one taken, so a
            // file version below 2.51 is refused whatever the drive runs; for example, 2.5 is
            // blocked.
            return MinP2S8FirmwareVersion switch
            {
                // File is applied even if drive is at MinP2S8FirmwareVersion if drive is > MinP2S8FirmwareVersion
                0 => isLessThanMinimum(fileNewVersion, driveVersion),
                // File is never applied even if drive is MinP2S8FirmwareVersion
                _ => isLessThanMinimum(fileNewVersion, MinP2S8FirmwareVersion)
            };
        }

        private static ProgrammingStatus GetCoolvertFileMatchStatus(int fileTarget, int fileDriveTypeIndex, int driveHardwareId, int driveRatingCode, int driveVoltageIndex)
        {
            // GetC2DriveType maps a file drive type of 255 to index 15, which is what marks a
            // Coolvert file.
            const int CoolvertDriveType = 15; // Maps to 255 in the file drive type
            const int CoolvertHardwareRev1 = 3;
            const int CoolvertHardwareRev2 = 10;

            if (!(fileDriveTypeIndex == CoolvertDriveType))
                return ProgrammingStatus.Success;

            ProgrammingStatus status;

            // Hardware ID 3 is checked against the file target, voltage and rating; hardware ID 10
            // needs file target 3; any other hardware ID is a mismatch.
            if (driveHardwareId == CoolvertHardwareRev1)
                status = CheckOldHardware(fileTarget, driveRatingCode, driveVoltageIndex);
            else if (driveHardwareId == CoolvertHardwareRev2)
                status = fileTarget == 3 ? ProgrammingStatus.Success : ProgrammingStatus.CoolvertWrongDriveHardware;
            else
                status = ProgrammingStatus.FileAndDeviceDoNotMatch;

            return status;
        }

        private static ProgrammingStatus CheckOldHardware(int fileTarget, int driveRatingCode, int driveVoltageIndex)
        {
            // Target 1 needs voltage index 4. Target 2 needs voltage index 2 and a rating code
            // from 8772 to 8775 inclusive. Any other target is refused.
            bool driveVoltageMatched = driveVoltageIndex == 4;
            bool driveVoltageMatched2 = driveVoltageIndex == 2;
            bool driveRatingMatched2 = driveRatingCode is >= 8772 and <= 8775;

            return fileTarget switch
            {
                1 => driveVoltageMatched ? ProgrammingStatus.Success : ProgrammingStatus.FileAndDeviceDoNotMatch,
                2 => driveVoltageMatched2 && driveRatingMatched2 ? ProgrammingStatus.Success : ProgrammingStatus.FileAndDeviceDoNotMatch,
                _ => ProgrammingStatus.FileAndDeviceDoNotMatch
            };
        }

        internal override bool IsDriveTypeIncorrectForRules(int driveIdCode)
        {
            // Only ID codes whose top nibble is 1 or 2 are handled; for example, 0x3xxx returns
            // true and the update is refused.
            return (driveIdCode & 0xF000) != 0x1000 && !((driveIdCode & 0xF000) == 0x2000);
        }
    }
}

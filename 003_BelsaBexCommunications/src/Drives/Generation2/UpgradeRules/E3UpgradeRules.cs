/*
 * Decides whether an IO or power firmware file may be programmed into an E3 or Compact2 drive, and
 * returns a ProgrammingStatus. Each of the four entry points first refuses unsupported id codes.
 * It then calls IsDriveIoMatchFile or IsDrivePowerMatchFile, and only if those find no mismatch
 * does it return the base CheckSerialNumber status. Both match methods split the id code with
 * GetInfoFromDriveIdCode, apply branding rules through CheckBranding, and then compare processor,
 * device, hardware or target fields. When branding reports a customer conversion, the final target
 * and version check is skipped; otherwise CheckMinMaxVersionAndTarget applies the file's target
 * and version bounds, honouring IgnoreMinAndMaxFirmwares.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation2;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;

namespace BelsaBex.Communications.Drives.Generation2.UpgradeRules
{
    internal sealed class E3UpgradeRules : Gen2UpgradeRules
    {
        /// <summary>
        /// Target value for an ordinary file. CheckMinMaxVersionAndTarget refuses any other target,
        /// except that power files may also carry FileTargetDriveIp66S4.
        /// </summary>
        private const int FileTargetDrive = 1;
        private const int FileTargetDriveIp66S4 = 2; // This file only applies to Ip66 120V Single Phase 2HP or This file only applies to Ip66 240V Single Phase 3HP

        // A 'do not modify this drive' flag is evaluated in the DoPreProgrammingCheck call
        internal override ProgrammingStatus IsDriveAndFileMatchedIo(DriveUpdateMode updateMode, 
                                                                    IoFileContents ioFile, 
                                                                    DriveInformation driveInformation,
                                                                    bool isBleDrive,
                                                                    DeviceId deviceId = DeviceId.Unknown)
        {
            // The expected processor and device are derived from the id code and the BLE flag, and
            // later compared with the file's fields. For example, a non-BLE Compact2 id whose
            // upper byte is 0x2B expects E3PlusControl on STM32G0B1. The same drive with
            // isBleDrive true expects Compact2E3BleControl on STM32F072RBT6, because the BLE test
            // comes first.
            Gen2ProcessorType processorId;
            DeviceId currentDevice;
            if (Gen2DriveMaster.IsCompact2Drive(driveInformation.IdCode))
            {
                bool isCompact2Ip55 = (driveInformation.IdCode & 0xFF00) == 0x2A00;
                bool isCompact2Ip66 = (driveInformation.IdCode & 0xFF00) == 0x2B00;

                processorId = Gen2ProcessorType.STM32F072RBT6;
                if (isBleDrive)
                {
                    currentDevice = DeviceId.Compact2E3BleControl; // This is only for the E3 Ble Drive
                }
                else if ((isCompact2Ip55 || isCompact2Ip66))
                {
                    currentDevice = DeviceId.E3PlusControl; // This is for a V2 (E3+) drive
                    processorId = Gen2ProcessorType.STM32G0B1;
                }
                else
                {
                    currentDevice = DeviceId.Compact2E3Control;
                }
            }
            else
            {
                processorId = Gen2ProcessorType.STM32F072RBT6;
                currentDevice = DeviceId.E3Control; // E3 Standard Type
            }
            // This runs after the device derivation, but that derivation only reads the id code,
            // so a refused code still ends here with UpdatingDeviceNotSupported.
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            if (IsDriveIoMatchFile(ioFile,
                                   driveInformation.IdCode,
                                   driveInformation.IoFirmwareVersion,
                                   processorId,
                                   currentDevice,
                                   out ProgrammingStatus progStatus))
            {
                return progStatus;
            }

            CheckSerialNumber(ioFile.SerialMainPart, 
                              ioFile.SerialSubPart, 
                              driveInformation.SerialNumber,
                              out progStatus);
            return progStatus;
        }

        /// <summary>
        /// Record path: processor type and device id are taken straight from the IO boot id record
        /// instead of being derived from the id code.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedIoProg1(DriveUpdateMode updateMode,
                                                                         IoFileContents ioFile,
                                                                         Gen2BootIdRecordIoReceive ioRecord)
        {
            if (IsDriveTypeIncorrectForRules(ioRecord.DriveType))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            if (IsDriveIoMatchFile(ioFile,
                                   ioRecord.DriveType,
                                   ioRecord.SoftwareVersion,
                                   ioRecord.ProcessorTypeEnum,
                                   ioRecord.DeviceIdEnum,
                                   out ProgrammingStatus progStatus))
            {
                return progStatus;
            }

            CheckSerialNumber(ioFile.SerialMainPart, 
                              ioFile.SerialSubPart, 
                              ioRecord.MainSerial,
                              ioRecord.SubSerial,
                              out progStatus);
            return progStatus;
        }       

        /// <summary>
        /// Power check for a running drive. The hardware id is supplied by the caller, and the
        /// rating code provides the drive size.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedPower(DriveUpdateMode updateMode,
                                                                       PowerFileContents powerFile,
                                                                       DriveInformation driveInformation,
                                                                       int driveHardwareId)
        {
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            if (IsDrivePowerMatchFile(powerFile,
                                      driveInformation.IdCode,
                                      driveInformation.PsFirmwareVersion,
                                      driveHardwareId,
                                      driveInformation.RatingCode,
                                      out ProgrammingStatus progStatus))
            {
                return progStatus;
            }

            CheckSerialNumber(powerFile.SerialMainPart, 
                              powerFile.SerialSubPart, 
                              driveInformation.SerialNumber,
                              out progStatus);
            return progStatus;
        }

        /// <summary>
        /// Same as IsDriveAndFileMatchedPower, but drive type, firmware version, PCB hardware id
        /// and rating info come from the power boot id record.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedPowerProg2(DriveUpdateMode updateMode,
                                                                            PowerFileContents powerFile,
                                                                            Gen2BootIdRecordPowerReceive powerRecord)
        {
            if (IsDriveTypeIncorrectForRules(powerRecord.DriveType))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            if (IsDrivePowerMatchFile(powerFile,
                                      powerRecord.DriveType,
                                      powerRecord.FirmwareVersion,
                                      powerRecord.PcbHardwareId,
                                      powerRecord.DriveRatingInfo,
                                      out ProgrammingStatus progStatus))
            {
                return progStatus;
            }

            CheckSerialNumber(powerFile.SerialMainPart, 
                              powerFile.SerialSubPart, 
                              powerRecord.MainSerial,
                              powerRecord.SubSerial,
                              out progStatus);
            return progStatus;
        }

        /// <summary>
        /// Returns true with a mismatch status, or false when the file fits. The order is branding,
        /// processor type, device id, then target and versions. If branding found a customer
        /// conversion, the &amp;&amp; short-circuits, CheckMinMaxVersionAndTarget is never called,
        /// and progStatus keeps the Success set by CheckBranding.
        /// </summary>
        private bool IsDriveIoMatchFile(IoFileContents ioFile,
                                        int driveType,
                                        decimal currentIoFirmwareVersion, 
                                        Gen2ProcessorType processorId,
                                        DeviceId deviceId,
                                        out ProgrammingStatus progStatus)
        {
            GetInfoFromDriveIdCode(driveType, out int driveTypeIndex, out int oemNumber, out bool isC2);

            if (CheckBranding(ioFile.FileDriveType,
                              ioFile.OemLabel, 
                              isC2, 
                              driveTypeIndex, 
                              oemNumber, 
                              out progStatus, 
                              out bool isConvertingCustomer))
            {
                return true;
            }
            // The processor check comes before the device check, so a file for another processor
            // reports FileAndDeviceDoNotMatch even when its device id would also differ.
            if (processorId != IntToProcessorType(ioFile.ProcessorType))
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }
            if (deviceId != IntToDeviceId(ioFile.DeviceId))
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }

            return !isConvertingCustomer && CheckMinMaxVersionAndTarget(false,
                                                                        ioFile.FileTargetDevice,
                                                                        ioFile.FileMinVersion,
                                                                        ioFile.FileMaxVersion,
                                                                        currentIoFirmwareVersion,
                                                                        out progStatus);
        }

        /// <summary>
        /// Returns true with the first mismatch. The order is branding, IP66 S4 target pairing,
        /// hardware id, then target and version bounds; the last step is skipped during a customer
        /// conversion.
        /// </summary>
        private bool IsDrivePowerMatchFile(PowerFileContents powerFile,
                                           int driveType,
                                           decimal currentPowerFirmwareVersion, 
                                           int hardwareId,
                                           int driveSizeRating,
                                           out ProgrammingStatus progStatus)
        {
            GetInfoFromDriveIdCode(driveType, out int driveTypeIndex, out int oemNumber, out bool isC2);

            if (CheckBranding(powerFile.DriveType,
                              powerFile.OemLabel, 
                              isC2, 
                              driveTypeIndex, 
                              oemNumber, 
                              out progStatus, 
                              out bool isConvertingCustomer))
            {
                return true;
            }

            // Size is the top nibble of the rating info; for example, 0x4123 gives 4, which is the
            // size the IP66 S4 test requires.
            int driveSize = (driveSizeRating & 0xF000) >> 12;
            if (CheckIfDriveAndFirmwareAreIp66S4(powerFile.Target,
                                                 driveSize,
                                                 hardwareId,
                                                 out progStatus))
            {
                return true;
            }
            // A file built for a lower hardware id than the drive reports is refused, while an
            // equal or higher one passes; for example, file 5 on drive 3 passes. A drive value of
            // 0xFFFF skips this test.
            if (powerFile.HardwareId < hardwareId && hardwareId != 0xFFFF)
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }

            return !isConvertingCustomer && CheckMinMaxVersionAndTarget(true,
                                                                        powerFile.Target,
                                                                        powerFile.FileMinVersion,
                                                                        powerFile.FileMaxVersion,
                                                                        currentPowerFirmwareVersion,
                                                                        out progStatus);
        }

        /// <summary>
        /// Splits an id code in one of two ways. For Compact2 codes, or any whose upper byte is
        /// 0x28 to 0x2B, the type index is the whole upper part and the OEM number is the low byte,
        /// so 0x2A05 gives 0x2A and 5. Otherwise both values are bits 8 to 11, so 0x0702 gives 7
        /// and 7. isC2 carries only the IsCompact2Drive result, so CheckBranding chooses the
        /// Compact2 rules from that alone.
        /// </summary>
        private static void GetInfoFromDriveIdCode(int driveIdCode, 
                                                   out int driveTypeIndex,
                                                   out int oemNumber,
                                                   out bool isC2)
        {
            isC2 = Gen2DriveMaster.IsCompact2Drive(driveIdCode);
            bool isCompact2 = isC2;
            switch (driveIdCode & 0xFF00)
            {
                case 0x2800:
                case 0x2900:
                case 0x2A00:
                case 0x2B00:
                    isCompact2 = true;
                    break;
            }
            if (isCompact2)
            {
                driveTypeIndex = driveIdCode >> 8;
                oemNumber = driveIdCode & 0x00FF;
                return;
            }
            driveTypeIndex = (driveIdCode >> 8) & 0x000F;
            oemNumber = driveTypeIndex;
        }

        /// <summary>
        /// Returns true when branding alone decides a refusal. Compact2 drives go to
        /// HandleCompact2, and other drives whose type differs from the file's go to
        /// HandleTypeMisMatch. Equal types pass with Success. Only those helpers can set
        /// isConvertingCustomer to true.
        /// </summary>
        private bool CheckBranding(int fileDriveType,
                                   string? fileOem, 
                                   bool isC2,
                                   int driveTypeIndex,
                                   int oemNumber,
                                   out ProgrammingStatus progStatus,
                                   out bool isConvertingCustomer)
        {
            isConvertingCustomer = false;
            bool returnReason = false;
            if (isC2)
            {
                returnReason = HandleCompact2(fileDriveType,
                                              fileOem,
                                              driveTypeIndex,
                                              oemNumber,
                                              out progStatus,
                                              ref isConvertingCustomer);
            }
            else if (driveTypeIndex != fileDriveType) // If file type doesn't match drive type
            {
                returnReason = HandleTypeMisMatch(fileDriveType, 
                                                  driveTypeIndex, 
                                                  out progStatus,
                                                  ref isConvertingCustomer);
            }
            else // branding match
            {
                progStatus = ProgrammingStatus.Success;
            }
            return returnReason;
        }

        /// <summary>
        /// Handles a type mismatch on a non-Compact2 drive. A file whose low nibble marks it as E3
        /// Plus is refused outright. With branding conversion allowed, the move must pass
        /// CheckIfWeCanChangeBrand and is flagged as a customer conversion. Without it, only the
        /// 0x0D and 0 pairing accepted by CanConvertCustomer passes, and isConvertingCustomer stays
        /// false, so version checks still run.
        /// </summary>
        private bool HandleTypeMisMatch(int fileDriveType,
                                        int driveTypeIndex,
                                        out ProgrammingStatus progStatus,
                                        ref bool isConvertingCustomer)
        {
            if (IsE3Plus(fileDriveType))
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }
            if (IsBrandingConversionAllowed)
            {
                if (CheckIfWeCanChangeBrand(fileDriveType,
                                            driveTypeIndex,
                                            out progStatus,
                                            out isConvertingCustomer))
                {
                    return true;
                }
            }
            else // Doing a download, need to see if standard drive can convert
            {
                if (!CanConvertCustomer(driveTypeIndex, fileDriveType))
                {
                    progStatus = ProgrammingStatus.BrandingMisMatch;
                    return true;
                }
            }
            progStatus = ProgrammingStatus.Success;
            return false;
        }

        /// <summary>
        /// Refuses a file type whose bits 4 to 7 equal 1, then requires the two type indexes to
        /// have the same parity; for example, drive 2 to file 4 passes but drive 2 to file 5 fails.
        /// Type 0x0D is the exception and may move only to or from an even type, so drive 0x0D to
        /// file 4 passes while drive 0x0D to file 3 fails. Passing sets isConvertingCustomer.
        /// </summary>
        private static bool CheckIfWeCanChangeBrand(int fileDriveType,
                                                    int driveTypeIndex,
                                                    out ProgrammingStatus progStatus,
                                                    out bool isConvertingCustomer)
        {
            isConvertingCustomer = false;
            // Conversion of a standard drive can only go to a customer
            if ((fileDriveType & 0xF0) == 0x10)
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch; // Standard is A0 to M0
                return true;
            }
            // check if we are going between single and three ph. We can not 
            if (driveTypeIndex != 0x0D && fileDriveType != 0x0D) // 0x0D is special IP66 drive that can go between single and three ph. 
            {
                if (driveTypeIndex % 2 == 0 && fileDriveType % 2 != 0 ||
                    driveTypeIndex % 2 != 0 && fileDriveType % 2 == 0) // if file or drive is 3ph and the other is single
                {
                    progStatus = ProgrammingStatus.DriveAndFilePhaseMisMatch;
                    return true;
                }
            }
            else // From/To 0x0D, can only go from/to 0x0D and 1Ph or 3Ph
            {
                if (driveTypeIndex == 0x0D && fileDriveType % 2 != 0)
                {
                    progStatus = ProgrammingStatus.DriveAndFilePhaseMisMatch;
                    return true;
                }
                if (fileDriveType == 0x0D && driveTypeIndex % 2 != 0)
                {
                    progStatus = ProgrammingStatus.DriveAndFilePhaseMisMatch;
                    return true;
                }
            }
            progStatus = ProgrammingStatus.Success;
            isConvertingCustomer = true;
            return false;
        }

        /// <summary>
        /// Compact2 rules. First, bits 4 to 7 of the two type values must match; 0x28 and 0x2A
        /// share 0x20 and continue. If either type is E3 Plus the two must be identical, so a 0x2A
        /// drive refuses a 0x28 file. Finally, the badge id read from the file's OEM label must
        /// equal the drive's OEM byte. When branding conversion is allowed, a difference marks a
        /// customer conversion instead of returning BrandingMisMatch.
        /// </summary>
        private bool HandleCompact2(int fileDriveType,
                                    string? fileOem,
                                    int driveTypeIndex,
                                    int oemNumber,
                                    out ProgrammingStatus progStatus,
                                    ref bool isConvertingCustomer)
        {
            if ((fileDriveType & 0xF0) != (driveTypeIndex & 0xF0))
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }
            if (IsE3Plus(fileDriveType) || IsE3Plus(driveTypeIndex)) // You can only go Ggeneral <--> Ggeneral or 1Ph <--> 1Ph or 3Ph <--> 3Ph
            {
                if (driveTypeIndex != fileDriveType)
                {
                    progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                    return true;
                }
            }
            if (GetC2BadgeId(fileOem) != oemNumber)
            {
                if (IsBrandingConversionAllowed)
                {
                    isConvertingCustomer = true;
                }
                else
                {
                    progStatus = ProgrammingStatus.BrandingMisMatch;
                    return true;
                }
            }
            progStatus = ProgrammingStatus.Success;
            return false;
        }

        /// <summary>
        /// True when the low nibble is 10 or 11, as in 0x2A or 0x0B; 0x28 gives 8 and is false.
        /// </summary>
        private bool IsE3Plus(int index)
        {
            int typeAndSizeIndex = index & 0x0F;
            return typeAndSizeIndex is >= 10 and <= 11;
        }

        /// <summary>
        /// Checks the target first: only FileTargetDrive passes, plus FileTargetDriveIp66S4 for
        /// power files. Then, unless IgnoreMinAndMaxFirmwares is set, the current version must not
        /// be below the file minimum or above GetMaxFileVersion of the file maximum. A bound of 0
        /// disables that side. Returns true with the failing status.
        /// </summary>
        private bool CheckMinMaxVersionAndTarget(bool isPowerFile,
                                                 int fileTargetDevice,
                                                 decimal fileMinVersion,
                                                 decimal fileMaxVersion,
                                                 decimal currentIoFirmwareVersion,
                                                 out ProgrammingStatus progStatus)
        {
            if (fileTargetDevice != FileTargetDrive)
            {
                if (isPowerFile && fileTargetDevice == FileTargetDriveIp66S4)
                {
                    // Special target file. As all go to control so just let it by
                }
                else
                {
                    progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                    return true;
                }
            }
            if (IgnoreMinAndMaxFirmwares)
            {
                progStatus = ProgrammingStatus.Success;
                return false;
            }
            if (currentIoFirmwareVersion < fileMinVersion && fileMinVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsBelowFileMinimumVersion;
                return true;
            }

            decimal fileMaxVersion1 = GetMaxFileVersion(fileMaxVersion);
            if (currentIoFirmwareVersion > fileMaxVersion1 && fileMaxVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsAboveFileMaximumVersion;
                return true;
            }

            progStatus = ProgrammingStatus.Success;
            return false; // assume everything else checks out
        }

        /// <summary>
        /// With MustFileAndDriveMatchExactly set, no conversion is allowed. Otherwise only drive
        /// type 0x0D with file type 0, or drive type 0 with file type 0x0D, may proceed.
        /// </summary>
        private bool CanConvertCustomer(int driveType, int firmwareType)
        {
            if (MustFileAndDriveMatchExactly)
            {
                return false;
            }
            return driveType == 0x0D && firmwareType == 0 ||
                   driveType == 0 && firmwareType == 0x0D; // standard and customer, like an A1 E3 and R1 Micro
        }

        /// <summary>
        /// Marks a drive as IP66 S4 when hardwareId is even and above 5 and the size is 4, as with
        /// id 6 on size 4; id 7, or size 3, does not qualify. A standard-target file is refused on
        /// such a drive, and an S4-target file is refused on any other drive. Other targets pass
        /// here and are judged later. Returns true when progStatus is not Success.
        /// </summary>
        private bool CheckIfDriveAndFirmwareAreIp66S4(int fileTarget, int driveSize, int hardwareId, out ProgrammingStatus progStatus)
        {
            bool isOddNumber = hardwareId % 2 == 0;
            bool isHardwareRatingAboveThreshold = hardwareId > 5;
            bool isFourHpDrive = driveSize == 4;
            bool isIP66S4 = isOddNumber && isHardwareRatingAboveThreshold && isFourHpDrive;

            switch (fileTarget)
            {
                case FileTargetDrive:
                    progStatus = isIP66S4 ? ProgrammingStatus.FileAndDeviceDoNotMatch : ProgrammingStatus.Success;
                    break;
                case FileTargetDriveIp66S4:
                    progStatus = isIP66S4 ? ProgrammingStatus.Success : ProgrammingStatus.FileAndDeviceDoNotMatch;;
                    break;
                default:
                    progStatus = ProgrammingStatus.Success;
                    break;
            }

            return progStatus != ProgrammingStatus.Success;
        }

        /// <summary>
        /// Refuses id codes whose top nibble is 1 or above 2, and those whose top nibble is 0 with
        /// a low nibble of 0 or 1. For example, 0x0302 passes, 0x0300 fails the second test, and
        /// 0x1A05 fails the first. 0x2A00 passes because it masks to 0x2000, which is not below 2.
        /// </summary>
        internal override bool IsDriveTypeIncorrectForRules(int driveIdCode)
        {
            if ((driveIdCode & 0xF000) == 0x1000)
            {
                return true;
            }
            if ((driveIdCode & 0xF00F) < 0x0002)
            {
                return true;
            }
            return (driveIdCode & 0xF000) > 0x2000;
        }
    }
}

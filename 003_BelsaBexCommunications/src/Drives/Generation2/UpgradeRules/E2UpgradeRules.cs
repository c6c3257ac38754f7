/*
 * Decides whether an IO or power firmware file may be programmed into a drive accepted by these
 * rules, and returns a ProgrammingStatus. There are four entry points, covering IO and power
 * files. Each comes in one form that reads DriveInformation and another that reads a boot id
 * record received from the drive. Every entry point first refuses id codes outside the accepted
 * set, and refuses drives whose rating code top nibble is 4 or more (the IO record path instead
 * refuses a device id of E3Control). It then unpacks type, size, voltage and phase fields and
 * hands them to IsDriveIoMatchFile or IsDrivePowerMatchFile. Only when those find no mismatch does
 * control reach the base CheckSerialNumber, whose status is returned.
 */
using System;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;

namespace BelsaBex.Communications.Drives.Generation2.UpgradeRules
{
    internal sealed class E2UpgradeRules : Gen2UpgradeRules
    {
        // A 'do not modify this drive' flag is evaluated in the DoPreProgrammingCheck call
        internal override ProgrammingStatus IsDriveAndFileMatchedIo(DriveUpdateMode updateMode, 
                                                                    IoFileContents ioFile, 
                                                                    Discovery.DriveInformation driveInformation,
                                                                    bool isBleDrive,
                                                                    DeviceId deviceId = DeviceId.Unknown)
        {
            // Runs before anything else, so a refused id code returns UpdatingDeviceNotSupported
            // without any other driveInformation field being read.
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            // Bits 8 to 11 of the id code form the type index that is compared with the file's
            // drive type. For example, 0x0701 >> 8 is 0x07, and masking gives 7.
            int driveTypeIndex      = (driveInformation.IdCode >> 8) & 0x000F;
            // The top nibble of the rating code is the drive size. A value of 0x4000 or above,
            // such as rating 0x4310, is refused just below.
            bool isEdgeDrive        = (driveInformation.RatingCode & 0xF000) >= 0x4000;
            DeviceId currentDevice  = (DeviceId)(isEdgeDrive ? 3 : 2); // Control and Control edge
        
            if (isEdgeDrive)
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            ProgrammingStatus progStatus;
            // A true result means a mismatch status was decided, and it is returned as is. A false
            // result leaves progStatus as Success, and the serial number check then decides the
            // final result.
            if (IsDriveIoMatchFile(ioFile,
                                   driveInformation.IoFirmwareVersion,
                                   driveTypeIndex,
                                   currentDevice,
                                   out progStatus))
            {
                return progStatus;
            }

            // Reached only when type, device and version checks all pass. The serial comparison's
            // status is the method's result.
            CheckSerialNumber(ioFile.SerialMainPart, 
                              ioFile.SerialSubPart, 
                              driveInformation.SerialNumber,
                              out progStatus);
            return progStatus;
        }

        /// <summary>
        /// Same checks as IsDriveAndFileMatchedIo, but every value comes from the IO boot id
        /// record, so the device id is the record's own rather than one derived from a rating code.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedIoProg1(DriveUpdateMode updateMode,
                                                                         IoFileContents ioFile,
                                                                         Gen2BootIdRecordIoReceive ioRecord)
        {
            if (IsDriveTypeIncorrectForRules(ioRecord.DriveType))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            int driveTypeIndex      = (ioRecord.DriveType >> 8) & 0x000F;
            // A record reporting DeviceId.E3Control is refused here, in place of the rating code
            // test used by the DriveInformation path.
            bool driveIsEdge        = ioRecord.DeviceIdEnum == DeviceId.E3Control;

            if (driveIsEdge)
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            ProgrammingStatus progStatus;
            if (IsDriveIoMatchFile(ioFile,
                                   ioRecord.SoftwareVersion,
                                   driveTypeIndex,
                                   ioRecord.DeviceIdEnum,
                                   out progStatus))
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
        /// Checks a power file against a running drive. Size, voltage index and phase come from
        /// RatingCode bits, and the power rating is compared in whatever unit the drive reports.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedPower(DriveUpdateMode updateMode,
                                                                       PowerFileContents powerFile,
                                                                       Discovery.DriveInformation driveInformation,
                                                                       int driveHardwareId)
        {
            if (IsDriveTypeIncorrectForRules(driveInformation.IdCode))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }
            if (((driveInformation.RatingCode & 0xF000) >= 0x4000))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            int driveTypeIndex      = (driveInformation.IdCode >> 8) & 0x000F;
            // Example: RatingCode 0x2340 gives size 2 and voltage index 3, and because bit 0x0040
            // is set it gives single phase.
            int driveSize           = (driveInformation.RatingCode & 0xF000) >> 12;
            int drivePhases         = IsSinglePhase(driveInformation.RatingCode) ? 1 : 3;
            int driveVoltageIndex   = (driveInformation.RatingCode & 0x0F00) >> 8;

            bool driveIsKw          = driveInformation.PowerUnit == PowerUnit.Kw;
            // Converts the file's nominal voltage to the same index scale as the drive's voltage
            // bits. The power unit affects the result only for a 400 V file.
            int fileVoltageIndex    = GetVoltageIndexFromVoltageWhenDriveInNormalOperationMode(powerFile.Voltage, driveIsKw);
            decimal driveRating     = driveInformation.PowerRating;

            ProgrammingStatus progStatus;
            if (IsDrivePowerMatchFile(powerFile, 
                                      driveInformation.PowerUnit,
                                      driveRating,
                                      driveInformation.PsFirmwareVersion,
                                      driveTypeIndex,
                                      driveSize,
                                      fileVoltageIndex,
                                      driveVoltageIndex,
                                      drivePhases,
                                      out progStatus))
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
        /// Bit 6 (0x0040) of a rating code set means single phase. Callers map that to 1 phase and
        /// anything else to 3.
        /// </summary>
        private bool IsSinglePhase(int ratingCode)
        {
            return (ratingCode & 0x0040) == 0x0040;
        }

        /// <summary>
        /// Power check driven by the power boot id record. Unlike the DriveInformation path, it
        /// takes a hardware id from the low nibble of the rating info, maps the file voltage with
        /// GetVoltageIndexFromVoltage, and always compares the rating in kW.
        /// </summary>
        internal override ProgrammingStatus IsDriveAndFileMatchedPowerProg2(DriveUpdateMode updateMode,
                                                                            PowerFileContents powerFile,
                                                                            Gen2BootIdRecordPowerReceive powerRecord)
        {
            if (IsDriveTypeIncorrectForRules(powerRecord.DriveType))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }
            if (((powerRecord.DriveRatingInfo & 0xF000) >= 0x4000))
            {
                return ProgrammingStatus.UpdatingDeviceNotSupported;
            }

            int driveTypeIndex      = (powerRecord.DriveType >> 8) & 0x000F;
            int driveSize           = (powerRecord.DriveRatingInfo & 0xF000) >> 12;
            int drivePhases         = IsSinglePhase(powerRecord.DriveRatingInfo) ? 1 : 3;
            int driveVoltageIndex   = (powerRecord.DriveRatingInfo & 0x0F00) >> 8;
            // Low nibble of the rating info, 0 to 15. It is used only as a table index when the
            // record's rating is replaced.
            int hardwareId          = powerRecord.DriveRatingInfo & 0x000F;
            int fileVoltageIndex    = GetVoltageIndexFromVoltage(powerFile.Voltage);

            decimal driveRating     = powerRecord.PowerRating;
            // When the record's rating is exactly 655.35, it is replaced by the table value for
            // this size and hardware id. For example, size 2 with hardware id 3 gives 4.00.
            if (IsRatingInDrive(driveRating))
            {
                driveRating = GetVssPowerRating(driveSize, hardwareId);
            }

            ProgrammingStatus progStatus;
            if (IsDrivePowerMatchFile(powerFile, 
                                      Enums.PowerUnit.Kw, 
                                      driveRating, // Always KW for E2
                                      powerRecord.FirmwareVersion,
                                      driveTypeIndex,
                                      driveSize,
                                      fileVoltageIndex,
                                      driveVoltageIndex,
                                      drivePhases,
                                      out progStatus))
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
        /// Decimal subtraction compares by value, so 655.35M and 655.350M both match, while any
        /// other rating does not.
        /// </summary>
        private static bool IsRatingInDrive(decimal drivePowerRating)
        {
            return Math.Abs(drivePowerRating - 655.35M) == 0;
        }

        /// <summary>
        /// Returns true when a mismatch was found and progStatus holds it, or false with Success
        /// when the file fits. Checks run in a fixed order and the first failure decides the
        /// status: type (skipped when branding conversion is allowed), device id, minimum version,
        /// then maximum version. A file minimum or maximum of 0 disables that bound.
        /// </summary>
        private bool IsDriveIoMatchFile(IoFileContents ioFile,
                                        decimal currentIoVersion, 
                                        int driveTypeIndex, 
                                        DeviceId deviceId,
                                        out ProgrammingStatus progStatus)
        {
            if (driveTypeIndex != ioFile.FileDriveType && !IsBrandingConversionAllowed)
            {
                progStatus = ProgrammingStatus.BrandingMisMatch;
                return true;
            }
            if (deviceId != IntToDeviceId(ioFile.DeviceId))
            {
                progStatus = ProgrammingStatus.FileAndDeviceDoNotMatch;
                return true;
            }
            if (currentIoVersion < ioFile.FileMinVersion && ioFile.FileMinVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsBelowFileMinimumVersion;
                return true;
            }

            // The upper bound uses GetMaxFileVersion's result, while the zero test still looks at
            // the raw file field.
            decimal fileMaxVersion = GetMaxFileVersion(ioFile.FileMaxVersion);
            if (currentIoVersion > fileMaxVersion && ioFile.FileMaxVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsAboveFileMaximumVersion;
                return true;
            }

            progStatus = ProgrammingStatus.Success;
            return false; // assume everything else checks out
        }

        /// <summary>
        /// Returns true with the first mismatch found, in the order type, size, voltage index,
        /// power rating, phases, minimum version, maximum version. Ratings must be exactly equal in
        /// the drive's unit, so a kW drive rated 0.75 fails against a file with PowerRatingKw 0.74.
        /// A unit that is neither Kw nor Hp skips the rating test entirely.
        /// </summary>
        private bool IsDrivePowerMatchFile(PowerFileContents powerFile,
                                           PowerUnit drivePowerUnit,
                                           decimal drivePowerRating,
                                           decimal driveCurrentFirmwareVersion,
                                           int driveTypeIndex,
                                           int driveSize,
                                           int fileVoltageIndex,
                                           int driveVoltageIndex,
                                           int drivePhases,
                                           out ProgrammingStatus progStatus)
        {
            if (driveTypeIndex != powerFile.DriveType && !IsBrandingConversionAllowed)
            {
                progStatus = ProgrammingStatus.BrandingMisMatch;
                return true;
            }
            if (powerFile.Size != driveSize)
            {
                progStatus = ProgrammingStatus.DriveAndFileSizeMisMatch;
                return true;
            }
            if (fileVoltageIndex != driveVoltageIndex)
            {
                progStatus = ProgrammingStatus.DriveAndFileVoltageMisMatch;
                return true;
            }
            if (drivePowerUnit == PowerUnit.Kw && Math.Abs(drivePowerRating - powerFile.PowerRatingKw) > 0)
            {
                progStatus = ProgrammingStatus.DriveAndFilePowerMisMatch;
                return true;
            }
            if (drivePowerUnit == PowerUnit.Hp && Math.Abs(drivePowerRating - powerFile.PowerRatingHp) > 0)
            {
                progStatus = ProgrammingStatus.DriveAndFilePowerMisMatch;
                return true;
            }
            if (drivePhases != powerFile.Phases)
            {
                progStatus = ProgrammingStatus.DriveAndFilePhaseMisMatch;
                return true;
            }
            if (driveCurrentFirmwareVersion < powerFile.FileMinVersion && powerFile.FileMinVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsBelowFileMinimumVersion;
                return true;
            }

            decimal fileMaxVersion = GetMaxFileVersion(powerFile.FileMaxVersion);
            if (driveCurrentFirmwareVersion > fileMaxVersion && powerFile.FileMaxVersion != 0)
            {
                progStatus = ProgrammingStatus.DeviceVersionIsAboveFileMaximumVersion;
                return true;
            }

            progStatus = ProgrammingStatus.Success;
            return false; // assume everything else checks out
        }

        /// <summary>
        /// Looks up a rating by size and index. Size 2 reads the six-entry table and size 1 the
        /// eight-entry table. Any other size, or an index past the table end, yields 0.0; for
        /// example, size 2 with index 7 gives 0.0. The caller masks the index to 0..15, so it is
        /// never negative.
        /// </summary>
        private decimal GetVssPowerRating(int size, int index)
        {
            decimal[] SinglePhaseRatings = { 0.25M, 0.37M, 0.55M, 0.75M, 1.50M, 0.37M, 0.75M, 1.50M };
            decimal[] ThreePhaseRatings  = { 2.20M, 2.20M, 3.00M, 4.00M, 5.50M, 7.50M};

            decimal rating = 0.0M;
            if (size == 2)
            {
                if (index < ThreePhaseRatings.Length)
                {
                    rating = ThreePhaseRatings[index];
                }
            }
            else if (size == 1)
            {
                if (index < SinglePhaseRatings.Length)
                {
                    rating = SinglePhaseRatings[index];
                }
            }
            return rating;
        }

        /// <summary>
        /// Maps a nominal file voltage to a voltage index. Unlisted voltages give 0, which then
        /// matches only a drive whose voltage bits are 0.
        /// </summary>
        internal int GetVoltageIndexFromVoltageWhenDriveInNormalOperationMode(int voltage, bool isKw)
        {
            int fileVoltageIndex; 
            switch (voltage)
            {
                case 110:
                    fileVoltageIndex = 1;
                    break;
                case 230:
                    fileVoltageIndex = 2;
                    break;
                // 400 V maps to 3 for a kW drive, but to 4 (the same as 460 V) for any other unit.
                case 400:
                    // PowerKw - You have to use the power display - 0 = kw, 1 = hp
                    if (isKw)
                    {
                        fileVoltageIndex = 3;
                    }
                    else
                    {
                        fileVoltageIndex = 4;
                    }
                    break;
                case 460:
                    fileVoltageIndex = 4;
                    break;
                case 525:
                    fileVoltageIndex = 5;
                    break;
                case 575:
                    fileVoltageIndex = 6;
                    break;
                case 600:
                    fileVoltageIndex = 6;
                    break;
                default:
                    fileVoltageIndex = 0;
                    break;
            }
            return fileVoltageIndex;
        }

        /// <summary>
        /// Accepts only id codes whose top nibble is 0 and whose low nibble is 0 or 1. For example,
        /// 0x0301 masks to 0x0001 and passes, while 0x0302 and 0x1301 mask to 2 or more and are
        /// refused.
        /// </summary>
        internal override bool IsDriveTypeIncorrectForRules(int driveIdCode)
        {
            return (driveIdCode & 0xF00F) >= 0x0002;
        }
    }
}

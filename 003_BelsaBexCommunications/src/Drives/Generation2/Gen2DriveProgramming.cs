/*
 * Runs firmware updates on second-generation drives over an Optibus connection, and searches
 * folders for firmware files that suit a given drive. UpdateDriveFirmware rejects unsupported
 * links, loads the IO and power-stage files, and checks the network and the drive's status. It
 * then switches a drive in normal mode into programming mode. It streams each file's programming
 * messages with per-message retries and finally resets the drive.
 * CheckFolderForCompatibleFirmwareFiles opens every candidate file and runs it through the same
 * drive/file match rules as the update. Both paths share one ProgressModel per run and pick a
 * Gen2UpgradeRules subclass from the concrete drive type.
 */
using System;
using System.IO;
using System.Linq;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation2.UpgradeRules;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.Power;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.Option.Generation_2;
using System.Threading.Tasks;
using System.Threading;
using BelsaBex.Communications.DataContainers.StatusData;

namespace BelsaBex.Communications.Drives.Generation2
{
    internal class Gen2DriveProgramming
    {
        #region Properties

        /// <summary>
        /// Number of failed attempts allowed for a single programming message before
        /// SendProgrammingMessagesAsync gives up with CannotFindDevice.
        /// </summary>
        private const int MaxRetryCount = 5;

        private CommsConnection CommsConnection { get; }

        private Gen2DriveMaster Drive { get; }

        #endregion

        #region Program drive

        /// <summary>
        /// Static, so one setting is shared by every instance; when true, DoesDriveAndFileMatch
        /// enables branding conversion on the rules object before any file check.
        /// </summary>
        internal static bool CanChangeBrand { get; set; }

        internal Gen2DriveProgramming(CommsConnection commsConnection,
            Gen2DriveMaster drive)
        {
            CommsConnection = commsConnection ?? throw new ArgumentNullException(nameof(commsConnection));
            Drive = drive;
        }

        /// <summary>
        /// Steps run in a fixed order: link checks, update-mode check, file loading, network check,
        /// then the normal-mode preparation that puts the drive into programming mode, then IO and
        /// power programming, then reset. Any failing check throws before the drive's mode changes.
        /// A drive already in Prog2 skips the IO stage, even if an IO file was given.
        /// </summary>
        internal async Task UpdateDriveFirmware(IProgress<ProgressModel> progress, int driveAddress,
            DriveUpdateMode updateMode, DriveInformation driveInformation,
            string ioFirmwareFilePath, string powerStageFilePath, bool keepCurrentSettings,
            NewDriveInformation newDriveInformation, CancellationToken token)
        {
            // A non-null newDriveInformation marks a new drive; that skips the per-stage file
            // checks against the drive's records, and its values can be written into the
            // power-stage messages.
            var isNewDrive = newDriveInformation != null;

            BlockUpdatedOverEthernet();

            // Only an OptistickSmart over BLE is asked whether it supports drive updates; other
            // BLE device types go straight on.
            if (CommsConnection.Settings.IsBle || CommsConnection.Settings.IsBleDongle)
            {
                if (CommsConnection.Settings.Address.BluetoothInfo.DeviceType == BluetoothLowEnergyDeviceType.OptistickSmart)
                {
                    await CheckOptistickSupportsUpdate(token).ConfigureAwait(false);
                }
            }

            CheckUpdateModeIsValid(updateMode);

            IoFileContents ioFile = null;

            // A path that is given but opens as the wrong kind of file throws, rather than being
            // ignored like an empty path.
            if (!string.IsNullOrWhiteSpace(ioFirmwareFilePath))
            {
                if (Drive.FileHelper.OpenGen2DriveFirmwareFiles(ioFirmwareFilePath) is IoFileContents f)
                {
                    ioFile = f;
                }
                else
                {
                    throw new InvalidOperationException("IO file is not correct");
                }
            }

            PowerFileContents powerFile = null;

            if (!string.IsNullOrWhiteSpace(powerStageFilePath))
            {
                if (Drive.FileHelper.OpenGen2DriveFirmwareFiles(powerStageFilePath) is PowerFileContents g)
                {
                    powerFile = g;
                }
                else
                {
                    throw new InvalidOperationException("Power file is not correct");
                }
            }

            // At least one of the two files is required; either one alone is enough.
            if ((ioFile == null) && (powerFile == null))
            {
                throw new InvalidOperationException("No firmware files available");
            }

            await CheckForDrivesInNetworkAsync(driveAddress, driveInformation.SerialNumber, token)
                .ConfigureAwait(false);

            var upgradeRules = GetUpgradeRules();

            // Only a drive in normal mode is checked and moved into programming mode here; a drive
            // already in a programming mode is programmed directly.
            if (driveInformation.Mode == DriveMode.Normal)
            {
                await PrepareDriveInNormalOperationForUpdate(driveAddress, updateMode, driveInformation, token, ioFile,
                    upgradeRules, powerFile).ConfigureAwait(false);
            }

            // Maximum is the total message count of both files, since one ProgressModel is shared
            // across both stages. For example, 300 IO messages plus 200 power messages give 500.
            var progressTotal = GetProgressTotal(ioFile, powerFile);

            // Each file present adds two stages, so an IO-only or power-only update has 2 stages
            // and a full update has 4.
            var numberOfStages = 0;
            if(ioFile != null)
            {
                numberOfStages += 2;
            }

            if(powerFile != null)
            {
                numberOfStages += 2;
            }

            var progressModel = new ProgressModel
            {
                Minimum = 0,
                Current = 0,
                Maximum = progressTotal,
                NumberOfStages = numberOfStages
            };

            progress?.Report(progressModel);

            if ((ioFile != null) && (driveInformation.Mode != DriveMode.Prog2))
            {
                await ProgramIo(progress, updateMode, keepCurrentSettings, token, isNewDrive, upgradeRules, ioFile,
                    progressModel).ConfigureAwait(false);

                progressModel.CurrentStage++;
                progress?.Report(progressModel);
            }

            // With both files, the one-second pause between the IO and power stages also raises
            // the stage count, giving three stage steps in a full update.
            if (ioFile != null && powerFile != null)
            {
                Thread.Sleep(1000);
                progressModel.CurrentStage++;
                progress?.Report(progressModel);
            }

            if (powerFile != null)
            {
                await ProgramDsp(progress, updateMode, driveInformation, newDriveInformation, token, isNewDrive,
                    upgradeRules, powerFile, progressModel).ConfigureAwait(false);

                progressModel.CurrentStage++;
                progress?.Report(progressModel);
            }

            Thread.Sleep(3000);
            // When settings are not kept, the reset is sent to address 1 instead of the drive's
            // current address.
            await Drive.Reset(keepCurrentSettings ? driveAddress : 1, token).ConfigureAwait(false);
        }

        /// <summary>
        /// PerformNormalModeChecks decides the programming mode from which files passed (Prog1,
        /// Prog2 or both), and only that mode is then requested from the drive.
        /// </summary>
        private async Task PrepareDriveInNormalOperationForUpdate(int driveAddress, DriveUpdateMode updateMode, DriveInformation driveInformation,
            CancellationToken token, IoFileContents ioFile, Gen2UpgradeRules upgradeRules,
            PowerFileContents powerFile)
        {
            var mode = await PerformNormalModeChecks(driveAddress, updateMode, driveInformation, token, ioFile, upgradeRules, powerFile)
                .ConfigureAwait(false);
            await SetDriveToProgammingMode(driveAddress, driveInformation.IdCode, mode, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Only a P2 drive accepts a mode other than Automatic; every other drive type throws
        /// InvalidUpdateMode for any other mode.
        /// </summary>
        private void CheckUpdateModeIsValid(DriveUpdateMode updateMode)
        {
            if (Drive is not Gen2DriveP2 && (updateMode != DriveUpdateMode.Automatic))
            {
                throw new ProgrammingException(ProgrammingStatus.InvalidUpdateMode);
            }
        }

        /// <summary>
        /// Sums the message counts of the files that are present; with neither file the result is
        /// 0.
        /// </summary>
        private static int GetProgressTotal(IoFileContents ioFile, PowerFileContents powerFile)
        {
            var progressTotal = 0;
            if (ioFile != null)
            {
                progressTotal += ioFile.ProgrammingMessages.Length;
            }

            if (powerFile != null)
            {
                progressTotal += powerFile.ProgrammingMessages.Length;
            }

            return progressTotal;
        }

        /// <summary>
        /// Only runs for an address above 1. It reads the drive at address 1; if that answers, the
        /// update is refused unless the target is the universal address and the drive at address 1
        /// has the same serial number. A NoResponseException from these reads lets the update go
        /// on.
        /// </summary>
        private async Task CheckForDrivesInNetworkAsync(int driveAddress, string serialNumber, CancellationToken token)
        {
            if (driveAddress > 1)
            {
                try
                {
                    var optidriveType = await Drive.ReadOptidriveType(1, token).ConfigureAwait(false);
                    if (driveAddress == LegacyOptidriveManager.UniversalAddress.SlaveId)
                    {
                        var driveInfo = await Drive.ReadDriveInformation(1, optidriveType, token)
                            .ConfigureAwait(false);
                        if (driveInfo.SerialNumber != serialNumber)
                        {
                            throw new ProgrammingException(ProgrammingStatus.DriveCannotBeUpdatedOnNetwork);
                        }
                    }
                    else
                    {
                        throw new ProgrammingException(ProgrammingStatus.DriveCannotBeUpdatedOnNetwork);
                    }
                }
                catch (NoResponseException)
                {
                    // ignored
                }
            }
        }

        /// <summary>
        /// Throws NotSupportedException when the underlying connection is an EthernetConnection;
        /// any other connection type returns.
        /// </summary>
        private void BlockUpdatedOverEthernet()
        {
            if ((!(CommsConnection.Connection is EthernetConnection)))
            {
                return;
            }

            throw new NotSupportedException("Cannot update drive over ethernet");
        }


        /// <summary>
        /// Reads the drive's power record first, whether the drive is new or not. For an existing
        /// drive, that record must match the file under the Prog2 rules before any message is sent.
        /// </summary>
        private async Task ProgramDsp(IProgress<ProgressModel> progress,
            DriveUpdateMode updateMode, DriveInformation driveInformation, NewDriveInformation newDriveInformation,
            CancellationToken token, bool isNewDrive, Gen2UpgradeRules upgradeRules, PowerFileContents powerFile,
            ProgressModel progressModel)
        {
            var powerReceive = await Drive
                .ReadPowerRecord(Drive.IsHardwareIdSupported(driveInformation.IdCode), token).ConfigureAwait(false);
            if (!isNewDrive)
            {
                var dspStatus = upgradeRules.IsDriveAndFileMatchedPowerProg2(updateMode, powerFile, powerReceive);
                if (dspStatus != ProgrammingStatus.Success)
                {
                    throw new ProgrammingException(dspStatus);
                }
            }

            var progMessagesToSend = powerFile.ProgrammingMessages;

            // New-drive values are written into the power messages for every drive type except E2.
            if (isNewDrive && newDriveInformation != null && Drive is not Gen2DriveE2)
            {
                progMessagesToSend = ConfigureNewDriveInfo(newDriveInformation, progMessagesToSend);
            }

            await SendProgrammingMessagesAsync(progress, progressModel, progMessagesToSend, false, token).ConfigureAwait(false);
        }

        /// <summary>
        /// For an existing drive, the IO record must match the file under the Prog1 rules. When
        /// settings are kept, they are saved before any IO message is sent, because the IO
        /// programming that follows may overwrite them.
        /// </summary>
        private async Task ProgramIo(IProgress<ProgressModel> progress,
            DriveUpdateMode updateMode, bool keepCurrentSettings, CancellationToken token, bool isNewDrive,
            Gen2UpgradeRules upgradeRules, IoFileContents ioFile, ProgressModel progressModel)
        {
            var ioReceive = await Drive.ReadIoRecord(token).ConfigureAwait(false);
            if (!isNewDrive)
            {
                var ioStatus = upgradeRules.IsDriveAndFileMatchedIoProg1(updateMode, ioFile, ioReceive);
                if (ioStatus != ProgrammingStatus.Success)
                {
                    throw new ProgrammingException(ioStatus);
                }

                if (keepCurrentSettings)
                {
                    await Drive.SaveCurrentParameterSettings(token).ConfigureAwait(false);
                }
            }

            await SendProgrammingMessagesAsync(progress, progressModel, ioFile.ProgrammingMessages, true, token)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// Builds a new array and leaves the input untouched. For an E3, the hardware-id and
        /// fan/IO-limit messages both go in at the original last index, so with 10 messages the
        /// order becomes messages 0 to 8, fan/IO limit, hardware id, then the original last
        /// message. When serial or rating is non-zero, the final element is then replaced by the
        /// serial-and-rating message.
        /// </summary>
        private string[] ConfigureNewDriveInfo(NewDriveInformation newDriveInformation, string[] powerMessagesToSend)
        {
            var messagesToSend = new System.Collections.Generic.List<string>();
            messagesToSend.AddRange(powerMessagesToSend);

            var factory = new OptibusMessageGen2Factory();
            if (Drive is Gen2DriveE3)
            {
                var setHardware = factory.Gen2PowerSetHardwareId(newDriveInformation.HardwareId);
                // Inserting at Length - 1 keeps the file's original last message at the end of the
                // list.
                messagesToSend.Insert(powerMessagesToSend.Length - 1, setHardware.ToString());
                var setIoLimitAndFan = factory.Gen2PowerSetFanAndIoLimit(newDriveInformation.IsInternalFanFitted, newDriveInformation.IoLimit);
                messagesToSend.Insert(powerMessagesToSend.Length - 1, setIoLimitAndFan.ToString());
            }

            if (newDriveInformation == null || newDriveInformation.SerialNumber > 0ul || newDriveInformation.RatingCode > 0)
            {
                var setSerial = factory.Gen2PowerWriteSerialNumberAndDriveRatingCode(newDriveInformation.SerialNumber,
                    newDriveInformation.RatingCode);

                // This overwrites the final message instead of appending, so the message count
                // stays as after the inserts.
                messagesToSend[messagesToSend.Count - 1] = setSerial.ToString();
            }

            powerMessagesToSend = messagesToSend.ToArray();
            return powerMessagesToSend;
        }

        /// <summary>
        /// Throws as soon as the status check fails. Otherwise it reads the BLE flag (E3 only), the
        /// hardware id and the P2 size-4 device id, and returns the mode flags from
        /// DoesDriveAndFileMatch.
        /// </summary>
        private async Task<DriveMode> PerformNormalModeChecks(int driveAddress, DriveUpdateMode updateMode,
            DriveInformation driveInformation, CancellationToken token, IoFileContents ioFile, Gen2UpgradeRules upgradeRules,
            PowerFileContents powerFile)
        {
            var statusInfo = await Drive.ReadStatus(driveAddress, token).ConfigureAwait(false);
            var statusResult = CheckDriveStatusOk(statusInfo,
                Drive.IsInhibitStatusSupported(driveInformation.IdCode));
            if (statusResult != ProgrammingStatus.Success)
            {
                throw new ProgrammingException(statusResult);
            }

            var isBleDrive = false;
            if (Drive is Gen2DriveE3 e3Drive)
            {
                isBleDrive = await e3Drive.DoesDriveHaveBleBuiltIn(driveAddress, token).ConfigureAwait(false);
            }

            var hardwareId = await GetHardwareId(driveAddress, driveInformation.IdCode, token).ConfigureAwait(false);
            // For a P2 size-4 drive this call itself switches the drive into Prog1 mode to read
            // the device id.
            var deviceId = await GetP2Size4DeviceIdAsync(driveAddress, driveInformation, token).ConfigureAwait(false);

            DoesDriveAndFileMatch(driveInformation, hardwareId, isBleDrive, deviceId, updateMode, ioFile,
                upgradeRules, powerFile, out var mode);
            return mode;
        }

        private Gen2UpgradeRules GetUpgradeRules()
        {
            // The rules class follows the concrete drive type; any type other than E2, E3 or P2
            // throws.
            Gen2UpgradeRules upgradeRules = Drive switch
            {
                Gen2DriveE2 _ => new E2UpgradeRules(),
                Gen2DriveE3 _ => new E3UpgradeRules(),
                Gen2DriveP2 _ => new P2UpgradeRules(),
                _ => throw new ArgumentOutOfRangeException(nameof(Drive))
            };
            return upgradeRules;
        }

        private async Task CheckOptistickSupportsUpdate(CancellationToken token)
        {
            // Reads the stick's own information over the same connection and throws
            // NotSupportedException if it reports no support for drive firmware updates.
            var stickInformation = await new OptistickSmart(CommsConnection).ReadOptistickInformationAsync(token)
                .ConfigureAwait(false);
            if (!stickInformation.IsDriveFirmwareUpdatesSupported)
            {
                throw new NotSupportedException("Upgrade Optistick before drive update");
            }
        }

        /// <summary>
        /// A missing reply is ignored, since the switch into programming mode may not be answered.
        /// The one-second sleep afterwards gives the drive time before the next request.
        /// </summary>
        private async Task SetDriveToProgammingMode(int driveAddress, int driveIdCode, DriveMode mode, CancellationToken token)
        {
            try
            {
                await Drive.SetDriveToProgrammingMode(driveAddress, driveIdCode, mode, token).ConfigureAwait(false);
            }
            catch (NoResponseException)
            {
                // ignored
            }

            Thread.Sleep(1000);
        }

        /// <summary>
        /// Returns -1 when the drive has no hardware id. Otherwise the parameter location comes
        /// from the id code. For 0x2834, the top nibble gives 0x2000 (at least 0x1000) and the high
        /// byte is 0x2800, so 0xB9. For 0x1234 the high byte is 0x1200, so 0xF8. For 0x0834 the top
        /// nibble is 0, so 0xB9.
        /// </summary>
        private async Task<int> GetHardwareId(int driveAddress, int driveIdCode, CancellationToken token)
        {
            var hardwareId = -1;

            if (Drive.IsHardwareIdSupported(driveIdCode))
            {
                int location;
                if ((driveIdCode & 0xF000) >= 0x1000)
                {
                    switch (driveIdCode & 0xFF00)
                    {
                        case 0x2800:
                        case 0x2900:
                            location = 0xB9;
                            break;
                        default:
                            location = 0xF8;
                            break;
                    }
                }
                else
                {
                    location = 0xB9;
                }

                var hardwareReceive = await Drive.ReadSingleParameter(driveAddress, 0, 0xFF, location, token).ConfigureAwait(false);
                hardwareId = hardwareReceive.CurrentValue;
            }

            return hardwareId;
        }

        /// <summary>
        /// Only P2 SDD and SD drive types with a rating code whose top nibble is 4 are queried; for
        /// example 0x4123 &amp; 0xF000 gives 0x4000. Every other drive returns DeviceId.Unknown
        /// without changing mode.
        /// </summary>
        private async Task<DeviceId> GetP2Size4DeviceIdAsync(int driveAddress, DriveInformation driveInformation, CancellationToken token)
        {
            if ((driveInformation.DriveType != OptiDriveType.Gen2P2SDD) &&
                (driveInformation.DriveType != OptiDriveType.Gen2P2SD))
            {
                return DeviceId.Unknown;
            }

            if ((driveInformation.RatingCode & 0xF000) != 0x4000)
            {
                // Not in size 4
                return DeviceId.Unknown;
            }

            // The device id is only available from the IO record, which is read in Prog1 mode, so
            // the drive is switched before reading.
            await SetDriveToProgammingMode(driveAddress, driveInformation.IdCode, DriveMode.Prog1, token).ConfigureAwait(false);

            var progReceive = await Drive.ReadIoRecord(token).ConfigureAwait(false);
            var deviceId = progReceive.DeviceIdEnum;

            // A fixed IO programming message is sent and its reply awaited before the id is
            // returned; the reply is not checked.
            var ioMessage = new Gen2IoFileGen2IoMessagesSend(":0000000001FF");
            await CommsConnection.Request<Gen2IoFileMessagesReceive>(ioMessage, token).ConfigureAwait(false);

            return deviceId;
        }

        /// <summary>
        /// The mode starts as Unknown and gains Prog1 when the IO file passes and Prog2 when the
        /// power file passes, so both files give Prog1 | Prog2. The first failing check throws.
        /// With no files, it returns Unknown without any check.
        /// </summary>
        private void DoesDriveAndFileMatch(DriveInformation driveInfo, int hardwareId, bool isBleDrive, DeviceId deviceId,
            DriveUpdateMode updateMode, IoFileContents ioFile, Gen2UpgradeRules upgradeRules,
            PowerFileContents powerFile, out DriveMode mode)
        {
            if (CanChangeBrand)
            {
                // The flag is only ever set to true here, never cleared, so once CanChangeBrand is
                // on, the rules object keeps conversion enabled.
                upgradeRules.IsBrandingConversionAllowed = true;
            }

            mode = DriveMode.Unknown;

            if (ioFile != null)
            {
                var ioStatus = upgradeRules.IsDriveAndFileMatchedIo(updateMode, ioFile, driveInfo, isBleDrive, deviceId);
                if (ioStatus != ProgrammingStatus.Success)
                {
                    throw new ProgrammingException(ioStatus);
                }

                mode = mode | DriveMode.Prog1;
            }

            if (powerFile != null)
            {
                var dspStatus = upgradeRules.IsDriveAndFileMatchedPower(updateMode, powerFile, driveInfo, hardwareId);
                if (dspStatus != ProgrammingStatus.Success)
                {
                    throw new ProgrammingException(dspStatus);
                }

                mode = mode | DriveMode.Prog2;
            }
        }
        #endregion

        #region Single drive file checking

        /// <summary>
        /// Reads the BLE flag, hardware id and device id once, then tests each file against them.
        /// Files that fail to open or fail the match rules are skipped without error, while
        /// cancellation still stops the loop. Only files whose version is at least the drive's
        /// current version for that stage are kept, and the first file found for each type and
        /// version wins.
        /// </summary>
        internal async Task<FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFiles(
            IProgress<ProgressModel> progress, int driveAddress, DriveInformation driveInfo, DriveUpdateMode updateMode,
            string folderPath, CancellationToken token)
        {
            Gen2UpgradeRules upgradeRules = Drive switch
            {
                Gen2DriveE2 _ => new E2UpgradeRules(),
                Gen2DriveE3 _ => new E3UpgradeRules(),
                Gen2DriveP2 _ => new P2UpgradeRules(),
                _ => throw new ArgumentOutOfRangeException(nameof(Drive))
            };

            var currentFiles = GetFilesFromFolder(folderPath, driveInfo);

            var progressModel = new ProgressModel
            {
                Minimum = 0,
                Current = 0,
                Maximum = currentFiles.Length
            };
            progress?.Report(progressModel);

            var isBleDrive = false;
            if (Drive is Gen2DriveE3 e3Drive)
            {
                isBleDrive = await e3Drive.DoesDriveHaveBleBuiltIn(driveAddress, token).ConfigureAwait(false);
            }

            var hardwareId = await GetHardwareId(driveAddress, driveInfo.IdCode, token).ConfigureAwait(false);
            // On a P2 size-4 drive this puts the drive into Prog1 mode before any file is
            // examined.
            var deviceId = await GetP2Size4DeviceIdAsync(driveAddress, driveInfo, token).ConfigureAwait(false);

            var fileInformation = new System.Collections.Generic.List<FirmwareFileInformation>();

            try
            {
                foreach (var file in currentFiles)
                {
                    // Checked outside the inner try, so a cancellation propagates instead of being
                    // swallowed as a bad file.
                    token.ThrowIfCancellationRequested();

                    try
                    {
                        var fileInfo = ExtractFileInfo(driveInfo, updateMode, file, hardwareId, isBleDrive, deviceId,
                            upgradeRules);

                        var fileIsNewer = false;
                        if (fileInfo.FileType == FirmwareFileType.IoStage)
                        {
                            // An equal version also counts, so the drive's current firmware file
                            // is listed too.
                            fileIsNewer = fileInfo.VersionNumber >= driveInfo.IoFirmwareVersion.AsVersion();
                        }
                        else if (fileInfo.FileType == FirmwareFileType.PowerStage)
                        {
                            fileIsNewer = fileInfo.VersionNumber >= driveInfo.PsFirmwareVersion.AsVersion();
                        }

                        // Duplicate files with the same stage and version are dropped; for
                        // example, two copies of IO version 1.20 in different subfolders give one
                        // entry.
                        if (fileIsNewer &&
                            !fileInformation.Any(f =>
                                f.FileType == fileInfo.FileType && f.VersionNumber == fileInfo.VersionNumber))
                        {
                            fileInformation.Add(fileInfo);
                        }
                    }
                    catch
                    {
                    }

                    progressModel.Current++;
                    progress?.Report(progressModel);
                }

                return fileInformation.ToArray();
            }
            finally
            {
                // Runs on every exit, including cancellation, so the listener always sees
                // IsFinished.
                progressModel.IsFinished = true;
                progress?.Report(progressModel);
            }
        }

        /// <summary>
        /// P2 and Eco drive types always use "upgxs". For other types the id code is masked with
        /// 0xF0FF, so 0x1ABB gives 0x10BB and "upgxs", while 0x25BB gives 0x20BB and "upgss".
        /// </summary>
        private string GetPSFirmwareExtension(DriveInformation driveInfo)
        {
            switch (driveInfo.DriveType)
            {
                case OptiDriveType.Gen2P2:
                case OptiDriveType.Gen2Eco:
                    return "upgxs";
                default:
                    switch (driveInfo.IdCode & 0xF0FF)
                    {
                        case 0x10BB:
                        case 0x10DD:
                        case 0x10EE:
                        case 0x10FF:
                            return "upgxs";
                        default:
                            return "upgss";
                    }
            }
        }

        /// <summary>
        /// Throws for an empty path or a missing folder. The search includes subfolders, and IO
        /// files are listed before power files.
        /// </summary>
        private string[] GetFilesFromFolder(string folderPath, DriveInformation driveInfo)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                throw new ArgumentException(@"Folder path empty", nameof(folderPath));
            }

            var folder = new DirectoryInfo(folderPath);
            if (!folder.Exists)
            {
                throw new DirectoryNotFoundException();
            }

            var ioFiles = Directory.GetFiles(folderPath, "*.upghs", SearchOption.AllDirectories);


            var psFirmwareExtension = GetPSFirmwareExtension(driveInfo);
            var powerFiles = Directory.GetFiles(folderPath, "*." + psFirmwareExtension,
                SearchOption.AllDirectories);

            var currentFiles = ioFiles.Concat(powerFiles).ToArray();
            return currentFiles;
        }

        /// <summary>
        /// A file that opens as neither IO nor power content keeps type Invalid and version 0. It
        /// passes the match step with no checks and is then dropped by the caller, because
        /// fileIsNewer stays false for it.
        /// </summary>
        private FirmwareFileInformation ExtractFileInfo(DriveInformation driveInfo, DriveUpdateMode updateMode, string file,
            int hardwareId, bool isBleDrive, DeviceId deviceId, Gen2UpgradeRules upgradeRules)
        {
            var firmwareFile = Drive.FileHelper.OpenGen2DriveFirmwareFiles(file);

            var fileType = FirmwareFileType.Invalid;

            if (firmwareFile is IoFileContents newIoFile)
            {
                fileType = FirmwareFileType.IoStage;
            }
            else
            {
                newIoFile = null;
            }

            if (firmwareFile is PowerFileContents newPowerFile)
            {
                fileType = FirmwareFileType.PowerStage;
            }
            else
            {
                newPowerFile = null;
            }

            // Runs the same rules as an update, so an incompatible file throws here and is skipped
            // by the caller's catch.
            DoesDriveAndFileMatch(driveInfo, hardwareId, isBleDrive, deviceId, updateMode, newIoFile,
                upgradeRules, newPowerFile, out var mode);

            var newVersion = 0.0m;
            if (newIoFile != null)
            {
                newVersion = newIoFile.FileNewVersion;
            }
            else if (newPowerFile != null)
            {
                newVersion = newPowerFile.FileNewVersion;
            }

            return new FirmwareFileInformation(file, newVersion.AsVersion(),
                fileType, firmwareFile?.CheckSum);
        }
        #endregion

        #region Helpers

        /// <summary>
        /// Checks are ordered. External 24V mode fails first. Where inhibit is supported, the drive
        /// must be in DriveInhibit. A NotInhibited drive passes, and any other status goes to the
        /// trip check.
        /// </summary>
        private static ProgrammingStatus CheckDriveStatusOk(DriveStatusData statusInfo, bool isInhibitSupported)
        {
            if (statusInfo == null)
            {
                throw new ArgumentNullException(nameof(statusInfo));
            }

            if (statusInfo.ConfigurationRegister.HasFlag(
                    ConfigurationRegisterFlags.External24V))
            {
                return ProgrammingStatus.DeviceCannotBeInExternal24VMode;
            }

            if (isInhibitSupported && (statusInfo.Status != LegacyDriveStatus.DriveInhibit))
            {
                return ProgrammingStatus.DeviceMustBeInInhibitMode;
            }

            if (statusInfo.Status == LegacyDriveStatus.NotInhibited)
            {
                return ProgrammingStatus.Success;
            }

            return CheckTripStatus(statusInfo);
        }

        /// <summary>
        /// Any status other than Tripped passes. When tripped, only trip codes 0xF5 and 0xFD can
        /// pass, and only while the drive is not enabled. Every other trip code returns
        /// DeviceMustBeInStopMode.
        /// </summary>
        private static ProgrammingStatus CheckTripStatus(DriveStatusData statusInfo)
        {
            if (statusInfo.Status != LegacyDriveStatus.Tripped)
            {
                return ProgrammingStatus.Success;
            }

            // can upgrade while tripped on run terminals open
            // External Run Terminals, Digital Inputs 2 and 3 Open (when configured for drive control, e.g., enable, forward, reverse, run)

            ProgrammingStatus returnStatus;
            var tripCode = statusInfo.TripCode;
            if (tripCode == 0xF5 || tripCode == 0xFD)
            {
                if (statusInfo.IsEnabled)
                {
                    returnStatus = ProgrammingStatus.DeviceMustHaveRunTerminalOpenToUpdate;
                }
                else
                {
                    returnStatus = ProgrammingStatus.Success;
                }
            }
            else
            {
                returnStatus = ProgrammingStatus.DeviceMustBeInStopMode;
            }

            return returnStatus;
        }

        /// <summary>
        /// Each message is parsed as IO or power by isIo, and a message that does not parse stops
        /// programming with FirmwareWasNotUpdated. A message is resent until it gets a valid reply
        /// or fails five times. Current is raised only after a success, and the shared model is
        /// marked finished on every exit.
        /// </summary>
        private async Task SendProgrammingMessagesAsync(IProgress<ProgressModel> progress, ProgressModel progressModel, System.Collections.Generic.IEnumerable<string> programmingMessages,bool isIo, CancellationToken token)
        {
            var obusGen2Factory = new OptibusMessageGen2Factory();
            try
            {
                foreach (var stringCmd in programmingMessages)
                {
                    token.ThrowIfCancellationRequested();
                    var progCmd = isIo ? obusGen2Factory.GetIoProgrammingMessageFromString(stringCmd) : obusGen2Factory.GetPowerProgrammingMessageFromString(stringCmd);
                    if (progCmd == null)
                    {
                        throw new ProgrammingException(ProgrammingStatus.FirmwareWasNotUpdated);
                    }

                    var errorCount = 0;
                    // A message gets up to five attempts; TrySendRequestAsync returns true on
                    // failure, so the first success breaks out and the fifth failure ends the
                    // loop.
                    while (MaxRetryCount > errorCount)
                    {
                        if (!await TrySendRequestAsync(token, progCmd, isIo).ConfigureAwait(false))
                        {
                            break;
                        }

                        errorCount++;
                        Thread.Sleep(1);
                    }

                    if (MaxRetryCount <= errorCount)
                    {
                        throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
                    }

                    progressModel.Current++;
                    progress?.Report(progressModel);
                }
            }
            finally
            {
                progressModel.IsFinished = true;
                progress?.Report(progressModel);
            }
        }

        /// <summary>
        /// Returns true for a failed attempt: any exception from the request, or a reply judged
        /// invalid for the message kind. It returns false only for an accepted reply.
        /// </summary>
        private async Task<bool> TrySendRequestAsync(CancellationToken token, OptibusMessageGen2Send progCmd, bool isIo)
        {
            IOptibusMessageReceive progResponse;
            try
            {
                progResponse = await CommsConnection.Request<IOptibusMessageReceive>(progCmd, token)
                    .ConfigureAwait(false);
            }
            catch
            {
                return true;
            }

            return isIo ? IsInvalidIoResponse(progCmd, progResponse) : IsInvalidPowerResponse(progCmd, progResponse);
        }

        /// <summary>
        /// An IO reply must be a Gen2IoFileMessagesReceive whose Response equals the sent message's
        /// ExpectedResponse; a reply of any other type counts as invalid.
        /// </summary>
        private bool IsInvalidIoResponse(OptibusMessageGen2Send progCmd, IOptibusMessageReceive progResponse)
        {
            if (progResponse is not Gen2IoFileMessagesReceive progResp)
            {
                return true;
            }

            return progResp.Response != (progCmd as Gen2IoFileGen2IoMessagesSend)?.ExpectedResponse;
        }

        /// <summary>
        /// A power-file reply must match the sent message's ExpectedResponse. The only other reply
        /// type accepted is a Gen2DeviceIdWriteReceive, which is taken as valid without comparing
        /// anything.
        /// </summary>
        private bool IsInvalidPowerResponse(OptibusMessageGen2Send progCmd, IOptibusMessageReceive progResponse)
        {
            if (progResponse is Gen2PowerFileMessagesReceive progResp)
            {
                return progResp.Response != (progCmd as Gen2PowerFileMessagesSend)?.ExpectedResponse;
            }

            return progResponse is not Gen2DeviceIdWriteReceive;
        }
        #endregion
    }
}

/*
 * Drives a generation-3 drive over the Optibus binary protocol. Each operation builds a command
 * with the shared OptiBusBinaryFactory and sends it through ReadOptibusPayload, then turns the
 * typed reply, or its absence, into a result, a status or an exception. Device file transfer is
 * the common core: OpenFile yields a handle, WriteFileAsync, ReadFile and StreamFileAsync move
 * data in chunks while a Crc32 collects the bytes, and CloseFile sends that checksum back with the
 * handle. Firmware updates write an image to a fixed device path from FileLocations and start
 * programming with a Cmd31 action, then either poll progress or reconnect and poll. One
 * ProgressModel can be passed through several stages, so IO and power-stage updates share one
 * range, and every message draws on the static TX_ID and MaxResponseSize.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.DataClasses;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Utils;
using BelsaBex.Communications.Looper;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads;

namespace BelsaBex.Communications.Drives.Generation3
{
    internal class Gen3DriveMaster : OptibusDevice
    {
        /// <summary>
        /// Milliseconds StreamFileAsync waits after each pass of its read loop, on top of its own
        /// short waits after empty or non-Ok replies.
        /// </summary>
        public int ScopePollDelay { get; set; } = 10;
        /// <summary>
        /// Passed to every factory call and scaled by StreamFileAsync to size each read request;
        /// being static, a change to it affects every instance at once.
        /// </summary>
        internal static ushort MaxResponseSize { get; set; } = 2048;

        /// <summary>
        /// Handed by reference to every factory call, so any value the factory writes back carries
        /// into the next message; being static it is shared by all instances of this class.
        /// </summary>
        private static byte TX_ID = 0;

        /// <summary>
        /// Builds every outgoing command in this class.
        /// </summary>
        private readonly OptiBusBinaryFactory _binaryFactory = new();
        /// <summary>
        /// Helper that GetFileInformation uses to open power-stage images.
        /// </summary>
        private Gen3FileHelper FileHelper = new();
        /// <summary>
        /// Second helper instance, used by UpdateDriveFirmwareAsync to open the power image it is
        /// about to write.
        /// </summary>
        private Gen3FileHelper _fileHelper = new Gen3FileHelper();

        /// <summary>
        /// Device-side paths that the update methods write to, keyed by the kind of file.
        /// EncoderFirmware and IoFirmware map to the same path, so both kinds land in the same
        /// device file and go through the same programming step. The field is public and mutable; a
        /// key removed from it makes the matching update method throw KeyNotFoundException on
        /// lookup.
        /// </summary>
        public Dictionary<FileLocations, string> FileLocations = new()
        {
            { Drives.Generation3.FileLocations.BootLoaderFirmware, "/fw/bl" },
            { Drives.Generation3.FileLocations.ScopeConfig, "/scope/config" },
            { Drives.Generation3.FileLocations.ScopeInfo, "/scope/info" },
            { Drives.Generation3.FileLocations.ScopeData, "/scope/data" },
            { Drives.Generation3.FileLocations.IoFirmware, "/fw/app" },
            { Drives.Generation3.FileLocations.PowerFirmware, "/ps/fw" },
            { Drives.Generation3.FileLocations.Personality, "/model/id" },
            { Drives.Generation3.FileLocations.ModelInfo, "/model/info" },
            { Drives.Generation3.FileLocations.EncoderFirmware, "/fw/app" },
            { Drives.Generation3.FileLocations.ConfigFile, "/cfg/id"}
        };

        /// <summary>
        /// When false, a successful IO or encoder programming stops the connection and then throws
        /// SuccessButNotReconnected instead of waiting for the device to come back.
        /// </summary>
        public bool AttemptReconnectAfterIoUpdate { get; set; } = true;

        public Gen3DriveMaster(CommsConnection connection) : base(connection)
        {
        }

        
        #region Public Methods

        /// <summary>
        /// Not async, so the returned task is the send itself; no reply payload is looked at.
        /// </summary>
        public Task Ping(DeviceAddress address, CancellationToken token)
        {   
            return SendOptibusMessage(_binaryFactory.Cmd00Ping(address, ref TX_ID, MaxResponseSize), token);
        }

        /// <summary>
        /// Asks the drive for the identity attributes in id and returns the information block from
        /// the reply. A missing reply and a reply of another payload type both throw
        /// InvalidOperationException, because ReadOptibusPayload gives null in both cases.
        /// </summary>
        public async Task<DeviceInformation> ReadDriveInformation(DeviceAddress address, CancellationToken token, IdentityAttributes id)
        {
            var msg = _binaryFactory.Cmd01IdentityInfo(address, ref TX_ID, MaxResponseSize, identity: id);

            Cmd01IdentityReceive? info = await ReadOptibusPayload<Cmd01IdentityReceive>(msg, token).ConfigureAwait(false);

            if (info == null)
                throw new InvalidOperationException();

            return info.Info;
        }

        /// <summary>
        /// The Cmd31 action methods that return bool share one shape: build the action, send it
        /// without cancellation, and report true only when a reply of the action type arrives with
        /// IsOk set. No reply gives false rather than an exception.
        /// </summary>
        public async Task<bool> ResetStatistics(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionResetStatistics(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        public async Task<bool> FactoryDefault(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionFactoryDefault(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        public async Task<bool> UserDefault(DeviceAddress address, bool includeFieldbusSettings)
        {
            var msg = _binaryFactory.Cmd31ActionUserDefault(address, ref TX_ID, MaxResponseSize, includeFieldbusSettings: includeFieldbusSettings);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        public async Task<bool> SaveUserDefault(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionSaveUserDefault(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        public async Task<bool> SaveCurrentParameters(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionSaveCurrentParameters(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        public async Task<bool> ClearUserDefault(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionClearUserDefault(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return val?.IsOk ?? false;
        }

        /// <summary>
        /// The three Program methods return the action status as a FirmwareUpdateResponse after
        /// narrowing it to a signed byte. Callers treat Ok and Completed as success and map other
        /// values through ThrowCorrectProgrammingException.
        /// </summary>
        public async Task<FirmwareUpdateResponse> ProgramDevice(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionProgramDevice(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return (FirmwareUpdateResponse)(sbyte)val!.Status;
        }

        public async Task<FirmwareUpdateResponse> ProgramPowerStage(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionProgramPowerstage(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return (FirmwareUpdateResponse)(sbyte)val!.Status;
        }

        public async Task<FirmwareUpdateResponse> ProgramBootLoader(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd31ActionProgramBootLoader(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd31ActionReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return (FirmwareUpdateResponse)(sbyte)val!.Status;
        }

        /// <summary>
        /// True only for a wink reply whose status is Success; no reply or any other status gives
        /// false.
        /// </summary>
        public async Task<bool> Wink(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd03Wink(address, ref TX_ID, MaxResponseSize);

            var val = await ReadOptibusPayload<Cmd03WinkReceived>(msg, CancellationToken.None).ConfigureAwait(false);

            return val is {Status: WinkStatus.Success};
        }

        /// <summary>
        /// Polled by the update loops in UpdatePowerStageAsync and WriteIoTypeFirmwareFile; each
        /// call asks only for the firmware update status attribute.
        /// </summary>
        public async Task<FirmwareUpdateStatus> GetFirmwareProgress(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd32StatusRequest(address, ref TX_ID, MaxResponseSize, statuses: StatusRequest.FirmwareUpdateStatus);

            var val = await ReadOptibusPayload<Cmd32StatusReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            // A missing reply or a missing entry throws instead of returning a partial status.
            return val?.AttributeData[StatusRequest.FirmwareUpdateStatus] as FirmwareUpdateStatus ?? throw new InvalidOperationException();
        }

        /// <summary>
        /// Lists every .iofw and .upgx file under the folder, reads the drive's identity and
        /// returns the information of each file that opens as a power-stage image. Progress is
        /// reported once, with Maximum set to the file count and Current at zero. Cancellation is
        /// checked before each file, so a cancel stops the scan between files with
        /// OperationCanceledException.
        /// </summary>
        public async Task<FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFilesAsync(DeviceAddress address, string folderPath, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            var currentFiles = GetFilesFromFolder(folderPath);

            var progressModel = new ProgressModel { Minimum = 0, Current = 0, Maximum = currentFiles.Length };

            progress?.Report(progressModel);

            // Read the current information of the drive
            var driveInfo = await ReadDriveInformation(address, token, IdentityAttributes.VersionInfo);

            var driveIdCode = driveInfo.IdCode;
            var driveType = driveInfo.Type;
            var driveBranding = driveInfo.BrandingCode;

            var compatibleFiles = new List<FirmwareFileInformation>();

            foreach (var file in currentFiles)
            {
                token.ThrowIfCancellationRequested();

                // A file that does not open as a power stage image is skipped.
                try
                {
                    compatibleFiles.Add(GetFileInformation(file));
                }
                catch (FileReadException)
                {
                }
            }

            return compatibleFiles.ToArray();
        }

        /// <summary>
        /// Searches the folder and all its subfolders; the result holds every .iofw match first,
        /// then every .upgx match. An empty path throws ArgumentException and a missing folder
        /// throws DirectoryNotFoundException before any search is made.
        /// </summary>
        private string[] GetFilesFromFolder(string folderPath)
        {
            if (string.IsNullOrEmpty(folderPath)) throw new ArgumentException("Folder path empty", nameof(folderPath));

            var folderInfo = new DirectoryInfo(folderPath);


            if (!folderInfo.Exists) throw new DirectoryNotFoundException();

            var ioFiles = Directory.GetFiles(folderPath, "*.iofw", SearchOption.AllDirectories);
            var psFiles = Directory.GetFiles(folderPath, "*.upgx", SearchOption.AllDirectories);

            var returnArray = ioFiles.Concat(psFiles).ToArray();

            return returnArray;
        }

        /// <summary>
        /// Opens the file as a power image and builds its information from the image's new-version
        /// field and checksum. Any other content type throws ArgumentException; failures inside the
        /// helper surface as whatever the helper throws.
        /// </summary>
        public FirmwareFileInformation GetFileInformation(string filePath)
        {
            var (fileContents, _) = FileHelper.OpenPowerFile(filePath);
            var fileType = FirmwareFileType.PowerStage;
            Version fileVersion;

            if (fileContents is PowerFileContents powerFile)
            {
                fileType = FirmwareFileType.PowerStage;
                fileVersion = powerFile.FileNewVersion.AsVersion();
            }
            else
            {
                throw new ArgumentException("Unknown file type", nameof(filePath));
            }

            return new FirmwareFileInformation(filePath, fileVersion, fileType, fileContents?.CheckSum);
        }

        /// <summary>
        /// The bootloader, personality and config updates share one pattern: read the whole local
        /// file, write it to its fixed device path, and accept Ok or OkEof, throwing
        /// FileWriteException with the status otherwise. No programming action follows the write in
        /// these methods.
        /// </summary>
        public async Task UpdateBootLoaderAsync(DeviceAddress address, string bootloaderFilePath, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            if (string.IsNullOrEmpty(bootloaderFilePath))
                throw new ArgumentException("Must provide at least one file path");

            var bootloader = GetFileBytes(bootloaderFilePath);

            var fileStatus = await WriteFileAsync(address,
                    FileLocations[Drives.Generation3.FileLocations.BootLoaderFirmware],
                    bootloader,
                    progress, token)
                .ConfigureAwait(false);

            // WriteFileAsync swaps OkEof for the close status, so a finished transfer normally
            // reports the status the device gave when the file was closed with its checksum.
            if (fileStatus != FileStatus.Ok && fileStatus != FileStatus.OkEof)
                throw new FileWriteException(fileStatus, $"Failed to write BootLoader firmware with status {fileStatus}");
        }

        public async Task UpdatePersonalityAsync(DeviceAddress address, string personalityFilePath, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            if (string.IsNullOrEmpty(personalityFilePath))
                throw new ArgumentException("Must provide at least one file path");

            var personality = GetFileBytes(personalityFilePath);

            var fileStatus = await WriteFileAsync(address,
                    FileLocations[Drives.Generation3.FileLocations.Personality],
                    personality,
                    progress, token)
                .ConfigureAwait(false);

            if (fileStatus != FileStatus.Ok && fileStatus != FileStatus.OkEof)
                throw new FileWriteException(fileStatus, $"Failed to write personality with status {fileStatus}");
        }

        public async Task UpdateConfigAsync(DeviceAddress address, string configFilePath, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            if (string.IsNullOrEmpty(configFilePath))
                throw new ArgumentException("Must provide at least one file path");

            var config = GetFileBytes(configFilePath);

            var fileStatus = await WriteFileAsync(address,
                    FileLocations[Drives.Generation3.FileLocations.ConfigFile],
                    config,
                    progress, token)
                .ConfigureAwait(false);

            if (fileStatus != FileStatus.Ok && fileStatus != FileStatus.OkEof)
                throw new FileWriteException(fileStatus, $"Failed to write config file with status {fileStatus}");
        }

        /// <summary>
        /// Not async, so an empty path and any error from File.ReadAllBytes are thrown straight
        /// from the call, not through the returned task. The progress model is set up for two
        /// stages, the write and the reconnect wait, with a 0 to 100 range that the write fills by
        /// percentage.
        /// </summary>
        public Task UpdateEncoderAsync(DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            if (string.IsNullOrEmpty(filePath))
                throw new ArgumentException("Must provide at least one file path");

            var encoderFile = File.ReadAllBytes(filePath);


            var combinedProgress = new ProgressModel { Current = 0, Maximum = 100, Minimum = 0, IsFinished = false, IsIndeterminate = false, NumberOfStages = 2, CurrentStage = 1 };

            return WriteIoTypeFirmwareFile(address,
                    progress,
                    token,
                    FileLocations[Drives.Generation3.FileLocations.EncoderFirmware],
                    encoderFile,
                combinedProgress);
        }


        /// <summary>
        /// Updates IO firmware, power-stage firmware or both, using one shared ProgressModel. Each
        /// selected part adds 100 to Maximum and two stages, so with both files the range is 0 to
        /// 300 over four stages: the IO write fills 0 to 100, the power write 100 to 200 and the
        /// power programming poll 200 to 300. The IO part runs first, so the power stage is tried
        /// only after the IO device has been programmed and has reconnected.
        /// </summary>
        public async Task UpdateDriveFirmwareAsync(DeviceAddress address, string? ioPath, string? powerPath, IProgress<ProgressModel>? progress, CancellationToken token)
        {

            if (string.IsNullOrEmpty(ioPath) && string.IsNullOrEmpty(powerPath))
                throw new ArgumentException("Must provide at least one file path");
            

            // Maximum starts at zero and grows below with each selected part.
            var combinedProgress = new ProgressModel { Current = 0, Maximum = 0, Minimum = 0, IsFinished = false, IsIndeterminate = false }; 

            progress?.Report(combinedProgress);

            var isUpdatingIO = !string.IsNullOrEmpty(ioPath);
            var isUpdatingPower = !string.IsNullOrEmpty(powerPath);
            byte[]? ioBytes = null, powerBytes = null;

            combinedProgress.NumberOfStages = 0;

            if (isUpdatingIO)
            {
                // The IO image is read as raw bytes, unlike the power image below.
                ioBytes = File.ReadAllBytes(ioPath!);
                combinedProgress.Maximum += 100;
                combinedProgress.NumberOfStages++; //IO stage
                combinedProgress.NumberOfStages++; //IO connect animation
            }

            if (isUpdatingPower)
            {
                // The power image is opened and checked before anything is written, so a wrong
                // power file fails before the IO part starts. The bytes written are the data
                // returned by the helper, not the raw file.
                var (contents, data) = _fileHelper.OpenPowerFile(powerPath!);

                if (contents is not PowerFileContents)
                {
                    throw new ArgumentException("Invalid file type. Expected Power firmware file.");
                }
                
                powerBytes = data;
                combinedProgress.Maximum += 100;
                combinedProgress.NumberOfStages++; //Power Stage
                combinedProgress.Maximum += 100;
                combinedProgress.NumberOfStages++; //Power Stage check finished.
            }

            progress?.Report(combinedProgress);

            if (isUpdatingIO == true)
            {
                // Parameters are saved before the IO image is written; the write goes ahead
                // whatever this call returns.
                await SaveCurrentParameters(address).ConfigureAwait(false);

                await WriteIoTypeFirmwareFile(
                        address,
                        progress,
                        token,
                        FileLocations[Drives.Generation3.FileLocations.IoFirmware],
                        ioBytes!,
                        combinedProgress)
                    .ConfigureAwait(false);
            }

            // With both parts selected there are four stages, and the IO part has advanced
            // CurrentStage only once, so it is advanced again here to reach the power write stage.
            // With a single part the stage count is two and nothing changes.
            if (combinedProgress.NumberOfStages > 2)
            {
                combinedProgress.CurrentStage++;
            }

            if (isUpdatingPower == true)
            {
                await UpdatePowerStageAsync(address, progress, token, powerBytes!, combinedProgress).ConfigureAwait(false);
            }

            // Reached only when every selected part returned without throwing.
            combinedProgress.IsFinished = true;

            progress?.Report(combinedProgress);
        }

        /// <summary>
        /// True only when a reset reply arrives with IsOk. UpdatePowerStageAsync calls this after a
        /// completed update and does not use the result.
        /// </summary>
        public async Task<bool> Reset(DeviceAddress address)
        {
            var msg = _binaryFactory.Cmd30Reset(address, ref TX_ID, MaxResponseSize);

            var result = await ReadOptibusPayload<Cmd30ResetReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return result?.IsOk ?? false;
        }

        #endregion

        #region Parameter Reading/Writing methods

        public async Task<ObjectIdentifier?> ReadFirstParameter(DeviceAddress address, CancellationToken token)
        {
            // Groups are probed from 0 to 99 until one answers with a first parameter.
            // TraverseParameter throws when a group yields no parameter, which is treated here as
            // an empty group so that later groups are still tried.
            int groupNumber = 0, maxGroup = 100;
            // Stays null if all hundred groups fail, and null is then returned. For example, if
            // groups 0 and 1 give no parameter and group 2 answers, three requests are sent and
            // the group-2 parameter is returned.
            ObjectIdentifier? startParameter;
            do
            {
                //We will start at this parameter and traverse down by group.
                var idlParameter = new IdlParameterObject(groupNumber, 0, 0);

                //Now we call a method to get the first param of the group selected above,
                try
                {
                    startParameter = await TraverseParameter(address, idlParameter, token, TraverseMode.FirstParameterInGroup).ConfigureAwait(false);
                }
                catch (InvalidOperationException)
                {
                    startParameter = null;
                }

                //Now we'll increment to the next group
                groupNumber++;
                //And we'll repeat this until we get a valid object, or try and load through all possible groups.
            } while (groupNumber < maxGroup && startParameter is null);

            return startParameter;
        }
        /// <summary>
        /// Returns the next parameter 
        /// </summary>
        public Task<ObjectIdentifier?> ReadNextParameter(DeviceAddress address, ObjectIdentifier current, CancellationToken token)
        {
            // TraverseParameter throws instead of returning null, so a non-Ok answer or no answer
            // surfaces here as InvalidOperationException.
            return TraverseParameter(address, current, token, TraverseMode.NextParameter);
        }

        public Task<ObjectIdentifier?> ReadPreviousParameter(DeviceAddress address, ObjectIdentifier current, CancellationToken token)
        {
            // Same as ReadNextParameter but walks backwards, with the same failure behaviour.
            return TraverseParameter(address, current, token, TraverseMode.PreviousParameter);
        }

        /// <summary>
        /// Sends one traverse request from current in the given mode and returns the identifier in
        /// the reply. Only an Ok status counts: no reply, another payload type or a non-Ok status
        /// all throw InvalidOperationException, so although the return type is nullable a caller
        /// never receives null.
        /// </summary>
        private async Task<ObjectIdentifier?> TraverseParameter(DeviceAddress address, ObjectIdentifier current, CancellationToken token, TraverseMode mode = TraverseMode.NextParameter, TraverseOption option = TraverseOption.Continue)
        {
            ObjectIdentifier? foundParameter = null;

            var msg = _binaryFactory.Cmd14TraverseObjects(address, ref TX_ID, MaxResponseSize, objectIdentifier: current, mode: mode, OperationStatus: option);
            var val = await ReadOptibusPayload<Cmd14TraverseObjectsReceive>(msg, token).ConfigureAwait(false);
            if (val?.Status is ValueStatus.Ok)
            {
                foundParameter = val!.ObjectIdentifier;
            }

            if (foundParameter == null) throw new InvalidOperationException();

            return foundParameter;
        }

        public async Task<ValueWithStatus> ReadParameterValue(DeviceAddress address, ObjectIdentifier current,
            CancellationToken token)
        {
            // Reads a single value through the list form and returns its first entry; with no
            // reply that entry is ValueWithStatus.Timeout.
            var list = await ReadParameterValues(address, token, current).ConfigureAwait(false);

            return list![0];
        }

        /// <summary>
        /// All identifiers go in one extended read, and the reply's values are returned as the
        /// device sent them. With no reply the result is a one-element array holding
        /// ValueWithStatus.Timeout, whatever number of identifiers was asked for, so null is never
        /// returned despite the signature.
        /// </summary>
        public async Task<ValueWithStatus[]?> ReadParameterValues(DeviceAddress address, CancellationToken token, params ObjectIdentifier[] current)
        {
            if (current == null) throw new ArgumentNullException(nameof(current));

            var msg = _binaryFactory.Cmd11ReadObjectExtended(address, ref TX_ID, MaxResponseSize, objectIdentifier: current);
            var val = await ReadOptibusPayload<Cmd11ReadObjectExtendedReceive>(msg, token).ConfigureAwait(false);
            return val?.Values ?? new[] { ValueWithStatus.Timeout };
        }

        /// <summary>
        /// Returns the first info entry of a parameter-information reply. No reply throws
        /// InvalidOperationException. Any non-default overall status is reported as
        /// ParameterDoesNotExist whatever the real code, and TraverseParameterSet relies on that to
        /// skip missing parameters.
        /// </summary>
        public async Task<ObjectInfo> ReadParameterInfo(DeviceAddress address, ObjectIdentifier parameter,
            CancellationToken token)
        {
            if (parameter is null) throw new ArgumentNullException(nameof(parameter));

            var msg = _binaryFactory.Cmd13ReadObjectInfo(address, ref TX_ID, MaxResponseSize,
                RequestedItem.ParameterInformation, parameter);
            var val = await ReadOptibusPayload<Cmd13ObjectInfoReceive>(msg, token).ConfigureAwait(false);

            if (val == null)
                throw new InvalidOperationException();

            if (val.OverallStatus != default)
                throw new Gen3ErrorException(OptibusGen3ErrorCode.ParameterDoesNotExist);

            return val.Info[0];
        }

        [Obsolete("This method is used for reading parameter set while file is unavailable (10/01/2023)")]
        public async Task<ParameterItem[]> TraverseParameterSet(DeviceAddress address, IProgress<ProgressModel>? progress, CancellationToken token)
        {
            var startParameter = await ReadFirstParameter(address, token).ConfigureAwait(false);

            var lastParameter =
                await TraverseParameter(address, startParameter!, token, TraverseMode.PreviousGroup);

            ProgressModel model = new();
            if (startParameter is IdlParameterObject {Group: var minGroup})
            {
                if (lastParameter is IdlParameterObject {Group: var groups})
                {
                    model.Minimum = minGroup;
                    model.Maximum = groups + 1;
                    model.Current = 0;
                    model.IsIndeterminate = false;
                }
            }
            progress?.Report(model);

            // A missing or non-IDL start parameter gives an empty list, after the progress report
            // above.
            if (startParameter is not IdlParameterObject parameter)
                return Array.Empty<ParameterItem>();
            
            var parameterList = new List<ParameterItem>();
            {
                byte lastGroup = 0;
                // lastGroup follows the group of each parameter read, so the walk goes on while
                // groups do not decrease. It ends once ReadNextParameter yields a parameter in a
                // lower group than the one before, such as group 0 after group 9. Progress is
                // reported only when the group changes.
                while (lastGroup <= parameter.Group)
                {
                    if (lastGroup != parameter.Group)
                    {
                        lastGroup = parameter.Group;
                        model.Current = lastGroup;
                        progress?.Report(model);
                    }

                    // A ParameterDoesNotExist error skips this parameter, and the walk still moves
                    // on to the next; any other Gen3 error ends the walk.
                    try
                    {
                        var info = await ReadParameterInfo(address, parameter, token).ConfigureAwait(false);

                        if (info is not null)
                        {
                            // Parameters whose current value does not read back Ok are left out of
                            // the list, along with their sub-indexes.
                            if (info.Current.IsStatusOk)
                            {
                                var newParameter = new ParameterItem(parameter)
                                {
                                    ParameterId = parameter.ToString(),
                                    Minimum = info.Minimum,
                                    Maximum = info.Maximum,
                                    Default = info.FactoryDefault,
                                    UserDefault = info.UserDefault,
                                    Flags = info.Flags,
                                    UnitId = info.UnitsId,
                                    DecimalPlaces = info.Precision,
                                    NumberOfSubIndexes = info.NumberOfSubParameters,
                                    Type = info.Type,
                                    Format = info.DisplayFormat,
                                    DataType = info.DataType,
                                    Value = info.Current
                                };

                                parameterList.Add(newParameter);

                                if (newParameter.NumberOfSubIndexes > 0)
                                {
                                    await ReadSubIndexes(address, token, newParameter.NumberOfSubIndexes, parameter, parameterList).ConfigureAwait(false);
                                }
                            }
                        }

                    }
                    catch (Gen3ErrorException ex)
                    {
                        if (ex.Error != OptibusGen3ErrorCode.ParameterDoesNotExist)
                            throw;
                    }

                    // A non-IDL result ends the walk with InvalidOperationException, and so does a
                    // failed traverse.
                    var newParameter1 = await ReadNextParameter(address, parameter, token).ConfigureAwait(false);

                    if (newParameter1 is IdlParameterObject idlParameter)
                        parameter = idlParameter;
                    else
                        throw new InvalidOperationException();
                }

                // Current is set to Maximum so the bar ends full even when the last group read is
                // below it.
                model.Current = model.Maximum;
                model.IsFinished = true;
                progress?.Report(model);

                return parameterList.ToArray();
            }
        }

        /// <summary>
        /// Reads sub-indexes 1 up to the parent's count, one info request each, and appends those
        /// with an Ok current value, naming each as the parent followed by a dash and the index.
        /// Only the low byte of the count is used, so a count of 300 gives 44 sub-indexes. A
        /// missing sub-index throws out of this loop, so in TraverseParameterSet the remaining
        /// sub-indexes of that parent are not read before the walk moves on.
        /// </summary>
        private async Task ReadSubIndexes(DeviceAddress address, CancellationToken token, int numberOfSubIndexes, 
            IdlParameterObject parameter, List<ParameterItem> parameterList)
        {

            byte subIndexCount = (byte)(numberOfSubIndexes & 0xFF);

            for (byte index = 1; index <= subIndexCount; index++)
            {
                IdlParameterObject subIndex = new IdlParameterObject(parameter.Group, parameter.Parameter, index);

                var info = await ReadParameterInfo(address, subIndex, token).ConfigureAwait(false);

                if (info is not null)
                {
                    if (info.Current.IsStatusOk)
                    {
                        var newSubIndexParameter = new ParameterItem(subIndex) { ParameterId = $"{parameter}-{index}", 
                            Value = info.Current, 
                            Minimum = info.Minimum, 
                            Maximum = info.Maximum, 
                            Default = info.FactoryDefault, 
                            UserDefault = info.UserDefault, 
                            Flags = info.Flags, 
                            UnitId = info.UnitsId, 
                            DecimalPlaces = info.Precision, 
                            NumberOfSubIndexes = info.NumberOfSubParameters, 
                            Type = info.Type, 
                            Format = info.DisplayFormat, 
                            DataType = info.DataType };

                        parameterList.Add(newSubIndexParameter);
                    }
                }

            }
        }

        public async Task<ValueStatus> WriteParameter(DeviceAddress address, ObjectIdWithValue parameter, CancellationToken token)
        {
            // The list form throws NoResponseException instead of returning null, so the first
            // status is read directly.
            var val = await WriteParameters(address, token, parameter).ConfigureAwait(false);

            return val![0];
        }

        /// <summary>
        /// Sends every value in one write command. When a reply arrives, the cached value of each
        /// written object is invalidated in CommsLoopManager for this connection and address,
        /// whatever its own status, and the per-object statuses are returned. No reply of the write
        /// type throws NoResponseException.
        /// </summary>
        public async Task<ValueStatus[]?> WriteParameters(DeviceAddress address, CancellationToken token, params ObjectIdWithValue[] parameters)
        {
            var msg = _binaryFactory.Cmd12WriteObject(address, ref TX_ID, MaxResponseSize, parameters: parameters);
            var val = await ReadOptibusPayload<Cmd12WriteObjectReceive>(msg, token).ConfigureAwait(false);

            if (val != null)
            {
                foreach (var param in parameters)
                {
                    CommsLoopManager.InvalidateParameterValue(new DriveConnectionSettings(CommsConnection!.Settings,address), param.Obj);
                }
                return val.Statuses;
            }

            throw new NoResponseException("Failed to write parameter");
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Returns the reply payload only when it is of type T. No payload and a payload of another
        /// type both give null, so callers cannot tell the two apart; exceptions from
        /// SendOptibusMessage pass through.
        /// </summary>
        private async Task<T?> ReadOptibusPayload<T>(OptibusBinarySend msg, CancellationToken token) where T : PayloadReceive
        {
            var item = await SendOptibusMessage(msg, token).ConfigureAwait(false);
            if (item.Data is T response)
                return response;

            return default;
        }


        /// <summary>
        /// Always throws. Each listed error response maps to a ProgrammingException, and any other
        /// value, including Ok and Completed, throws ArgumentOutOfRangeException, so callers use it
        /// only with error statuses.
        /// </summary>
        public void ThrowCorrectProgrammingException(FirmwareUpdateResponse status)
        {
            switch (status)
            {
                case FirmwareUpdateResponse.ErrorInvalidState:
                    throw new ProgrammingException(ProgrammingStatus.DeviceMustBeInInhibitMode);
                case FirmwareUpdateResponse.ErrorIncompatible:
                    throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
                case FirmwareUpdateResponse.ErrorNoValidImage:
                case FirmwareUpdateResponse.ErrorInvalidRequest:
                    throw new ProgrammingException(ProgrammingStatus.InvalidUpdateMode);
                case FirmwareUpdateResponse.ErrorAccessDenied:
                    throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
                case FirmwareUpdateResponse.ErrorTimeout:
                    throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// States of the power-stage programming poll; the loop in UpdatePowerStageAsync ends only
        /// through Success or a thrown exception.
        /// </summary>
        private enum PsProgState
        {
            WaitingToStart,
            Programming,
            Success,
            Failed
        }



        /// <summary>
        /// Writes the power image with percentage progress, starts programming, then polls progress
        /// every 100 ms until the device reports Completed. Current is set to its value before
        /// polling plus PercentageDone, so starting from 200 a report of 40 shows 240. On
        /// completion it waits five seconds without cancellation and then resets the drive.
        /// </summary>
        private async Task UpdatePowerStageAsync(DeviceAddress address, IProgress<ProgressModel>? progress, CancellationToken token, byte[] powerBytes, ProgressModel combinedProgress)
        {

            var powerFileStatus = await WriteFileAsync(
                        address,
                        FileLocations[Drives.Generation3.FileLocations.PowerFirmware],
                        powerBytes!,
                        progress,
                        token,
                        combinedProgress,
                        usePercentage: true)
                    .ConfigureAwait(false);

            if (powerFileStatus != FileStatus.Ok && powerFileStatus != FileStatus.OkEof)
            {
                throw new FileWriteException(powerFileStatus, "Failed to write Power firmware");
            }

            // Programming starts only after the write closed with an accepted status; any response
            // other than Ok or Completed becomes a ProgrammingException.
            var progState = await ProgramPowerStage(address).ConfigureAwait(false);

            if (progState is not(FirmwareUpdateResponse.Ok or FirmwareUpdateResponse.Completed))
            {
                ThrowCorrectProgrammingException(progState);
                return;

            }


            combinedProgress.CurrentStage++;
            progress?.Report(combinedProgress);

            // Taken once, so each poll sets Current from the same base instead of adding
            // percentages on top of each other.
            var oldProgress = combinedProgress.Current;
            var psState = PsProgState.Programming;

            do
            {
                // Cancelling the token ends the poll through the TaskCanceledException that this
                // delay throws.
                await Task.Delay(100, token).ConfigureAwait(false);
                psState = PsProgState.Programming;
                // Each pass starts as Programming, so only a Completed status in this pass can end
                // the loop.
                var prog = await GetFirmwareProgress(address).ConfigureAwait(false);

                if (prog.IsOk)
                {
                    combinedProgress.Current = oldProgress + prog.PercentageDone;
                    progress?.Report(combinedProgress);

                    if (prog.Status == FirmwareUpdateResponse.Completed)
                    {
                        psState = PsProgState.Success;

                        BelsaBexCommunicationsLogger.LogInformation(
                            "Update succeeded, we will now reset the drive...");

                        // This pause ignores the token, so a cancel after completion still lets
                        // the reset go out.
                        await Task.Delay(5000, CancellationToken.None).ConfigureAwait(false);
                        //Reset the PS now.
                        await Reset(address).ConfigureAwait(false);
                    }
                }
                else
                {
                    // An error status is logged and mapped to a ProgrammingException. Unlike
                    // ThrowCorrectProgrammingException, invalid-request, no-valid-image and
                    // unlisted statuses all map to CannotSetToProgrammingMode here.
                    BelsaBexCommunicationsLogger.LogErrorMethod?.Invoke("Power firmware transfer returned status: {0} ", prog.Status.ToString());
                    switch (prog.Status)
                    {
                        case FirmwareUpdateResponse.ErrorTimeout:
                            throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
                        case FirmwareUpdateResponse.ErrorIncompatible:
                            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch);
                        case FirmwareUpdateResponse.ErrorInvalidState:
                            throw new ProgrammingException(ProgrammingStatus.DeviceMustBeInInhibitMode);
                        case FirmwareUpdateResponse.ErrorInvalidRequest:
                        case FirmwareUpdateResponse.ErrorNoValidImage:
                        case FirmwareUpdateResponse.ErrorAccessDenied:
                        default:
                        {
                            throw new ProgrammingException(ProgrammingStatus.CannotSetToProgrammingMode);
                        }
                    }
                }
            } while (psState is not PsProgState.Failed and not PsProgState.Success);
        }

        /// <summary>
        /// Writes an IO-type image, either IO or encoder firmware, with percentage progress and
        /// starts programming. On success it stops the connection and waits for the device to come
        /// back. A failure to program is logged and turned into a ProgrammingException.
        /// </summary>
        private async Task WriteIoTypeFirmwareFile(DeviceAddress address, IProgress<ProgressModel>? progress, CancellationToken token, string path, byte[] file, ProgressModel combinedProgress)
        {

            var ioFileStatus = await WriteFileAsync(
                        address,
                        path,
                        file,
                        progress,
                        token, 
                        combinedProgress,
                        usePercentage: true).ConfigureAwait(false);

            if (ioFileStatus != FileStatus.Ok && ioFileStatus != FileStatus.OkEof)
            {
                throw new FileWriteException(ioFileStatus, "Failed to write IO firmware");
            }


            //Start programming process
            if (CommsConnection == null) throw new ArgumentNullException(nameof(CommsConnection));
            // The connection is checked before programming starts, so a missing connection fails
            // before the device is told to program.
            var progState = await ProgramDevice(address).ConfigureAwait(false);

            if (progState is FirmwareUpdateResponse.Ok or FirmwareUpdateResponse.Completed)
            {
                //Normally you'd want to set this back to default, but as we aren't going to be able to connect immediately
                //We have to set this to false.

                await CommsConnection.Stop(false).ConfigureAwait(false);
                // Sixty tries with a 500 ms wait before each take at least 30 seconds; each try
                // also spends the time of its start and status request.
                var triesLeft = 60; // Try connecting for 30 seconds



                // Checked after the connection has been stopped, so with reconnect turned off the
                // connection is left stopped when this throws.
                if (!AttemptReconnectAfterIoUpdate)
                    throw new ProgrammingException(ProgrammingStatus.SuccessButNotReconnected, "IO was updated, but connection was not re-established (AttemptReconnectAfterIoUpdate == false)");
                

                // Advances onto the reconnect stage that UpdateDriveFirmwareAsync and
                // UpdateEncoderAsync count in their stage totals.
                combinedProgress.CurrentStage++;
                progress?.Report(combinedProgress);


                // Each try restarts the connection and asks for the firmware status, and an Ok
                // status ends the wait. A non-Ok status throws ProgrammingException, which the
                // first catch passes straight out; any other failure stops the connection again
                // and uses up one try.
                while (triesLeft > 0)
                {
                    // This delay sits outside the try, so a cancel leaves the wait as
                    // TaskCanceledException instead of being caught and retried.
                    await Task.Delay(500, token).ConfigureAwait(false);
                    try
                    {
                        await CommsConnection.Start().ConfigureAwait(false);

                        var prog = await GetFirmwareProgress(address).ConfigureAwait(false);

                        if (!prog.IsOk)
                        {
                            BelsaBexCommunicationsLogger.LogErrorMethod?.Invoke("IO bootloader returned status: {0} ", prog.Status.ToString());
                            ThrowCorrectProgrammingException(prog.Status);
                        }
                        else
                            break;
                    }
                    catch (ProgrammingException)
                    {
                        throw;
                    }
                    catch
                    {
                        await CommsConnection.Stop(false).ConfigureAwait(false);
                    }
                    triesLeft--;
                }


                //If we didn't get a success message from the bootloader after 30 seconds, it's not running
                //Also check the reconnect process for errors

                if (triesLeft == 0)
                {
                    // Breaks into an attached debugger before reporting that the device did not
                    // come back.
                    if (Debugger.IsAttached)
                        Debugger.Break();
                    throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
                }
            }
            else
            {

                // Reached when ProgramDevice gives a status other than Ok or Completed; the
                // connection is left running.
                BelsaBexCommunicationsLogger.LogErrorMethod?.Invoke("IO firmware transfer returned status: {0} ", progState.ToString());
                ThrowCorrectProgrammingException(progState);
            }
           
        }

        /// <summary>
        /// Reads the whole file into memory; File.OpenRead throws for a missing or unreadable path.
        /// </summary>
        private static byte[] GetFileBytes(string path)
        {
            using var fileStream = File.OpenRead(path);
            using var memStream = new MemoryStream();
            fileStream.CopyTo(memStream);
            return memStream.ToArray();
        }

        /// <summary>
        /// Reads a device file continuously and hands each chunk to dataAction as it arrives. Each
        /// request asks for three quarters of MaxResponseSize, which is 1536 bytes with the default
        /// of 2048. The loop runs while reads return Ok, and through a run of NoResponseException
        /// for up to loseCommsTimeout seconds, during which dataAction gets an empty array for each
        /// missed reply. The result is the last read status, with OkEof replaced by the close
        /// status.
        /// </summary>
        public async Task<FileStatus> StreamFileAsync(DeviceAddress address, string sourceFilePath, CancellationToken token, Action<byte[]>? dataAction, int loseCommsTimeout = 10)
        {
            // Only 1 to 30 seconds are accepted.
            if(loseCommsTimeout < 1  || loseCommsTimeout > 30)
                throw new ArgumentException("Lose comms timeout must be between 1 and 30 seconds inclusive", nameof(loseCommsTimeout));

            var fileInfo = await OpenFile(address, sourceFilePath, FileOperation.Read).ConfigureAwait(false);

            //Return early if we can't open the file
            var fileStatus = fileInfo.Status;

            if (fileStatus != FileStatus.Ok)
            {
                return fileStatus;
            }

            var fileHandle = fileInfo.Handle;


            using var crc = new Crc32();
            // Set at the first missed reply of a run and cleared by any reply, so the timeout
            // counts only unbroken silence.
            DateTime? firstErrorDateTime = null;

            var numberOfBytesToRead = (ushort)Math.Floor(MaxResponseSize * 0.75);

            do
            {
                try
                {
                    var msg = _binaryFactory.Cmd22FileRead(address, ref TX_ID, MaxResponseSize, handle: fileHandle, numberOfBytesToRead: numberOfBytesToRead);
                    var val = await ReadOptibusPayload<Cmd22FileReadReceive>(msg, token).ConfigureAwait(false);
                    fileStatus = val?.Status ?? FileStatus.Timeout;

                    // Any answer, even a non-Ok one, ends the current run of missed replies.
                    firstErrorDateTime = null;

                    // Data carried with OkEof is handed on too, as ReadFile keeps it; the loop then ends.
                    if (fileStatus is FileStatus.Ok or FileStatus.OkEof)
                    {
                        if (val?.Data?.Length > 0)
                        {
                            dataAction?.Invoke(val.Data);
                            crc.Append(val.Data);
                        }
                        else
                        {
                            // Ok with no data means nothing new is available yet, so the loop
                            // waits briefly and asks again.
                            await Task.Delay(10, token).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        // A status other than Ok or OkEof ends the loop after this wait, since the
                        // loop condition needs Ok or an open run of missed replies.
                        await Task.Delay(5, token).ConfigureAwait(false);
                    }

                    token.ThrowIfCancellationRequested();
                }
                catch (NoResponseException)
                {
                    // Keeps the time of the first miss; later misses in the same run leave it
                    // unchanged.
                    firstErrorDateTime ??= DateTime.UtcNow;
                    fileStatus = FileStatus.Timeout;

                    //Send empty data
                    dataAction?.Invoke(Array.Empty<byte>());
                }
                catch (TaskCanceledException)
                {
                    break;
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                
                //We've woken up after the timeout period and still haven't got a response
                if (firstErrorDateTime != null)
                {
                    // For example, with the default of 10 seconds, replies missing for 10.5
                    // seconds end the loop with Timeout as the status.
                    var dt = DateTime.UtcNow - firstErrorDateTime;
                    if (dt > TimeSpan.FromSeconds(loseCommsTimeout))
                    {
                        break;
                    }
                }

                // The poll delay follows every pass, error passes included; a cancel during it
                // ends the loop.
                try
                {
                    //Delay for the poll time
                    await Task.Delay(ScopePollDelay, token).ConfigureAwait(false);
                }
                catch (TaskCanceledException)
                {
                    break;
                }


            } while ((fileStatus == FileStatus.Ok || firstErrorDateTime != null) && token.IsCancellationRequested == false);

            

            // The file is closed with the checksum of every chunk received, even after a cancel or
            // a comms timeout. A failure while closing is ignored and the read status stands.
            try
            {
                var closeStatus = await CloseFile(address, crc, fileHandle).ConfigureAwait(false);

                if (fileStatus == FileStatus.OkEof)
                    fileStatus = closeStatus;
            }
            catch
            {
                // ignored
            }


            return fileStatus;
        }

        /// <summary>
        /// Reads a whole device file into fileDataStream, asking for up to ushort.MaxValue bytes
        /// per request. Maximum stays 0 and Current counts bytes written, since the size is not
        /// known in advance. Data that arrives with OkEof is written too, and the loop ends on the
        /// first status other than Ok, including the Timeout from a missed reply.
        /// </summary>
        public async Task<FileStatus> ReadFile(DeviceAddress address, string sourceFilePath, BinaryWriter fileDataStream, IProgress<ProgressModel>? progress = null, CancellationToken token = default)
        {
            ProgressModel progressModel = new ProgressModel();
            
            progressModel.Current = 0;
            //Assume the file size is unlimited!
            progressModel.Minimum = 0;
            progressModel.Maximum = 0;

            progress?.Report(progressModel); //Set this to zero early, so we can see status updates immediately

            FileStatus fileStatus;
            var fileInfo = await OpenFile(address, sourceFilePath, FileOperation.Read).ConfigureAwait(false);

            //Return early if we can't open the file
            fileStatus = fileInfo.Status;

            if (fileStatus != FileStatus.Ok)
            {
                return fileStatus;
            }

            var fileHandle = fileInfo.Handle;

            // Counts the bytes received; progress reports this figure.
            var dataLength = 0;

            using var crc = new Crc32();
            ushort numberOfBytesToRead = ushort.MaxValue;
            try
            {
                do
                {
                    try
                    {
                        var msg = _binaryFactory.Cmd22FileRead(address,
                            ref TX_ID, MaxResponseSize,
                            handle: fileHandle, numberOfBytesToRead: numberOfBytesToRead);

                        var val = await ReadOptibusPayload<Cmd22FileReadReceive>(msg, token).ConfigureAwait(false);
                        fileStatus = val?.Status ?? FileStatus.Timeout;

                        if ((fileStatus is FileStatus.Ok or FileStatus.OkEof) && val != null)
                        {
                            if (val.Data?.Length > 0)
                            {
                                fileDataStream.Write(val.Data);
                                crc.Append(val.Data);

                                dataLength += val.Data.Length;

                                progressModel.Current = dataLength;

                                progress?.Report(progressModel);
                            }
                        }
                    }
                    catch (NoResponseException)
                    {
                        // A missed reply ends the loop with Timeout, and the file is still closed
                        // below.
                        fileStatus = FileStatus.Timeout;
                    }
                } while (fileStatus == FileStatus.Ok);
            }
            catch (Exception e)
            {
                // Any other failure closes the file with the checksum so far, ignoring close
                // errors, and rethrows the original exception.
                BelsaBexCommunicationsLogger.LogError(e, "Failed to read file");
                try
                {
                    await CloseFile(address, crc, fileHandle).ConfigureAwait(false);
                }
                catch
                {
                    // ignored
                }
                throw;
            }

            // The normal path closes the file here, outside the catch, so it is closed once on
            // either path.
            var eofStatus = await CloseFile(address, crc, fileHandle).ConfigureAwait(false);

            //Prefix end of reading, so we can close the file off without losing the error status, when required.
            if (fileStatus == FileStatus.OkEof)
                fileStatus = eofStatus;

            progressModel.IsFinished = true;

            progress?.Report(progressModel);


            return fileStatus;
        }

        /// <summary>
        /// Writes data to a device file in chunks sized to the device's receive buffer, then closes
        /// it with the checksum of the acknowledged chunks. Progress goes into a new model or into
        /// combinedProgress, adding to its current value so that several transfers can share one
        /// range. An exception during the transfer is held until the file has been closed and is
        /// then rethrown. Otherwise the result is the last write status, with OkEof replaced by the
        /// close status.
        /// </summary>
        public async Task<FileStatus> WriteFileAsync(DeviceAddress address, string destinationFilePath, IEnumerable<byte> data, IProgress<ProgressModel>? progress = null, CancellationToken token = default, ProgressModel? combinedProgress = null, bool usePercentage = false)
        {

            var file = data.ToArray();
            var fileSize = file.Length;
            // When combinedProgress is given, its range stays as the caller set it and only
            // Current moves.
            var progressModel = combinedProgress ?? new ProgressModel
            {
                Current = 0,
                Minimum = 0,
                Maximum = usePercentage ? 100 : fileSize 
            };

            progress?.Report(progressModel);

            

            // Get the max transfer size
            var protocolInfoMsg = _binaryFactory.Cmd02ProtocolInfoPortInfo(address, ref TX_ID, MaxResponseSize);
            var protocolInfo = await ReadOptibusPayload<Cmd02ProtocolInfoReceive>(protocolInfoMsg, token).ConfigureAwait(false);
            // Without a port-info reply the buffer size falls back to 254 bytes.
            var transferBufferSize = (protocolInfo?.ProtocolInfo as PortInfo)?.RxBufferSize ?? 254;

            //Get overhead
            var msgOverHead = OptibusBinarySend.GetOverHeadSizeWithoutPayload(address) + 4 + 6;// base overhead + offset (uint) + i/o ref (ushort)

            // The payload per chunk is the buffer less the message overhead. With the 254-byte
            // fallback and, say, a base overhead of 12, each chunk carries 254 - 22 = 232 bytes.
            var sendingDataLength = transferBufferSize - msgOverHead;
            // Open the file
            var fileOpenStatus = await OpenFile(address, destinationFilePath, FileOperation.Write).ConfigureAwait(false);

            var fileStatus = fileOpenStatus.Status;


            if (fileStatus != FileStatus.Ok)
            {
                return fileStatus;
            }

            var fileHandle = fileOpenStatus.Handle;

            var currentProgress = 0;
            // The starting value of Current, so this transfer's progress is added after any
            // earlier stages.
            var beforeStartProgress = progressModel.Current;
            

            using var crc = new Crc32();


            //Keep track of any exception thrown during the transfer, so the file can still be closed
            Exception? firstException = null;

            try
            {
                try
                {
                    do
                    {
                        // Shrinks to the bytes still unsent for the last chunk; 500 bytes with
                        // 232-byte chunks go out as 232, 232 and 36. An empty source sends one
                        // empty chunk, and an Ok reply to it ends the transfer at once.
                        sendingDataLength = Math.Min(sendingDataLength, fileSize - currentProgress);
                        var nextData = new byte[sendingDataLength];
                        Array.Copy(file, currentProgress, nextData, 0, sendingDataLength);

                        var msg = _binaryFactory.Cmd23FileWrite(address,
                            ref TX_ID,
                            MaxResponseSize,
                            handle: fileHandle,
                            fileData: nextData);

                        try
                        {
                            var val = await ReadOptibusPayload<Cmd23FileWriteReceive>(msg, token).ConfigureAwait(false);
                            // A missed reply becomes Timeout and ends the loop; nothing is resent.
                            fileStatus = val?.Status ?? FileStatus.Timeout;

                            //progress main bar after status update
                            if (fileStatus is FileStatus.Ok or FileStatus.OkEof)
                            {
                                //Update crc
                                crc.Append(nextData);

                                // Progress and the checksum cover only chunks the device accepted.
                                currentProgress += sendingDataLength;

                                if(usePercentage)
                                {
                                    // Percentage of the file sent, rounded down: 232 of 500 bytes
                                    // gives floor(23200 / 500) = 46.
                                    var floatValue = (int)System.Math.Floor((double)(currentProgress * 100) / (double)fileSize);

                                    progressModel.Current = floatValue + beforeStartProgress;
                                }
                                else
                                {
                                    progressModel.Current = currentProgress + beforeStartProgress;
                                }
                                
                                progress?.Report(progressModel);

                                //We've finished writing, so setting the status like this skips out ANY extra exchanges with
                                if (currentProgress >= fileSize)
                                {
                                    // Ending on OkEof stops the loop without another exchange; the
                                    // status is later swapped for the close status.
                                    fileStatus = FileStatus.OkEof;
                                }
                            }

                            // Cancellation is checked only after a chunk's reply, so the chunk in
                            // flight finishes. The exception then reaches the outer catch and the
                            // file is still closed.
                            token.ThrowIfCancellationRequested();
                        }
                        catch (NoResponseException)
                        {
                            fileStatus = FileStatus.Timeout;
                        }

                        //Don't get stuck in an infinite loop.
                    } while (fileStatus == FileStatus.Ok);
                }
                catch (Exception e)
                {
                    // Logged here, then held by the outer catch so it can be rethrown after the
                    // close.
                    BelsaBexCommunicationsLogger.LogError(e, "Failed to write file");
                    throw;
                }
            }
            catch (Exception ex)
            {
                firstException = ex;
            }

            // Sent on success and failure alike, so the close goes out even when the transfer
            // threw.
            var closeStatus = await CloseFile(address, crc, fileHandle).ConfigureAwait(false);

            //Prefix the status with the end of file, so we can close the file off without losing the error status, when required.
            if (fileStatus == FileStatus.OkEof)
            {
                fileStatus = closeStatus;
            }

            if (firstException is not null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace rather
                // than starting one at this point.
                ExceptionDispatchInfo.Capture(firstException).Throw();
            }

            return fileStatus;
        }


        /// <summary>
        /// Result of an open request; Handle is 0 whenever Status is not Ok.
        /// </summary>
        private record OpenFileInfo(FileStatus Status, ushort Handle);


        /// <summary>
        /// Opens a device file for reading or writing without cancellation. A missed reply gives
        /// Timeout with handle 0. A CommandNotSupported error becomes NotSupportedException, and
        /// any other Gen3 error passes through.
        /// </summary>
        private async Task<OpenFileInfo> OpenFile(DeviceAddress address, string sourceFilePath, FileOperation operation)
        {
            var openFileMsg = _binaryFactory.Cmd20FileOpen(address, ref TX_ID, MaxResponseSize, openFilePath: sourceFilePath, operation: operation);

            try
            {
                var openFileVal = await ReadOptibusPayload<Cmd20FileOpenReceive>(openFileMsg, CancellationToken.None)
                    .ConfigureAwait(false);
                var status = openFileVal?.Status ?? FileStatus.Timeout;
                var handle = (ushort)0;
                if (status == FileStatus.Ok && openFileVal is not null)
                {
                    handle = openFileVal.FileHandle;
                }

                return new OpenFileInfo(status, handle);
            }
            catch (NoResponseException)
            {
                return new OpenFileInfo(FileStatus.Timeout, 0);
            }
            catch (Gen3ErrorException eex)
            {
                if (eex.Error == OptibusGen3ErrorCode.CommandNotSupported)
                {
                    throw new NotSupportedException();
                }

                throw;
            }
        }

        /// <summary>
        /// Sends the close for the handle together with the checksum taken from crc through
        /// GetHashAndReset; no reply of the close type gives Timeout.
        /// </summary>
        private async Task<FileStatus> CloseFile(DeviceAddress address, Crc32 crc, ushort handle)
        {
            var checkSum = crc.GetHashAndReset();
            var closeFileMsg = _binaryFactory.Cmd21FileClose(address, ref TX_ID, MaxResponseSize, handle: handle, crc: checkSum);
            var closeVal = await ReadOptibusPayload<Cmd21FileCloseReceive>(closeFileMsg, CancellationToken.None).ConfigureAwait(false);

            return closeVal?.Status ?? FileStatus.Timeout;

        }

        /// <summary>
        /// A null, empty or whitespace path throws ArgumentNullException before anything is sent;
        /// no reply gives Timeout.
        /// </summary>
        public async Task<FileStatus> DeleteFile(DeviceAddress address, string path)
        {
            if (string.IsNullOrWhiteSpace(path)) throw new ArgumentNullException(nameof(path));

            var msg = _binaryFactory.Cmd26FileDelete(address, ref TX_ID, MaxResponseSize, filePath: path);
            var rx = await ReadOptibusPayload<Cmd26FileDeleteReceive>(msg, CancellationToken.None).ConfigureAwait(false);

            return rx?.Status ?? FileStatus.Timeout;
        }

        #endregion



    }

}

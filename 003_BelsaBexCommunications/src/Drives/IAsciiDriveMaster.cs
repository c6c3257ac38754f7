/*
 * Declares the drive operations a Gen1 or Gen2 master carries out: parameter reads and writes,
 * control commands, status and display reads, PLC programs, scope capture, firmware updates and
 * drive naming. Nearly every method takes a drive address first and a CancellationToken last, and
 * long jobs over many parameters, files or firmware images also take an IProgress<ProgressModel>.
 * Results of one call feed others: WriteParameterSet accepts the Gen2BulkParameterSet type that
 * ReadParameterSet and ReadUserDefaults return, and the firmware methods take the DriveInformation
 * type that ReadDriveInformation and CheckForDriveInProgrammingMode return.
 */
namespace BelsaBex.Communications.Drives
{
    using BelsaBex.Communications.DataContainers.DisplayData;
    using BelsaBex.Communications.DataContainers.StatusData;
    using BelsaBex.Communications.Discovery;
    using BelsaBex.Communications.Enums;
    using BelsaBex.Communications.Firmware.Generation_2;
    using BelsaBex.Communications.Messages.OptibusAscii;
    using BelsaBex.Communications.Parameters;
    using BelsaBex.Communications.Utils;

    /// <summary>
    /// The jobs a Gen1 or Gen2 drive master offers over the Optibus ASCII protocols. A job that a
    /// generation lacks throws NotSupportedException.
    /// </summary>
    internal interface IAsciiDriveMaster
    {
        Gen2FileHelper FileHelper { get; }

        /// <summary>
        /// Besides the address, this needs the drive's id code, as SetDriveToUpdateMode does.
        /// </summary>
        Task<string> ReadSerialNumber(int driveAddress, int driveIdCode, CancellationToken token);

        /// <summary>
        /// Names a parameter by group, parameter and sub-parameter number; WriteSingleParameter
        /// uses the same three numbers and writes one int value.
        /// </summary>
        Task<ReadSingleParameterValues> ReadSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, CancellationToken token);

        Task WriteSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, int valueToWrite, CancellationToken token);

        /// <summary>
        /// Writes many values in one call and reports progress, unlike WriteSingleParameter.
        /// </summary>
        Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite, IProgress<ProgressModel> progress, CancellationToken token);

        Task Start(int driveAddress, CancellationToken token);

        Task Stop(int driveAddress, CancellationToken token);

        Task Reset(int driveAddress, CancellationToken token);

        Task FactoryDefault(int driveAddress, CancellationToken token);

        Task WriteSpeedReference(int driveAddress, int speedReference, CancellationToken token);

        Task Ping(int driveAddress, CancellationToken token);

        Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token);

        Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token);

        /// <summary>
        /// Needs a Gen2DriveTypeInfo from the caller besides the address.
        /// </summary>
        Task<DriveInformation> ReadDriveInformation(int driveAddress, Gen2DriveTypeInfo driveInfo, CancellationToken token);

        Task Wink(int driveAddress, CancellationToken token);

        /// <summary>
        /// Takes no drive address, unlike the other methods.
        /// </summary>
        Task<DriveInformation> CheckForDriveInProgrammingMode(CancellationToken token);

        Task<Gen2BulkParameterSet> ReadParameterSet(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token);

        Task<Gen2BulkParameterSet> ReadUserDefaults(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token);

        Task<int[]> ReadParameterInBulk(int driveAddress, int index, CancellationToken token);

        /// <summary>
        /// Takes the drive code and size rating besides the parameter set itself.
        /// </summary>
        Task WriteParameterSet(int driveAddress, Gen2BulkParameterSet parameterSet, int driveCode, int driveSizeRating, IProgress<ProgressModel> progress, CancellationToken token);

        Task ClearUserDefaults(int driveAddress, CancellationToken token);

        Task SaveUserDefaults(int driveAddress, CancellationToken token);

        Task<int[]> ReadReadOnlyParameters(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token);

        Task<PLC.Gen2PlcParameterInfo> ReadPlcInformation(int driveAddress, CancellationToken token);

        Task ErasePlcProgram(int driveAddress, CancellationToken token);

        Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile fileBytes, IProgress<ProgressModel> progress, CancellationToken token);

        Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token);

        Task<PLC.Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token);

        Task<bool> IsScopeTriggerDataAvailable(int driveAddress, CancellationToken token);

        Task<Scope.ScopeSettings> ReadScopeSettings(int driveAddress, CancellationToken token);

        /// <summary>
        /// The four channel indices are separate byte arguments, as in ReadChannelValues.
        /// </summary>
        Task<Scope.GenScopeTriggerData> ReadScopeTriggerData(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, IProgress<ProgressModel> progress, CancellationToken token);

        /// <summary>
        /// Takes a ScopeSettings, the type that ReadScopeSettings returns.
        /// </summary>
        Task<Scope.Gen2ScopeData> SetupTriggerInDrive(int driveAddress, Scope.ScopeSettings settingsForTrigger, CancellationToken token);

        Task<Scope.Gen2ScopeData> ReadChannelValues(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, CancellationToken token);

        /// <summary>
        /// Here and in the next two methods the progress argument comes first rather than just
        /// before the token, so positional callers must keep that order.
        /// </summary>
        Task UpdateFirmware(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string ioFirmwareFilePath, string powerStageFilePath, bool keepCurrentSettings, DriveInformation driveInfo, CancellationToken token);

        Task<DataContainers.FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFiles(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string folderPath, DriveInformation driveInfo, CancellationToken token);

        Task SetupNewDrive(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string ioFirmwareFilePath, string powerStageFilePath, DataContainers.NewDriveInformation newDriveInformation, DriveInformation driveInfo, CancellationToken token);

        /// <summary>
        /// DriveMode is a flags type, so modeToSetTo may combine Prog1 and Prog2.
        /// </summary>
        Task SetDriveToUpdateMode(int driveAddress, int driveIdCode, DriveMode modeToSetTo, CancellationToken token);

        Task WriteBytesToDisplay(int driveAddress, byte[] bytes, CancellationToken token);

        Task WriteMessageToDisplay(int driveAddress, string msg, CancellationToken token);

        Task ClearMessageFromDisplay(int driveAddress, CancellationToken token);

        Task UserDefault(int driveAddress, CancellationToken token);

        Task<string> ReadDriveName(int driveAddress, CancellationToken token);

        Task WriteDriveName(int driveAddress, string driveName, CancellationToken token);

        /// <summary>
        /// Takes the current IdlParameterObject and a TraverseOperation, and returns another
        /// IdlParameterObject.
        /// </summary>
        Task<IdlParameterObject> Traverse(int address, IdlParameterObject currentParameter, TraverseOperation operation, CancellationToken token);
    }
}

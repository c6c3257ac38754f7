/*
 * Drives first-generation "Plus" units over the ASCII Optibus protocol. Each public operation
 * checks the drive address, builds a request with the Gen1 message factory, sends it with
 * SendOptibusMessage and maps the typed reply into the shared data containers. Several reads build
 * on ReadSingleParameter: the drive type, serial number and drive information come from fixed
 * group/parameter/sub-parameter reads. Their Boundary, Decimal, DisplaySymbol and CurrentValue
 * fields are split into nibbles, digits and scaled values. ReadDriveInformation chains those reads
 * in a fixed order and packs size, voltage index and power position into one rating code, while
 * operations this generation lacks throw NotSupportedException.
 */
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Utils;
using System.Threading;

namespace BelsaBex.Communications.Drives.Generation1;

/// <summary>
/// Keeps no per-drive state, so every call takes the bus address of the drive it targets and
/// several drives can share one instance and connection.
/// </summary>
internal class Gen1DriveMaster : OptibusDevice, IAsciiDriveMaster
{
    /// <summary>
    /// One factory serves every request; it only builds outgoing messages, and replies come back
    /// typed through the generic argument of SendOptibusMessage.
    /// </summary>
    private readonly OptibusMessageGen1Factory _obusGen1Factory = new();
    /// <summary>
    /// Exposes a file helper configured with the Ots1 RSA key set; nothing else in this class reads
    /// it.
    /// </summary>
    public Gen2FileHelper FileHelper { get; } = new(Gen2RsaKeys.Ots1RsaKeys);

    /// <summary>
    /// The connection is handed straight to the base device, which owns the transport.
    /// </summary>
    internal Gen1DriveMaster(CommsConnection connection) : base(connection) { }

    /// <summary>
    /// Accepts 0 to 63 plus the two extra addresses 71 and 85; for example 63 and 71 pass, while 64
    /// or 72 throw. Every public Gen1 operation calls this first.
    /// </summary>
    private void AddressInRangeTest(int address)
    {
        // Negatives are rejected here with their own message, so the switch below only ever sees 0
        // or more.
        if (address < 0) throw new ArgumentException("Address cannot be less than 0");

        switch (address)
        {
            // Because negatives already threw, this relational pattern means exactly 0 to 63.
            case < 64:
            case 71:
            case 85: break;
            default: throw new ArgumentException("Address cannot be greater than 63");
        }
    }

    /// <summary>
    /// Reads group 2, parameter 40, sub 0 and keeps only bits 4 to 7 of Boundary as the ID code;
    /// the drive type is always reported as Plus.
    /// </summary>
    public async Task<Gen2DriveTypeInfo> ReadOptidriveType(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var response = await ReadSingleParameter(driveAddress, 2, 40, 0, token).ConfigureAwait(false);
        // The nibble is masked but not shifted, so the ID code stays a multiple of 16; a Boundary
        // of 0x35 gives 0x30, i.e. 48.
        var boundaryTopNibble = response.Boundary & 0xF0;

        return new Gen2DriveTypeInfo
        {
            DriveType = OptiDriveType.Plus,
            IdCode = boundaryTopNibble
        };
    }

    /// <summary>
    /// Builds the serial number from sub-parameters 0 and 1 of group 0, parameter 30, read one
    /// after the other.
    /// </summary>
    public async Task<string> ReadSerialNumber(int driveAddress, int driveIdCode, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var part1Response = await ReadSingleParameter(driveAddress, 0, 30, 0, token).ConfigureAwait(false);
        var part2Response = await ReadSingleParameter(driveAddress, 0, 30, 1, token).ConfigureAwait(false);
        // Boundary is padded to two digits and CurrentValue to four; Boundary 5 and value 1234
        // give "051234".
        string serialNumberPart1 = $"{part1Response.Boundary:D02}{part1Response.CurrentValue:D4}";
        // Second half pads the value to three digits instead; Boundary 7 and value 89 give
        // "07089", so the full serial becomes "05123407089".
        string serialNumberPart2 = $"{part2Response.Boundary:D2}{part2Response.CurrentValue:D3}";
        string serialNumber = $"{serialNumberPart1}{serialNumberPart2}";
        return serialNumber;
    }

    /// <summary>
    /// Every single-value read in this class goes through here, so the unpacking in
    /// ReadOptidriveType, ReadSerialNumber and ReadDriveInformation all depends on this mapping of
    /// the Y-command reply.
    /// </summary>
    public async Task<ReadSingleParameterValues> ReadSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdYReadParameterValueSend(driveAddress, groupNumber, parameterNumber, subParameterNumber);
        var response = await SendOptibusMessage<Gen1CmdYReadParameterValueReceive>(request, token).ConfigureAwait(false);

        // SignFlag is derived rather than read: a minimum above the maximum, such as Min 100 and
        // Max 50, sets it. Unit and DisplaySymbol both receive the same display symbol.
        var rspv = new ReadSingleParameterValues
        {
            Id = new IdlParameterObject(groupNumber, parameterNumber, subParameterNumber),
            CurrentValue = response.CurrentValue,
            Max = response.MaxValue,
            Min = response.MinValue,
            Boundary = response.Boundary,
            Decimal = response.DecimalPlaces,
            DisplaySymbol = response.DisplaySymbol,
            SignFlag = response.MinValue > response.MaxValue,
            Unit = response.DisplaySymbol
        };

        return rspv;
    }

    /// <summary>
    /// The address check runs before any task exists, so a bad address throws straight from this
    /// call instead of faulting the returned task; the same holds for every other non-async
    /// operation here.
    /// </summary>
    public Task WriteSingleParameter(int driveAddress, int groupNumber, int parameterNumber, int subParameterNumber, int valueToWrite, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdVWriteParameterValueSend(driveAddress, groupNumber, parameterNumber, valueToWrite);
        return SendOptibusMessage<Gen1CmdVWriteParameterValueReceive>(request, token);
    }

    /// <summary>
    /// Writes the list one entry at a time with the O command, then sends a closing O command,
    /// reporting progress on a 0 to 100 scale.
    /// </summary>
    public async Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite, IProgress<ProgressModel> progress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0
        };
        // Progress is optional; the same ProgressModel instance is reported each time with Current
        // updated in place, and the first report carries the initial Current before any write.
        progress?.Report(progressModel);
        for (int i = 0; i < valuesToWrite.Length; i++)
        {
            var parameter = valuesToWrite[i];
            var request = _obusGen1Factory.CmdOWriteParameterListSend(driveAddress, parameter.GroupNumber, parameter.ParameterNumber, parameter.ParameterValue);
            var response = await SendOptibusMessage<Gen1CmdOWriteParameterListReceive>(request, token).ConfigureAwait(false);
            // A null reply stops the loop with NoResponseException, so later entries and the
            // closing command are not sent.
            if (response == null) throw new Exceptions.NoResponseException("No response to write list command");
            // Integer percentage of entries done: with three entries the reports read 33, 66 and
            // 100. An empty array skips the loop, so no division by zero happens.
            progressModel.Current = (i + 1) * 100 / valuesToWrite.Length;
            progress?.Report(progressModel);
        }

        // After the entries, a fixed write to group 22, parameter 0 with value 0 is sent; its
        // reply is discarded and progress is forced to 100.
        var endRequest = _obusGen1Factory.CmdOWriteParameterListSend(driveAddress, 22, 00, 0);
        _ = await SendOptibusMessage<Gen1CmdOWriteParameterListReceive>(endRequest, token).ConfigureAwait(false);
        progressModel.Current = 100;
        progress?.Report(progressModel);
    }

    /// <summary>
    /// Start, Stop, Reset and FactoryDefault below all take only the address and return the send
    /// task as is.
    /// </summary>
    public Task Start(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdRStartDriveSend(driveAddress);
        return SendOptibusMessage<Gen1CmdRStartDriveReceive>(request, token);
    }

    public Task Stop(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdSStopDriveSend(driveAddress);
        return SendOptibusMessage<Gen1CmdSStopDriveReceive>(request, token);
    }

    public Task Reset(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdXResetSend(driveAddress);
        return SendOptibusMessage<Gen1CmdXResetReceive>(request, token);
    }

    public Task FactoryDefault(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdNFullDefaultSend(driveAddress);
        return SendOptibusMessage<Gen1CmdNFullDefaultReceive>(request, token);
    }

    /// <summary>
    /// The speed reference is passed to the factory unchanged; any scaling is left to the caller
    /// and the message builder.
    /// </summary>
    public Task WriteSpeedReference(int driveAddress, int speedReference, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.CmdPWriteSpeedReferenceSend(driveAddress, speedReference);
        return SendOptibusMessage<Gen1CmdPWriteSpeedReferenceReceive>(request, token);
    }

    /// <summary>
    /// The reply type is the base receive interface, so any well-formed reply counts as a
    /// successful ping.
    /// </summary>
    public Task Ping(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var request = _obusGen1Factory.Ping(driveAddress);
        return SendOptibusMessage<IOptibusMessageReceive>(request, token);
    }

    /// <summary>
    /// Needs two exchanges in order, the T status request and then the Q display-value-2 request,
    /// and merges both replies into one status record.
    /// </summary>
    public async Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var reqStatus = _obusGen1Factory.CmdTStatusRequestSend(driveAddress);
        var statusReceiveMessage = await SendOptibusMessage<Gen1CmdTStatusRequestReceive>(reqStatus, token).ConfigureAwait(false);

        var reqDisplayValue2 = _obusGen1Factory.CmdQDisplayValue2Send(driveAddress);
        var displayValue2Message = await SendOptibusMessage<Gen1CmdQDisplayValue2Receive>(reqDisplayValue2, token).ConfigureAwait(false);

        var results = new DriveStatusData
        {
            Status = IntToDriveStatus(statusReceiveMessage.DriveStatus),
            TripCode = statusReceiveMessage.TripCode,
            ControlMode = displayValue2Message.OperationMode,
            DigitalInput = displayValue2Message.DigitalInputStatusAndRelayOutputStatus & 0b00001111,
            MotorSpeed = displayValue2Message.MotorSpeed,
            RelayStatus = displayValue2Message.DigitalInputStatusAndRelayOutputStatus >> 7,
            ConfigurationRegister = ConfigurationRegisterFlags.Undefined,
            MaximumSpeed = displayValue2Message.MaxSpeedLimit,
            ScalingSourceRegister = 0,
            SupportKeypadSpeed = statusReceiveMessage.DriveStatus != 2 &&
                                 displayValue2Message.OperationMode is 1 or 2
        };

        return results;

    }

    /// <summary>
    /// Maps the five status codes this generation reports (0 to 3 and 9); any other code is logged
    /// and then thrown as ArgumentOutOfRangeException.
    /// </summary>
    private LegacyDriveStatus IntToDriveStatus(int statusInt)
    {
        switch (statusInt)
        {
            case 0x00: return LegacyDriveStatus.Stopped;
            case 0x01: return LegacyDriveStatus.Running;
            case 0x02: return LegacyDriveStatus.StandByActive;
            case 0x03: return LegacyDriveStatus.AutoTuneActive;
            case 0x09: return LegacyDriveStatus.Tripped;
            default:
                BelsaBexCommunicationsLogger.LogError("Undefined status value {status}", statusInt);
                throw new ArgumentOutOfRangeException(paramName: nameof(statusInt), $"Unknown status of {statusInt} for plus drive");
        }
    }

    /// <summary>
    /// The A display-value reply is required, while the Q display-value-2 reply is optional: if
    /// that second exchange throws anything, its fields fall back to 0.
    /// </summary>
    public async Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var req = _obusGen1Factory.CmdADisplayValueSend(driveAddress);
        var statusReceiveMessage = await SendOptibusMessage<Gen1CmdADisplayValueReceive>(req, token).ConfigureAwait(false);

        Gen1CmdQDisplayValue2Receive displayValue2Response;
        try
        {
            var req2 = _obusGen1Factory.CmdQDisplayValue2Send(driveAddress);
            displayValue2Response = await SendOptibusMessage<Gen1CmdQDisplayValue2Receive>(req2, token).ConfigureAwait(false);
        }
        catch
        {
            // Any exception is swallowed here, so a drive that fails the Q request still yields
            // display data from the A reply alone.
            displayValue2Response = null;
        }

        var response = new DriveDisplayDataGen1
        {
            MotorSpeed = statusReceiveMessage.MotorSpeed,
            PowerUnit = (PowerUnit)(statusReceiveMessage.PowerUnit == 1 ? 1 : 0),
            DriveTemperature = displayValue2Response?.DriveTemperature ?? 0,
            MotorCurrent = statusReceiveMessage.MotorCurrent,
            MotorPolePairs = statusReceiveMessage.MotorPolePairs,
            MotorOutputPower = statusReceiveMessage.RealTimePower,
            SpeedRangeScaling = statusReceiveMessage.SpeedRangeScaling,
            DigitalInput = displayValue2Response?.DigitalInputStatusAndRelayOutputStatus & 0b00001111 ?? 0,
            RelayStatus = displayValue2Response?.DigitalInputStatusAndRelayOutputStatus >> 7 ?? 0,
            MaximumSpeed = displayValue2Response?.MaxSpeedLimit ?? 0,
            ControlMode = displayValue2Response?.OperationMode ?? 0,
        };

        return response;
    }

    /// <summary>
    /// Issues its reads in a fixed order: type, size/rating (the same parameter the type read
    /// uses), IO firmware, power-stage firmware, and finally the serial number inside the
    /// initializer.
    /// </summary>
    public async Task<DriveInformation> ReadDriveInformation(int driveAddress, Gen2DriveTypeInfo driveInfo, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);
        var opti = await ReadOptidriveType(driveAddress, token).ConfigureAwait(false);
        var sizeAndRatingInfo = await ReadSingleParameter(driveAddress, 2, 40, 0, token).ConfigureAwait(false);
        var ioFirmwareInfo = await ReadSingleParameter(driveAddress, 0, 28, 0, token).ConfigureAwait(false);
        var psFirmwareInfo = await ReadSingleParameter(driveAddress, 0, 29, 0, token).ConfigureAwait(false);

        //Parse Size and Rating info
        int size = (sizeAndRatingInfo.Decimal & 0b11110000) / 16;
        // Voltage index is taken straight from the display symbol and later occupies bits 8 to 11
        // of the rating code.
        int voltageIdx = sizeAndRatingInfo.DisplaySymbol;
        // The low nibble of Decimal gives the decimal places; Decimal 0x22 with CurrentValue 150
        // gives size 2 and power 1.50.
        decimal power = sizeAndRatingInfo.CurrentValue / (decimal)Math.Pow(10, sizeAndRatingInfo.Decimal & 15);
        PowerUnit unit;
        // A low Boundary nibble of 1 means horsepower; every other value is treated as kilowatts.
        if ((sizeAndRatingInfo.Boundary & 15) == 1) { unit = PowerUnit.Hp; }
        else { unit = PowerUnit.Kw; }

        // Power is scaled to hundredths and truncated to match the lookup table; 1.50 kW becomes
        // 150, which is index 1 in the size-2 kW list.
        int powerRatingIdx = CalculatePowerRatingIndex((int)(power * 100), size, unit);

        // A lookup that returned -1 is packed as is; for a match, size 2, voltage index 2 and
        // power index 1 give 0x2201 (8705).
        int ratingCode = GetPowerRatingCode(size, voltageIdx, powerRatingIdx);
        // Firmware versions are rebuilt from the Decimal and Boundary fields of parameters 28 and
        // 29, while the checksums come from CurrentValue.
        decimal ioVersion = GetVersion(ioFirmwareInfo.Decimal, ioFirmwareInfo.Boundary);
        decimal psVersion = GetVersion(psFirmwareInfo.Decimal, psFirmwareInfo.Boundary);
        var driveInformation = new DriveInformation
        {
            Address = driveAddress,
            SerialNumber = await ReadSerialNumber(driveAddress, 0, token).ConfigureAwait(false),
            IoFirmwareVersion = ioVersion,
            IoChecksum = ioFirmwareInfo.CurrentValue,
            PsFirmwareVersion = psVersion,
            PsChecksum = psFirmwareInfo.CurrentValue,
            DefaultParameterIndex = 0,
            RatingCode = ratingCode,
            PowerRating = power,
            PowerUnit = unit,
            DriveType = OptiDriveType.Plus,
            IdCode = opti.IdCode,
            //Current version of plus doesn't support OPST mode
            Mode = DriveMode.Normal, 
            DriveName = string.Empty   
        };
        return driveInformation;
    }

    /// <summary>
    /// Size lands in bits 12 and up, voltage index in bits 8 to 11 and power index in the low byte,
    /// so fields only stay apart while each fits its slot.
    /// </summary>
    private int GetPowerRatingCode(int size, int voltageIndex, int powerRatingIndex) =>
        (size << 12) + (voltageIndex << 8) + powerRatingIndex;
    /// <summary>
    /// Decimal supplies the high byte and Boundary the low byte of a count in hundredths; Decimal 1
    /// with Boundary 4 gives 260, i.e. version 2.60.
    /// </summary>
    private decimal GetVersion(int dp, int boundary) =>
        (decimal)((dp << 8) + boundary) / 100;

    /// <summary>
    /// Will only support 380 - 500 series drives as new commands are required for 660v drives.
    /// Unable to test on 660v, so ruled out implementing.
    /// Refer to sequence B003 in the commissonining guide for more information
    /// Models 660v seem to be designated by 38 and 39 instead of 22 and 23 for 380-500 series
    /// </summary>
    private static int CalculatePowerRatingIndex(int power, int size, PowerUnit unit)
    {
        // Rebuilt on each call. Keys are frame sizes 1 to 6, and each size lists kW and hp ratings
        // in hundredths, ascending and of equal length, so one index names the same rating in
        // either unit.
        Dictionary<int, Dictionary<PowerUnit, int[]>> sizeAndDriveTypes = new Dictionary<int, Dictionary<PowerUnit, int[]>>
        {
            {1, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{37,75,150 } },
                {PowerUnit.Hp, new int[]{50,100,150 } },
            } },
            {2, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{75,150,220,400 } },
                {PowerUnit.Hp, new int[]{100,200,300,550 } },
            } },
            {3, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{300,400,550,750,1100,1500 } },
                {PowerUnit.Hp, new int[]{400,550,750,1000,1500,2000 } },
            } },
            {4, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{750,1100,1500,1850,2200,3000,3700 } },
                {PowerUnit.Hp, new int[]{1000,1600,2000,2500,3000,4000,5000 } },
            } },
            {5, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{2200,3000,3700,4500,5500,7500,9000 } },
                {PowerUnit.Hp, new int[]{3000,4000,5000,6000,7500,10000,12000 } },
            } },
            {6, new Dictionary<PowerUnit, int[]> {
                {PowerUnit.Kw, new int[]{11000,13200,16000 } },
                {PowerUnit.Hp, new int[]{14500,17500,21000 } },
            } }
        };

        // A size outside 1 to 6 is logged and gives -1 instead of throwing.
        if (!sizeAndDriveTypes.TryGetValue(size, out var sizeAndDriveType))
        {
            BelsaBexCommunicationsLogger.LogError("Invalid size. Size: {size}", size);
            return -1;
        }

        // Lookup power unit
        if (!sizeAndDriveType.TryGetValue(unit, out var unitPowerRatings))
        {
            // Every size in the table defines both units, so only a PowerUnit value other than Kw
            // or Hp reaches this branch.
            BelsaBexCommunicationsLogger.LogError("Invalid unit. Size: {size}, Unit: {unit}", size, unit);
            return -1;
        }

        // Get the index of power in the hp/Kw index
        var index = Array.IndexOf(unitPowerRatings, power);
        // Only an exact match counts: 1.499 kW truncates to 149, finds no entry, and the -1 from
        // IndexOf is logged and returned.
        if (index < 0)
        {
            BelsaBexCommunicationsLogger.LogError("Cannot calculate rating index for power = {power}, size = {size}, unit = {unit}", power / 100, size, unit.ToString().ToUpper());
        }
    
        // Callers receive either a zero-based position in the unit list or -1, and this method
        // never throws.
        return index;
    }

    #region NotSupported
    /// <summary>
    /// Every member in this region throws NotSupportedException directly when called rather than
    /// returning a faulted task, so callers must catch at the call site.
    /// </summary>
    public Task Wink(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<DriveInformation> CheckForDriveInProgrammingMode(CancellationToken token) => throw new NotSupportedException();
    public Task<Gen2BulkParameterSet> ReadParameterSet(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task<Gen2BulkParameterSet> ReadUserDefaults(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task<int[]> ReadParameterInBulk(int driveAddress, int index, CancellationToken token) => throw new NotSupportedException();
    public Task WriteParameterSet(int driveAddress, Gen2BulkParameterSet parameterSet, int driveCode, int driveSizeRating, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task ClearUserDefaults(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task SaveUserDefaults(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<int[]> ReadReadOnlyParameters(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task<PLC.Gen2PlcParameterInfo> ReadPlcInformation(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task ErasePlcProgram(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile fileBytes, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress, CancellationToken token) => throw new NotSupportedException();
    public Task<PLC.Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<bool> IsScopeTriggerDataAvailable(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<Scope.ScopeSettings> ReadScopeSettings(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<Scope.GenScopeTriggerData> ReadScopeTriggerData(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, IProgress<ProgressModel> progress, CancellationToken token) =>
    throw new NotSupportedException();
    public Task<Scope.Gen2ScopeData> SetupTriggerInDrive(int driveAddress, Scope.ScopeSettings settingsForTrigger, CancellationToken token) => throw new NotSupportedException();
    public Task<Scope.Gen2ScopeData> ReadChannelValues(int driveAddress, byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, CancellationToken token) => throw new NotSupportedException();
    public Task UpdateFirmware(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string ioFirmwareFilePath, string powerStageFilePath, bool keepCurrentSettings, DriveInformation driveInfo, CancellationToken token) => throw new NotSupportedException();
    public Task<DataContainers.FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFiles(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string folderPath, DriveInformation driveInfo, CancellationToken token) => throw new NotSupportedException();
    public Task SetupNewDrive(IProgress<ProgressModel> progress, int driveAddress, DriveUpdateMode updateMode, string ioFirmwareFilePath, string powerStageFilePath, DataContainers.NewDriveInformation newDriveInformation, DriveInformation driveInfo, CancellationToken token) => throw new NotSupportedException();
    public Task SetDriveToUpdateMode(int driveAddress, int driveIdCode, DriveMode modeToSetTo, CancellationToken token) => throw new NotSupportedException();
    public Task WriteBytesToDisplay(int driveAddress, byte[] bytes, CancellationToken token) => throw new NotSupportedException();
    public Task WriteMessageToDisplay(int driveAddress, string msg, CancellationToken token) => throw new NotSupportedException();
    public Task ClearMessageFromDisplay(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task UserDefault(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task<string> ReadDriveName(int driveAddress, CancellationToken token) => throw new NotSupportedException();
    public Task WriteDriveName(int driveAddress, string driveName, CancellationToken token) => throw new NotSupportedException();
    public Task<IdlParameterObject> Traverse(int address, IdlParameterObject currentParameter, TraverseOperation operation, CancellationToken token) => throw new NotSupportedException();

    #endregion
}

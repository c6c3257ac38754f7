/*
 * Talks to one kind of generation 2 drive over an Optibus connection and maps its replies into the
 * library's shared data containers. Each implemented operation checks the drive address with
 * AddressInRangeTest, builds a request with ObusGen2Factory, awaits SendOptibusMessage for a typed
 * reply, and copies reply fields into DriveDisplayDataGen2E2, DriveInformation or DriveStatusData.
 * A parameter list write sends one message per value, then one closing message, and reports
 * progress along the way. Many base members are overridden here to return zero or false, or to
 * throw NotSupportedException, and GetIndexValuesForParameterAccess turns group, parameter and
 * sub-parameter numbers into three message indexes.
 */
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.EDriveSpecific;
using BelsaBex.Communications.PLC;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Scope;

namespace BelsaBex.Communications.Drives.Generation2;

/// <summary>
/// Class to deal with communications to an E2 drive
/// </summary>
internal class Gen2DriveE2 : Gen2DriveMaster
{
    /// <inheritdoc />
    public Gen2DriveE2(CommsConnection connection) : base(connection)
    {
    }

    /// <inheritdoc />
    public override async Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token)
    {
        // The address check runs before any request is built, so whatever it does with a bad
        // address happens before any bus traffic.
        AddressInRangeTest(driveAddress);

        // Uses the E variant of the command 12 display request; the generic argument fixes the
        // reply type that is awaited and read below.
        Gen2Cmd12DisplayValue1Receive receiveData =
            await SendOptibusMessage<Gen2Cmd12DisplayValue1Receive>(
                    ObusGen2Factory.Cmd12DisplayValue1ESend(driveAddress), token)
                .ConfigureAwait(false);

        // Reply fields are copied one to one, except that SpeedScalingFactor is stored as
        // ScalingFactor; the result is the E2-specific subtype, returned through the base
        // DriveDisplayData type.
        return new DriveDisplayDataGen2E2
        {
            MotorSpeed = receiveData.MotorSpeed,
            DcBusVoltage = receiveData.DcBusVoltage,
            DriveTemperature = receiveData.DriveTemperature,
            MotorCurrent = receiveData.MotorCurrent,
            MotorPolePairs = receiveData.MotorPolePairs,
            MotorVoltage = receiveData.MotorVoltage,
            ScalingFactor = receiveData.SpeedScalingFactor,
            VoltageDisplayFactor = receiveData.VoltageDisplayFactor
        };
    }

    /// <inheritdoc />
    public override async Task<DriveInformation> ReadDriveInformation(int driveAddress, Gen2DriveTypeInfo driveInfo,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // The command 10 rating reply supplies the rating code, firmware versions, checksums and
        // power figures used below.
        Gen2Cmd10RatingInfoMessageReceive receiveMessage =
            await SendOptibusMessage<Gen2Cmd10RatingInfoMessageReceive>(
                ObusGen2Factory.Cmd10RatingInfoMessageESend(driveAddress), token).ConfigureAwait(false);

        // The initializer makes two more awaited round trips after the rating reply: first the
        // serial number, then a single parameter read with indexes 0, 0 and 10, whose CurrentValue
        // becomes DefaultParameterIndex. PowerUnit is Kw only when the reply holds exactly 1; any
        // other value, including 0, gives Hp. Mode is always Normal and DriveName is always empty.
        DriveInformation driveInformation = new()
        {
            Address = driveAddress,
            RatingCode = receiveMessage.DriveSizeAndRating,
            IoChecksum = receiveMessage.IoFirmwareCheckSum,
            IoFirmwareVersion = receiveMessage.IoFirmwareVersion,
            PowerRating = receiveMessage.PowerRating,
            PowerUnit = receiveMessage.PowerUnit == 1 ? PowerUnit.Kw : PowerUnit.Hp,
            PsChecksum = receiveMessage.PowerFirmwareCheckSum,
            PsFirmwareVersion = receiveMessage.PowerFirmwareVersion,
            Mode = DriveMode.Normal,
            SerialNumber = await ReadSerialNumber(driveAddress, driveInfo.IdCode, token).ConfigureAwait(false),
            DriveName = string.Empty,
            DriveType = driveInfo.DriveType,
            IdCode = driveInfo.IdCode,
            DefaultParameterIndex =
                (await ReadSingleParameter(driveAddress, 0, 0, 10, token).ConfigureAwait(false)).CurrentValue
        };

        return driveInformation;
    }

    /// <inheritdoc />
    public override async Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite,
        IProgress<ProgressModel> progress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // write the parameters we were handed first
        ProgressModel progressModel = new()
        {
            Maximum = valuesToWrite.Length,
            Minimum = 0,
            Current = 0
        };

        // Reports 0 out of the array length before any write, so a listener learns the total
        // first; progress may be null, so every report uses the null-conditional call.
        progress?.Report(progressModel);

        // The finally block makes sure a finished report is sent even when a send fails or
        // cancellation is thrown.
        try
        {
            foreach (ParameterListWriteValue valueToWrite in valuesToWrite)
            {
                // Each value goes out with its own parameter number and both remaining indexes set
                // to 0.
                Gen2Cmd09WriteParameterListSend sendMessage = ObusGen2Factory.Cmd09WriteParameterListSend(driveAddress,
                    valueToWrite.ParameterNumber,
                    0, 0,
                    valueToWrite.ParameterValue);
                // Writes are awaited one at a time, so values reach the drive in array order and a
                // failure stops the rest.
                await SendOptibusMessage<Gen2Cmd09WriteParameterListReceive>(sendMessage, token)
                    .ConfigureAwait(false);
                // For five values the listener sees Current at 0, then 1 to 5, then a finished
                // report still at 5.
                progressModel.Current++;
                progress?.Report(progressModel);
                // Cancellation is checked only after a write has finished and been counted. If it
                // throws here, the closing message below is never sent.
                token.ThrowIfCancellationRequested();
            }

            // now write the user defaults
            Gen2Cmd09WriteParameterListSend writeUserDefaultsMessage =
                ObusGen2Factory.Cmd09WriteParameterListSend(driveAddress, 0, 255, 255, 0);
            // Sent only after every listed value has been written; with an empty array this is the
            // only message sent.
            await SendOptibusMessage<Gen2Cmd09WriteParameterListReceive>(writeUserDefaultsMessage, token)
                .ConfigureAwait(false);
        }
        finally
        {
            // The same ProgressModel instance is changed and reported again each time, so a
            // listener that keeps the reference sees later changes to it.
            progressModel.IsFinished = true;
            progress?.Report(progressModel);
        }
    }

    /// <inheritdoc />
    public override Task FactoryDefault(int driveAddress, CancellationToken token)
    {
        // The method is not async, so anything AddressInRangeTest throws escapes from the call
        // itself rather than through the returned task.
        AddressInRangeTest(driveAddress);

        // Returns the send task without awaiting it, so failures from the send surface only when
        // the caller awaits the task.
        return SendOptibusMessage<Gen2Cmd04DefaultDriveReceive>(
            ObusGen2Factory.Cmd04DefaultDriveSend(driveAddress), token);
    }


    /// <inheritdoc />
    public override async Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // Uses the E variant of the command 11 status request; one reply supplies every status
        // field used below.
        Gen2Cmd11StatusAndControlRegistersReceive receiveData =
            await SendOptibusMessage<Gen2Cmd11StatusAndControlRegistersReceive>(
                    ObusGen2Factory.Cmd11StatusAndControlRegistersESend(driveAddress), token)
                .ConfigureAwait(false);

        // The raw status value is cast to the LegacyDriveStatus flags type so that individual
        // flags can be tested.
        LegacyDriveStatus legacyDriveStatus = (LegacyDriveStatus)receiveData.DriveStatus;

        // True when the Tripped flag is clear.
        bool bothEnabled = !legacyDriveStatus.HasFlag(LegacyDriveStatus.Tripped);

        // True when the KeypadSpeedEnabled bit is set in the configuration register.
        bool bothDisabled =
            receiveData.ConfigurationRegister.HasFlag(ConfigurationRegisterFlags.KeypadSpeedEnabled);

        // Tests only the lowest bit: a value of 3 gives true and a value of 2 gives false.
        bool keypadBasicEnabled = (receiveData.KeypadRestartFunction & 0b01) != 0;

        // One byte holds both digital inputs and relay status. The low four bits become
        // DigitalInput and a shift right by 7 gives RelayStatus, so 0x8B yields 0x0B and 1.
        // ScalingSourceRegister is always 0, and SupportKeypadSpeed needs all three conditions
        // above to be true.
        DriveStatusData data = new()
        {
            Status = legacyDriveStatus,
            TripCode = receiveData.TripCode,
            ConfigurationRegister = receiveData.ConfigurationRegister,
            DigitalInput = receiveData.DigitalInputStatusRelayOutputStatus & 0x0F,
            RelayStatus = receiveData.DigitalInputStatusRelayOutputStatus >> 7,
            ControlMode = receiveData.ControlMode,
            MotorSpeed = receiveData.MotorSpeed,
            ScalingSourceRegister = 0,
            MaximumSpeed = receiveData.MaxSpeed,
            SupportKeypadSpeed = bothEnabled && bothDisabled && keypadBasicEnabled,
            DigitalPot = receiveData.DigitalPotValue
        };


        return data;
    }


    // the following properties and members are overridden in the E1/E2 and E3 classes 
    // to allow different code to be used for those drives
    /// <inheritdoc />
    private protected override int ParameterVisibilityStartIndex => 0;

    /// <inheritdoc />
    private protected override int DriveNameStartIndex => 0;

    /// <inheritdoc />
    private protected override int ParameterSetOptibusStartIndex => 0;

    /// <inheritdoc />
    private protected override int ParameterSetOptibusEndIndex => 0;

    /// <inheritdoc />
    private protected override int BulkTransferOffsetForVisibility => 0;

    /// <inheritdoc />
    private protected override int ParameterValueLength => 0;

    /// <inheritdoc />
    private protected override int ParameterValueArrayLength => 0;

    /// <inheritdoc />
    private protected override int BulkTransferOffsetForGroup0Visibility => 0;

    /// <inheritdoc />
    private protected override int Group0VisibilityCount => 0;

    /// <inheritdoc />
    public override Task UserDefault(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    protected internal override bool IsInhibitStatusSupported(int driveCode) => false;

    /// <inheritdoc />
    protected internal override bool IsHardwareIdSupported(int driveCode) => false;

    /// <inheritdoc />
    public override Task WriteDriveName(int driveAddress, string driveName, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<int[]> ReadReadOnlyParameters(int driveAddress, IProgress<ProgressModel> progress,
        CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");


    /// <inheritdoc />
    public override Task<bool> IsScopeTriggerDataAvailable(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<ScopeSettings> ReadScopeSettings(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<GenScopeTriggerData> ReadScopeTriggerData(int driveAddress, byte channel1Index,
        byte channel2Index, byte channel3Index, byte channel4Index, IProgress<ProgressModel> progress,
        CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<Gen2ScopeData> SetupTriggerInDrive(int driveAddress, ScopeSettings settingsForTrigger,
        CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<Gen2ScopeData> ReadChannelValues(int driveAddress, byte channel1Index, byte channel2Index,
        byte channel3Index, byte channel4Index, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task SaveUserDefaults(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task ClearUserDefaults(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task ErasePlcProgram(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile filePath,
        IProgress<ProgressModel> progress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress,
        CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    public override Task<IdlParameterObject> Traverse(int driveAddress, IdlParameterObject currentParameter,
        TraverseOperation operation, CancellationToken token) =>
        throw new NotSupportedException("E2 drive does not support this function");

    /// <inheritdoc />
    private protected override void GetIndexValuesForParameterAccess(int groupNumber, int parameterNumber,
        int subParameterNumber,
        out int index1, out int index2, out int index3)
    {
        // group 0 passes its indexes through unchanged
        if (groupNumber == 0)
        {
            // Group 0 keeps its order, so (0, 5, 2) becomes indexes (0, 5, 2).
            index1 = groupNumber;
            index2 = parameterNumber;
            index3 = subParameterNumber;
        }
        else
        {
            // other wise use parameter number and sub parameter number
            index1 = parameterNumber;
            // For other groups the group number is not used: (3, 5, 2) becomes indexes (5, 2, 0).
            index2 = subParameterNumber;
            index3 = 0;
        }
    }
}

/*
 * Implements one Generation 2 drive model's operations over a shared connection. Most public
 * methods first check the drive address, then send Optibus requests and await each typed reply
 * before sending the next. Status, display, rating and traversal replies are copied into data
 * containers. Saving or clearing user defaults, and entering display update mode, each write a
 * different single-bit value to the parameter at (0, 0, 255). PLC programs are written block by
 * block after license, serial number and firmware checks, and are read back as 128 blocks that are
 * wrapped into a file image.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation2;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.PLC;

namespace BelsaBex.Communications.Drives.Generation2;

/// <summary>
/// Drive class for the P2 model; it overrides the layout constants and operations that differ from
/// the Gen2DriveMaster base.
/// </summary>
internal class Gen2DriveP2 : Gen2DriveMaster
{
    public Gen2DriveP2(CommsConnection connection) : base(connection)
    {
    }

    /// <summary>
    /// Model-specific fixed indices and lengths returned through base-class overrides; each
    /// override returns a constant, so every inherited use sees the same value.
    /// </summary>
    private protected override int ParameterVisibilityStartIndex => 256;

    private protected override int DriveNameStartIndex => 280;

    private protected override int ParameterSetOptibusStartIndex => 0;

    private protected override int ParameterSetOptibusEndIndex => 37;

    private protected override int BulkTransferOffsetForVisibility => 0;

    private protected override int ParameterValueLength => 256;

    private protected override int ParameterValueArrayLength => 304;

    private protected override int BulkTransferOffsetForGroup0Visibility => 273;

    private protected override int Group0VisibilityCount => 8;

    /// <summary>
    /// Asks the drive which parameter lies next to the current one in the chosen direction, and
    /// returns the drive's answer rather than computing it locally.
    /// </summary>
    public override async Task<IdlParameterObject> Traverse(int driveAddress, IdlParameterObject currentParameter, TraverseOperation operation,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // Each traverse operation maps to a wire code from 0 to 5, so the order of these cases
        // must match what the drive expects; any other enum value throws before anything is sent.
        int invocation;
        switch (operation)
        {
            case TraverseOperation.CheckCurrentParameter:
                invocation = 0;
                break;
            case TraverseOperation.GetNextParameter:
                invocation = 1;
                break;
            case TraverseOperation.GetPreviousParameter:
                invocation = 2;
                break;
            case TraverseOperation.GetStartOfGroup:
                invocation = 3;
                break;
            case TraverseOperation.GetNextGroup:
                invocation = 4;
                break;
            case TraverseOperation.GetPreviousGroup:
                invocation = 5;
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(operation), operation, null);
        }

        // The sub-parameter is always sent as 0, so traversal moves only between groups and
        // parameters.
        var res = await SendOptibusMessage<Gen2Cmd2CGetParameterIndexReceive>(
            ObusGen2Factory.Cmd2CGetParameterIndexPSend(driveAddress,
                invocation, currentParameter.Group, currentParameter.Parameter,0),token).ConfigureAwait(false);

        // The reply's two indices become the group and parameter, with the sub-parameter reset to
        // 0.
        return new IdlParameterObject(res.Index1, res.Index2,0);
    }

    /// <summary>
    /// This model addresses parameters directly, so group, parameter and sub-parameter pass through
    /// unchanged as the three message indices.
    /// </summary>
    private protected override void GetIndexValuesForParameterAccess(int groupNumber, int parameterNumber, int subParameterNumber,
        out int index1, out int index2, out int index3)
    {
        index1 = groupNumber;
        index2 = parameterNumber;
        index3 = subParameterNumber;
    }

    public override Task FactoryDefault(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        return SendOptibusMessage<Gen2Cmd2BFactoryDefaultDriveReceive>(
            ObusGen2Factory.Cmd2BFactoryDefaultPSend(driveAddress), token);
    }

    public override async Task<DriveStatusData> ReadStatus(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // One status request supplies every field below, so all values come from a single
        // snapshot.
        var q = await SendOptibusMessage<Gen2Cmd21StatusAndControlRegistersReceive>(
            ObusGen2Factory.Cmd21StatusAndControlRegistersPSend(driveAddress),
            token).ConfigureAwait(false);

        return new DriveStatusData()
        {
            Status = (LegacyDriveStatus)q.DriveStatus,
            TripCode = q.TripCode,
            MotorSpeed = q.MotorSpeed,
            ControlMode = q.ControlMode,
            DigitalInput = q.DigitalInputStatusRelayOutputStatus & 0x1F,
            RelayStatus = q.DigitalInputStatusRelayOutputStatus >> 6,
            MaximumSpeed = q.MaxSpeed,
            ConfigurationRegister = q.ConfigurationRegister,
            ScalingSourceRegister = q.ScalingSourceRegister,
            SupportKeypadSpeed = q.ConfigurationRegister.HasFlag(
                                    ConfigurationRegisterFlags.DigitalPotSettable),
            DigitalPot = q.DigitalPotValue
        };
    }

    /// <summary>
    /// Returns false for three exact codes and for one masked family of codes, and true for every
    /// other code.
    /// </summary>
    protected internal override bool IsInhibitStatusSupported(int driveCode)
    {
        // These exact codes are tested before masking because 0x1688 and 0x16AA mask to 0x1088 and
        // 0x10AA, which the switch would send to the default case.
        if (driveCode == 0x14FF || driveCode == 0x1688 || driveCode == 0x16AA)
        {
            return false;
        }

        // The mask clears bits 8 to 11, so any middle digit matches. For example, 0x1ADD & 0xF0FF
        // = 0x10DD, which returns false.
        int id = driveCode & 0xF0FF;
        switch (id)
        {
            case 0x10DD:
            case 0x10BB:
            case 0x10EE:
            case 0x10CC:
                return false;
            default:
                return true;
        }
    }

    /// <summary>
    /// Decides support in a fixed order: a top nibble of 2, then the masked 0x10xx family, then two
    /// exact codes; anything else is unsupported.
    /// </summary>
    protected internal override bool IsHardwareIdSupported(int driveCode)
    {
        if ((driveCode & 0xF000) == 0x2000)
        {
            return true;
        }

        switch (driveCode & 0xF0FF)
        {
            case 0x10BB:
            case 0x10CC:
            case 0x10DD:
            case 0x10EE:
                return true;
            case 0x10FF:
                // A masked 0x10FF code counts only when bit 0x400 is clear. 0x12FF returns true,
                // but 0x14FF breaks out of the switch, matches neither exact code and returns
                // false.
                if ((driveCode & 0x400) != 0x400)
                {
                    return true;
                }

                break;
        }

        if (driveCode == 0x1688 || driveCode == 0x16AA)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Reads the live display values in one request and copies them into the P2-specific display
    /// container.
    /// </summary>
    public override async Task<DriveDisplayData> DriveDisplayDataValues(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        var x = ObusGen2Factory.Cmd23DisplayValuePSend(driveAddress);
        var res = await
            SendOptibusMessage<Gen2Cmd23DisplayValueReceive>(x, token).ConfigureAwait(false);

        return new DriveDisplayDataGen2P2()
        {
            MotorSpeed = res.MotorSpeed,
            DcBusVoltage = res.DcBusVoltage,
            DriveTemperature = res.DriveTemperature,
            MotorCurrent = res.MotorCurrent,
            MotorPolePairs = res.MotorPolePairs,
            MotorOutputPower = res.MotorOutputPower,
            ScalingValue1 = res.ScalingValue1,
            ScalingValue2 = res.ScalingValue2,
            ScalingValueDisplayControlRegister = res.ScalingValueDisplayControlRegister,
            SpeedRangeScaling = res.SpeedRangeScaling
        };
    }

    /// <summary>
    /// Builds the drive's identity from the rating reply and then several follow-up reads. The
    /// awaits run in initializer order, so the serial number request goes out before the drive name
    /// request.
    /// </summary>
    public override async Task<DriveInformation> ReadDriveInformation(int driveAddress, Gen2DriveTypeInfo driveInfo,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        var r = await SendOptibusMessage<Gen2Cmd20RatingInfoMessageReceive>(
            ObusGen2Factory.Cmd20RatingInfoMessagePSend(driveAddress), token).ConfigureAwait(false);

        var driveInformation = new DriveInformation
        {
            Address = driveAddress,
            RatingCode = r.DriveSizeAndRating,
            IoChecksum = r.IoFirmwareCheckSum,
            IoFirmwareVersion = r.IoFirmwareVersion,
            PowerRating = r.PowerRating,
            PowerUnit = r.PowerUnit == 1 ? PowerUnit.Kw : PowerUnit.Hp,
            PsChecksum = r.PowerFirmwareCheckSum,
            PsFirmwareVersion = r.PowerFirmwareVersion,
            Mode = DriveMode.Normal,
            SerialNumber = await ReadSerialNumber(driveAddress, driveInfo.IdCode, token).ConfigureAwait(false),
            DriveName = await ReadDriveName(driveAddress, token).ConfigureAwait(false),
            IdCode = driveInfo.IdCode,
            DriveType = driveInfo.DriveType
        };
        // The default parameter index comes from the current value of parameter (0, 0, 17), read
        // after all the other fields are filled.
        var parameterValues = await ReadSingleParameter(driveAddress, 0, 0, 17, token).ConfigureAwait(false);
        driveInformation.DefaultParameterIndex = parameterValues.CurrentValue;
        return driveInformation;
    }

    public override async Task WriteDriveName(int driveAddress, string driveName, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // The name is split across two parameter sets, 253 and 254, of eight values each. GetRange
        // throws ArgumentException if the converted list has fewer than 16 elements.
        var driveNameInts = OptibusUtilities.StringToIntArray(driveName,16).ToList();

        await SendOptibusMessage<OptibusMessageGen2Cmd28ParameterSetWriteReceive>(
            ObusGen2Factory.Cmd28ParameterSetWritePSend(driveAddress,253,driveNameInts.GetRange(0,8).ToArray()), token)
            .ConfigureAwait(false);
        await SendOptibusMessage<OptibusMessageGen2Cmd28ParameterSetWriteReceive>(
                ObusGen2Factory.Cmd28ParameterSetWritePSend(driveAddress,254,driveNameInts.GetRange(8,8).ToArray()), token)
            .ConfigureAwait(false);
    }

    public override Task ErasePlcProgram(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        // Erasing writes 32 ASCII '0' bytes to block index 255 instead of a program block index.
        var plcMessage = ObusGen2Factory.Cmd2AWritePlcPSend(driveAddress, 255, Enumerable.Repeat((byte)'0', 32).ToArray());
        return SendOptibusMessage<Gen2Cmd2AWritePlcReceive>(plcMessage, token);
    }

    /// <summary>
    /// Runs its checks in order (license flag, expiry date, serial number, firmware version) and
    /// sends no PLC block until all of them pass.
    /// </summary>
    public override async Task WritePlcProgramToDrive(int driveAddress, Gen2PlcDataFile plcData,
        IProgress<ProgressModel> progress,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        if (plcData.Header.IsInvalidLicense)
        {
            throw new PlcWriteException("license expired")
                { ExceptionReason = PlcWriteException.Reason.ExpiredLicense };
        }

        // The date is checked only when a real date is present (see IsExpireDateValid). It is
        // parsed with British culture, so "03/04/2030" means 3 April. Any exception inside the
        // try, including a parse failure, surfaces as ExpiredLicense.
        if (IsExpireDateValid(plcData))
        {
            try
            {
                var expireDate = DateTime.Parse(plcData.Header.ExpireDate,
                    new CultureInfo("en-GB"));
                var dateNow = DateTime.UtcNow;
                if (expireDate < dateNow)
                {
                    throw new PlcWriteException("license expired")
                        { ExceptionReason = PlcWriteException.Reason.ExpiredLicense };
                }
            }
            catch (Exception e)
            {
                throw new PlcWriteException("license expired", e)
                    { ExceptionReason = PlcWriteException.Reason.ExpiredLicense };
            }
        }

        // For a drive serial number check, the string is rebuilt from the digits 2 + 4 + 2 + 3,
        // which gives 11 characters. For example, CurrentValue 5, Max 123, Min 7 and sn 45 give
        // "05012307045".
        if (plcData.Header.SerialNumber != "00000000000")
        {
            // serial number from drive
            var sparams = await ReadSingleParameter(driveAddress, 0, SerialNumberIndex(0), 0, token).ConfigureAwait(false);

            string serial = sparams.CurrentValue.ToString("D2");
            serial += sparams.Max.ToString("D4");
            serial += sparams.Min.ToString("D2"); serial += sn(sparams);

            if (plcData.Header.SerialNumber != serial)
            {
                throw new PlcWriteException("Serial number does not match file") { ExceptionReason = PlcWriteException.Reason.SerialNumberMisMatch };
            }
        }

        var driveType = new Gen2DriveTypeInfo
        {
            DriveType = OptiDriveType.P2,
            IdCode = 4096
        };

        // Drive information is read only for its I/O firmware version, using the fixed P2 type and
        // ID code.
        var drivInfo = await ReadDriveInformation(driveAddress, driveType, token).ConfigureAwait(false);

        // The header firmware is an integer equal to the version times 100. With drive version 3.1
        // the limit is 310, so a header of 315 throws and asks for v3.15.
        if (plcData.Header.FirmWare > drivInfo.IoFirmwareVersion * 100)
        {
            throw new InvalidOperationException(
                $"Drive Firmware too old for PLC program Update drive to v{plcData.Header.FirmWare / 100.0f} or higher");
        }
        
        // Payload blocks are sent with their list position as the block index, starting at 0, and
        // each reply is awaited before the next block is sent.
        for (int i = 0; i < plcData.OptibusMessagePayloadBytes.Count; i++)
        {
            var plcMessage = ObusGen2Factory.Cmd2AWritePlcPSend(driveAddress, i, plcData.OptibusMessagePayloadBytes[i]);
            
            await SendOptibusMessage<Gen2Cmd2AWritePlcReceive>(plcMessage, token);
        }
    }

    /// <summary>
    /// A missing date, or the all-zero date text, means the program has no expiry.
    /// </summary>
    private static bool IsExpireDateValid(Gen2PlcDataFile plcData)
    {
        if (string.IsNullOrEmpty(plcData.Header.ExpireDate)) return false;
        if (plcData.Header.ExpireDate == "00/00/0000") return false;

        return true;
    }

    /// <summary>
    /// Reads the full program area and converts it into a file image stamped with the drive's
    /// firmware version.
    /// </summary>
    public override async Task<byte[]> ReadPlcProgramFromDrive(int driveAddress, IProgress<ProgressModel> progress,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        var progressModel = new ProgressModel() {Maximum = 100, Minimum = 0};
        progress?.Report(progressModel);

        var plcData = new List<byte>();
        // Exactly 128 blocks are read and appended in order. Progress is i * 100 / 128 with
        // integer division, so block 64 reports 50 and the last block reports 99; 100 is reported
        // only after conversion.
        for (int i = 0; i < 128; i++)
        {
            var res = await SendOptibusMessage<Gen2Cmd29ReadPlcReceive>(
                ObusGen2Factory.Cmd29ReadPlcPSend(driveAddress, i), token);
            plcData.AddRange(res.PlcBytes);

            progressModel.Current = i * 100 / 128;
            progress?.Report(progressModel);
        }

        var driveType = new Gen2DriveTypeInfo
        {
            DriveType = OptiDriveType.P2,
            IdCode = 4096
        };

        var drivInfo = await ReadDriveInformation(driveAddress, driveType, token).ConfigureAwait(false);

        // The firmware version is passed as an integer times 100, matching the check in
        // WritePlcProgramToDrive.
        var fileBytes =
            FileHelper.GetCompiledPlcProgramGen2Bytes(plcData.ToArray(), (int)(drivInfo.IoFirmwareVersion * 100));

        progressModel.Current = 100;
        progress?.Report(progressModel);

        return fileBytes;
    }

    /// <summary>
    /// Reads the PLC register info first, because it gives the parameter count, the signedness
    /// flags and the string encoding used for every parameter.
    /// </summary>
    public override async Task<Gen2PlcParameterInfo> ReadPlcUserParameterValues(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        var registerInfo = await ReadP2PlcRegisterInfo(driveAddress, token);

        var parameterInfo = new Gen2PlcParameterInfo(registerInfo);

        bool[] isSignedArray = registerInfo.IsSignedBooleans;

        var parameters = new List<PlcParameterInformation>();

        // User parameters are numbered from 1 through NumberOfParameters inclusive and read one at
        // a time, so the result array keeps that order. A count of 0 gives an empty array.
        for (int userParameterIndex = 1; userParameterIndex < registerInfo.NumberOfParameters + 1; userParameterIndex++)
        {
            await ReadAndProcessPlcUserParameterValues(driveAddress, token, userParameterIndex, isSignedArray, parameterInfo, parameters);
        }

        parameterInfo.Parameters = parameters.ToArray();

        return parameterInfo;
    }

    /// <summary>
    /// Each user parameter needs two requests, selector 0 for the upper half and selector 1 for the
    /// lower half. Both replies must carry the expected payload types or NoResponseException is
    /// thrown.
    /// </summary>
    private async Task ReadAndProcessPlcUserParameterValues(int driveAddress, CancellationToken token, int userParameterIndex, bool[] isSignedArray, Gen2PlcParameterInfo parameterInfo, List<PlcParameterInformation> parameters)
    {
        var u1 = ObusGen2Factory.Cmd2EUserParameterInformationReadingPSend(driveAddress, userParameterIndex, 0);
        var userParameterHigherMsgResponse = await SendOptibusMessage<Gen2Cmd2EUserParameterInformationReadingReceive>(u1, token).ConfigureAwait(false);

        var u2 = ObusGen2Factory.Cmd2EUserParameterInformationReadingPSend(driveAddress, userParameterIndex, 1);
        var x = await SendOptibusMessage<Gen2Cmd2EUserParameterInformationReadingReceive>(u2, token).ConfigureAwait(false);

        if (userParameterHigherMsgResponse.Data is Gen2Cmd2EDataReadPlcUserParameterInfoUpper upper &&
            x.Data is Gen2Cmd2EDataReadPlcUserParameterInfoLower lower)
        {
            // The signedness array is zero-based, while parameter numbers start at 1.
            bool isSigned = isSignedArray[userParameterIndex - 1];
            PlcParameterInformation parameter = GeneratePlcParameterInformation(parameterInfo, upper, lower, isSigned, userParameterIndex);

            parameters.Add(parameter);
        }
        else
        {
            throw new NoResponseException();
        }
    }

    /// <summary>
    /// Joins the two description halves, upper first, using the encoding chosen by the register
    /// info.
    /// </summary>
    private static PlcParameterInformation GeneratePlcParameterInformation(Gen2PlcParameterInfo parameterInfo, Gen2Cmd2EDataReadPlcUserParameterInfoUpper upper, Gen2Cmd2EDataReadPlcUserParameterInfoLower lower, bool isSigned, int userParameterIndex)
    {
        string descriptionString;
        if (parameterInfo.Encoding == Gen2PlcParameterInfo.StringEncoding.Ascii)
        {
            // ASCII decoding also takes the language index from the register info; Unicode
            // decoding does not.
            descriptionString = OptibusUtilities.AsciiBytesToString(upper.UpperDescription,
                parameterInfo.LanguageIndex) + OptibusUtilities.AsciiBytesToString(
                lower.LowerDescription,
                parameterInfo.LanguageIndex);
        }
        else
        {
            descriptionString = OptibusUtilities.UnicodeBytesToString(upper.UpperDescription) +
                                OptibusUtilities.UnicodeBytesToString(lower.LowerDescription);
        }

        var plcUserParameter = new PlcParameterInformation
        {
            ParameterDescription = descriptionString,
            IsSigned = isSigned,
            Max = upper.ParameterLimit,
            Decimal = upper.Decimal,
            Unit = upper.Unit,
            ParameterNumber = 14 + userParameterIndex
        };
        return plcUserParameter;
    }

    /// <summary>
    /// Verifies and loads the firmware file before touching the drive, so a bad file fails without
    /// changing the drive's mode.
    /// </summary>
    public async Task UpdateDisplay(int driveAddress, Gen2DisplayType displayType, IProgress<ProgressModel> progress, string displayFirmwareFilePath,
        CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        var ioFileAndContents = FileHelper.VerifyGen2IoFileAndGetContents(displayFirmwareFilePath);

        // Only the drive TFT display needs the drive switched into update mode first; other
        // display types go straight to the updater.
        if (Gen2DisplayType.DriveTft == displayType)
        {
            await SetTftDriveToUpdateMode(driveAddress, token).ConfigureAwait(false);
        }

        // The updater shares this drive's connection.
        var gen2DisplayUpdater = new DisplayGen2(CommsConnection);
        {
            await gen2DisplayUpdater
                .UpdateDriveDisplay(displayType, progress, ioFileAndContents, token).ConfigureAwait(false);
        }

    }

    /// <summary>
    /// Requires the drive to be inhibited and not running on external 24 V before it is switched
    /// into update mode.
    /// </summary>
    private async Task SetTftDriveToUpdateMode(int address, CancellationToken token)
    {
            AddressInRangeTest(address);

        try
        {
            var u = await ReadStatus(address, token).ConfigureAwait(false);
            if (u != null)
            {
                if (u.ConfigurationRegister.HasFlag(ConfigurationRegisterFlags.External24V))
                {
                    throw new ProgrammingException(ProgrammingStatus.DeviceCannotBeInExternal24VMode);
                }

                if (u.Status != LegacyDriveStatus.DriveInhibit)
                {
                    throw new ProgrammingException(ProgrammingStatus.DeviceMustBeInInhibitMode);
                }
            }
        }
        catch (NoResponseException)
        {
            // If the drive does not answer the status read, the method returns at once and does
            // not write the mode change.
            return;
        }

        // The read of (0, 0, 254) is done before the mode write, and its result is not used.
        await ReadSingleParameter(address, 0, 0, 254, token).ConfigureAwait(false);

        // Writes 0x800 to (0, 0, 255); the user-defaults commands write 0x1000 and 0x2000 to the
        // same parameter. The method then blocks the calling thread for two seconds before
        // returning.
        await WriteSingleParameter(address, 0, 0, 255, 0x800, token).ConfigureAwait(false);

        Thread.Sleep(2000);
    }

    /// <summary>
    /// Clearing user defaults writes bit value 0x2000 to parameter (0, 0, 255).
    /// </summary>
    public override Task ClearUserDefaults(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        return WriteSingleParameter(driveAddress, 0, 0, 255, 0x2000, token);
    }

    /// <summary>
    /// Saving user defaults writes bit value 0x1000 to the same parameter as ClearUserDefaults.
    /// </summary>
    public override Task SaveUserDefaults(int driveAddress, CancellationToken token)
    {
        AddressInRangeTest(driveAddress);

        return WriteSingleParameter(driveAddress, 0, 0, 255, 0x1000, token);
    }

    /// <summary>
    /// Always throws NotSupportedException, so callers must write parameters one at a time on this
    /// model.
    /// </summary>
    public override Task WriteParameterList(int driveAddress, ParameterListWriteValue[] valuesToWrite,
        IProgress<ProgressModel> progress,
        CancellationToken token)
    {
        throw new NotSupportedException("P2 drive does not support this function");
    }

    /// <summary>
    /// Packs three bytes into one number and prints at least three digits. For example, Boundary 0,
    /// Decimal 1 and DisplaySymbol 2 give 1 &lt;&lt; 8 = 256, plus 2 = 258, shown as "258". Larger
    /// values give longer strings.
    /// </summary>
    internal static string sn(ReadSingleParameterValues serialNumberParameterValues)
    {
        return (((((serialNumberParameterValues.Boundary << 8) + serialNumberParameterValues.Decimal) << 8) + serialNumberParameterValues.DisplaySymbol).ToString("D3"));
    }
}

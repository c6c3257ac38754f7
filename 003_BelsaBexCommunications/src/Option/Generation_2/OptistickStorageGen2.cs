/*
 * Reads and writes drive parameter images and PLC programs held on an Optistick, moving them slot
 * by slot through Gen2 Optibus messages of 8 values each. It also converts between the raw int
 * images and OptistickDriveInfo objects. An image has a 10-word header, then the parameter values,
 * visibility bit words, a 16-word name and checksums. E drives on an Optistick2 may use a shorter
 * old memory map, which has no visibility, name or parameter checksum words. A read goes from
 * ReadParameterDataFromOptistick to GetDriveInfoFromValues. A write goes from
 * GetValuesFromDriveInfo to WriteParameterData. OptistickSmart instances also read user default
 * values (slots from 100 up) and group 0 values, and write user defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation2;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Option.Generation_2;

public abstract class OptistickStorageGen2 : Option
{
    /// <summary>
    /// Image lengths are slot count times 8 values: P/Eco has slots 0 to MaxPIndex 39, so 40 × 8 =
    /// 320; new E has 16 × 8 = 128; old E has 12 × 8 = 96.
    /// </summary>
    private const int PDriveParameterValuesLength = 320;
    private const int EDriveParameterValuesLength = 128;
    private const int EDriveParameterValuesOldLength = 96;
    /// <summary>
    /// 16 name words; the same constant also serves as the number of visibility bits per word and
    /// as the number of leading group 0 values that are skipped.
    /// </summary>
    private const int DriveNameCount = 16;
    /// <summary>
    /// The header covers values 0 to 9 of every image and is stripped before parameter values are
    /// decoded.
    /// </summary>
    private const int DriveInfoCount = 10;
    /// <summary>
    /// Number of ParameterSetValue entries built per set: 81 for E, 256 for P/Eco.
    /// </summary>
    private const int EParameterSetLength = 81;
    private const int PParameterSetLength = 256;
    /// <summary>
    /// Relative to the array with the header removed, so the absolute image positions are 91 for E
    /// and 266 for P (AddParameterValuesToArray adds DriveInfoCount).
    /// </summary>
    private const int EVisibilityStartIndex = 81;
    private const int PVisibilityStartIndex = 256;
    /// <summary>
    /// Absolute image positions, counted with the header included.
    /// </summary>
    private const int EDriveNameStartIndex = 101;
    private const int PDriveNameStartIndex = 290;
    /// <summary>
    /// Exact length a group 0 array must have before it is decoded, for any drive type.
    /// </summary>
    private const int Group0Length = 290;
    /// <summary>
    /// Absolute positions of the parameter info checksum, written only for maps that have
    /// visibility words.
    /// </summary>
    private const int EDriveParameterChecksumIndex = 121;
    private const int PDriveParameterChecksumIndex = 313;
    private const int MaxPIndex = 39;
    private const int MaxEIndex = 15;
    private const int MaxEIndexOld = 11;
    /// <summary>
    /// Each read or write message carries one slot of 8 values, so slot n covers image values 8n to
    /// 8n+7.
    /// </summary>
    private const int NumberOfValuesInOptibusMessage = 8;
    
    /// <summary>
    /// Shared by all read and write paths to build the slot, PLC and Optistick-specific commands.
    /// </summary>
    private protected readonly OptibusMessageGen2Factory OptibusMessageFactory = new OptibusMessageGen2Factory();
    
    protected OptistickStorageGen2(CommsConnection communicationsConnection) : base(communicationsConnection)
    {
    }
    
    /// <summary>
    /// Also used by IsOptistickUsingOldMemoryMap on Optistick2, so subclasses must answer it before
    /// any E read or write.
    /// </summary>
    public abstract Task<OptistickInformation> ReadOptistickInformationAsync(CancellationToken token);
    
    /// <summary>
    /// User defaults are read from slot 100 up and always use the new memory map layout.
    /// </summary>
    protected virtual Task<int[]> ReadUserDefaultValues(OptiDriveType driveType, IProgress<ProgressModel> progress, CancellationToken token)
    {
        return ReadParameterDataFromOptistick(driveType, progress, false, true, token);
    }
    
    protected virtual Task WriteUserDefaultValues(OptiDriveType driveType, IProgress<ProgressModel> progress, int[] userDefaultValues, CancellationToken token)
    {
        return WriteParameterData(userDefaultValues, progress, driveType, false, true, token);
    }

    /// <summary>
    /// The result is decoded only when it holds exactly 290 values; a NoValidDataInMemory error
    /// while reading it is tolerated.
    /// </summary>
    protected abstract Task<int[]> ReadGroup0ValuesAsync(OptiDriveType driveType, IProgress<ProgressModel> progress, CancellationToken token);

    /// <summary>
    /// The memory map has to be known first, because the old E map has 12 slots instead of 16 and a
    /// different layout.
    /// </summary>
    public async Task<OptistickDriveInfo> ReadParametersE(IProgress<ProgressModel> progress, CancellationToken token)
    {
        bool isOldMemoryMap = await IsOptistickUsingOldMemoryMap(token).ConfigureAwait(false);
        return await ReadParameters(OptiDriveType.E3, isOldMemoryMap, progress, token).ConfigureAwait(false);
    }

    /// <summary>
    /// P and Eco images always use the new map.
    /// </summary>
    public Task<OptistickDriveInfo> ReadParametersP(IProgress<ProgressModel> progress, CancellationToken token)
    {
        return ReadParameters(OptiDriveType.P2, false, progress, token);
    }
    
    public virtual Task<OptistickDriveInfo> ReadParametersEco(IProgress<ProgressModel> progress, CancellationToken token)
    {
        return ReadParameters(OptiDriveType.Eco, false, progress, token);
    }
    
    /// <summary>
    /// Reads the identity words from the first two slots (16 values) and, when the map has a name,
    /// the slots holding the name, without reading the whole parameter set.
    /// </summary>
    private async Task<DriveInformation> PeakDrive(OptiDriveType driveType)
    {
        OptibusMessageAscii msg1;
        OptibusMessageAscii msg2;
        
        bool isEDrive = (driveType is OptiDriveType.E2 or OptiDriveType.E3);

        // Only E drives can be on the old map; in that case no name slots are read and the drive
        // name stays empty.
        bool isOldMemoryMap = false;
        if (isEDrive)
        {
            isOldMemoryMap = await IsOptistickUsingOldMemoryMap(CancellationToken.None).ConfigureAwait(false);
        }
        
        switch (driveType)
        {
            case OptiDriveType.P2:
                msg1 = OptibusMessageFactory.CmdF3P2ParametersReadSend(0);
                msg2 = OptibusMessageFactory.CmdF3P2ParametersReadSend(1);
                break;
            case OptiDriveType.Eco:
                msg1 = OptibusMessageFactory.CmdF9EcoParametersReadSend(0);
                msg2 = OptibusMessageFactory.CmdF9EcoParametersReadSend(1);
                break;
            case OptiDriveType.E2:
            case OptiDriveType.E3:
                msg1 = OptibusMessageFactory.CmdF1EParametersReadSend(0);
                msg2 = OptibusMessageFactory.CmdF1EParametersReadSend(1);
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null);
        }
        
        // These reads take no cancellation token, and their replies are used without a null check.
        OptibusMessageGen2BulkReceive msg1Response =  await SendOptibusMessage<OptibusMessageGen2BulkReceive>(msg1, CancellationToken.None).ConfigureAwait(false);

        OptibusMessageGen2BulkReceive msg2Response = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(msg2, CancellationToken.None).ConfigureAwait(false);

        List<int> parameterData = new List<int>();
        parameterData.AddRange(msg1Response.ParameterValues);
        parameterData.AddRange(msg2Response.ParameterValues);
        
        // The name slots are read and placed at their layout positions, with zeros for the
        // slots in between, so the name at index 101 or 290 is in range.
        if (!isOldMemoryMap)
        {
            int nameStartIndex = isEDrive ? EDriveNameStartIndex : PDriveNameStartIndex;
            // Example for E: name at 101 gives slots 12 to 14, so 96 − 16 = 80 zeros are added and
            // the slots fill 96 to 119, covering 101 to 116; for P the values are slots 36 to 38
            // and 272 zeros.
            int firstNameSlot = nameStartIndex / NumberOfValuesInOptibusMessage;
            int lastNameSlot = (nameStartIndex + DriveNameCount - 1) / NumberOfValuesInOptibusMessage;
            parameterData.AddRange(new int[firstNameSlot * NumberOfValuesInOptibusMessage - parameterData.Count]);
            for (int slot = firstNameSlot; slot <= lastNameSlot; slot++)
            {
                OptibusMessageGen2Send nameMsg = driveType switch
                {
                    OptiDriveType.P2 => OptibusMessageFactory.CmdF3P2ParametersReadSend(slot),
                    OptiDriveType.Eco => OptibusMessageFactory.CmdF9EcoParametersReadSend(slot),
                    _ => OptibusMessageFactory.CmdF1EParametersReadSend(slot),
                };
                OptibusMessageGen2BulkReceive nameResponse = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(nameMsg, CancellationToken.None).ConfigureAwait(false);
                if (nameResponse == null)
                    throw new NoResponseException();
                parameterData.AddRange(nameResponse.ParameterValues);
            }
        }
        // Eco is decoded with the P layout, because isEDrive is false for it.
        return ExtractDriveInformation(isEDrive, parameterData.ToArray(), isOldMemoryMap);
    }

    private async Task<OptistickDriveInfo> ReadParameters(OptiDriveType driveType, bool isOldMemoryMap, IProgress<ProgressModel> progress, CancellationToken token)
    {
        // The main parameter slots are read first, starting at slot 0.
        int[] readValues = await ReadParameterDataFromOptistick(driveType, progress, isOldMemoryMap, false, token).ConfigureAwait(false);
        
        int[] userDefaultValues = null;
        int[] group0Values = null;
        // Only an OptistickSmart reads user defaults and group 0; for other types both stay null
        // and decode as absent.
        if (this is OptistickSmart)
        {
            try
            {
                userDefaultValues = await ReadUserDefaultValues(driveType, progress, token).ConfigureAwait(false);
            }
            catch (Gen2ErrorException e)
            {
                // An empty store is treated as no data and the array stays null. Every other Gen2
                // error propagates to the caller.
                if (e.Error != OptibusGen2ErrorCode.NoValidDataInMemory)
                {
                    throw;
                }
            }

            try
            {
                group0Values = await ReadGroup0ValuesAsync(driveType, progress, token).ConfigureAwait(false);
            }
            catch (Gen2ErrorException e)
            {
                if (e.Error != OptibusGen2ErrorCode.NoValidDataInMemory)
                {
                    throw;
                }
            }
        }

        bool isEDrive = driveType is OptiDriveType.E2 or OptiDriveType.E3;
        
        // Null or wrongly sized user default and group 0 arrays are ignored by
        // GetDriveInfoFromValues, but a wrongly sized main array makes it return null.
        return GetDriveInfoFromValues(isEDrive, readValues.ToArray(), group0Values, userDefaultValues, isOldMemoryMap);
    }

    private async Task<int[]> ReadParameterDataFromOptistick(OptiDriveType driveType, IProgress<ProgressModel> progress, bool isOldMemoryMap, bool isUserDefaultRead, CancellationToken token)
    {
        ProgressModel progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0,
        };
        progress?.Report(progressModel);
        
        // maxIndex is the last slot relative to the start, so maxIndex + 1 slots are read: 40 for
        // P/Eco, 16 for new E, 12 for old E.
        int maxIndex = driveType switch
        {
            OptiDriveType.P2 => MaxPIndex,
            OptiDriveType.Eco => MaxPIndex,
            OptiDriveType.E2 or OptiDriveType.E3 => isOldMemoryMap ? MaxEIndexOld : MaxEIndex,
            _ => throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null)
        };

        // User default slots sit 100 slots above the parameter slots, e.g. P user defaults are
        // slots 100 to 139.
        int startIndex = isUserDefaultRead ? 100 : 0;

        int max = maxIndex + startIndex;
        
        List<int> readValuesList = new List<int>();
        for (int i = startIndex; i <= max; i ++)
        {
            OptibusMessageGen2Send readDriveSlotMsg = driveType switch
            {
                OptiDriveType.E2 or OptiDriveType.E3 => OptibusMessageFactory.CmdF1EParametersReadSend(i),
                OptiDriveType.P2 =>  OptibusMessageFactory.CmdF3P2ParametersReadSend(i),
                OptiDriveType.Eco => OptibusMessageFactory.CmdF9EcoParametersReadSend(i),
                _ => throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null)
            };

            // The values are appended in slot order, so the resulting array is the image with
            // value 8n at slot n's first position.
            OptibusMessageGen2BulkReceive readDriveSlotResponse = await SendOptibusMessage<OptibusMessageGen2BulkReceive>(readDriveSlotMsg, token).ConfigureAwait(false);

            if(readDriveSlotResponse == null)
                throw new NoResponseException();
            
            readValuesList.AddRange(readDriveSlotResponse.ParameterValues);
            
            // Example: P slot 20 gives 20 / 39 × 100 = 51.28, truncated to 51; the last slot gives
            // 100.
            progressModel.Current = GetProgressPercent(i - startIndex, maxIndex);
            progress?.Report(progressModel);
        }
        
        progressModel.Current = 100;
        progress?.Report(progressModel);
        
        return readValuesList.ToArray();
    }
    
    /// <summary>
    /// Divides as doubles and truncates toward zero; callers pass a non-zero max.
    /// </summary>
    private int GetProgressPercent(double current, double max)
    {
        double percent = (current / max) * 100;
        int percentAsInt = (int)percent;
        return percentAsInt;
    }
    
    public async Task WriteParametersE(OptistickDriveInfo driveInfo, IProgress<ProgressModel> progress, CancellationToken token)
    {
        // Checksum writing is with the write functionality. We do not need to recalculate the checksums prior to write.
        bool isOldMemoryMap = await IsOptistickUsingOldMemoryMap(token).ConfigureAwait(false);

        // The check below compares the top four bits of IdCode with this value, 0x2000.
        int compactTwoPowerRatingValue = 8192;
        
        if (this is Optistick2)
        {
            // Only an Optistick2 on the old memory map refuses these images, before anything is
            // written.
            if (isOldMemoryMap && (driveInfo.DriveInfo.IdCode & 0xF000) == compactTwoPowerRatingValue)
            {
                throw new NotSupportedException("Optistick 2 on old firmware cannot support Compact 2");
            }
        }
        
        OptiDriveType driveType = OptiDriveType.E3;
        
        // The E type is forced to E3 for the slot commands whatever the drive's own type, while
        // the packing follows driveInfo.DriveInfo.DriveType.
        GetValuesFromDriveInfo(driveInfo, isOldMemoryMap, out int[] parameterDataToSend, out int[] userDefaultDataToSend);
        
        // Parameters are written before user defaults; a failure here stops the method before any
        // user default slot is sent.
        await WriteParameterData(parameterDataToSend, progress, driveType, isOldMemoryMap, false, token).ConfigureAwait(false);
        
        // Built only when UserDefaultValues is non-empty, and sent only by an OptistickSmart.
        if (userDefaultDataToSend != null && this is OptistickSmart)
        {
            await WriteUserDefaultValues(driveType, progress, userDefaultDataToSend, token).ConfigureAwait(false);
        }
    }

    private async Task<bool> IsOptistickUsingOldMemoryMap(CancellationToken token)
    {
        // Only Optistick2 can report the old map; every other type skips the information read.
        if (this is not Optistick2)
        {
            return false;
        }

        var optInfo = await ReadOptistickInformationAsync(token).ConfigureAwait(false);
        return optInfo.IsOptistickClassicOldMemoryMap;
    }

    public async Task WriteParametersP(OptistickDriveInfo driveInfo, IProgress<ProgressModel> progress, CancellationToken token)
    {
        // Checksum writing is with the write functionality. We do not need to recalculate the checksums prior to write.
        OptiDriveType driveType = OptiDriveType.P2;
        
        // Packing with the new map for P gives a 320-value image with its header, visibility bits,
        // name and both checksums.
        GetValuesFromDriveInfo(driveInfo, false, out int[] parameterDataToSend, out int[] userDefaultDataToSend);
        
        await WriteParameterData(parameterDataToSend, progress, driveType, false, false, token).ConfigureAwait(false);
        
        // Here the user default write depends only on the array being non-null, so any Optistick
        // type reaches WriteUserDefaultValues.
        if (userDefaultDataToSend != null)
        {
            await WriteUserDefaultValues(driveType, progress, userDefaultDataToSend, token).ConfigureAwait(false);
        }
    }
    
    public virtual async Task WriteParametersEco(OptistickDriveInfo driveInfo, IProgress<ProgressModel> progress, CancellationToken token)
    {
        // Checksum writing is with the write functionality. We do not need to recalculate the checksums prior to write.
        OptiDriveType driveType = OptiDriveType.Eco;
        
        // Eco is packed with the P layout, because its drive type is not E2 or E3.
        GetValuesFromDriveInfo(driveInfo, false, out int[] parameterDataToSend, out int[] userDefaultDataToSend);

        await WriteParameterData(parameterDataToSend, progress, driveType, false, false, token).ConfigureAwait(false);
        
        if (userDefaultDataToSend != null)
        {
            await WriteUserDefaultValues(driveType, progress, userDefaultDataToSend, token).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// The caller supplies a complete image that already holds its checksums; this method only
    /// splits and sends it.
    /// </summary>
    private async Task WriteParameterData(int[] dataToWrite, IProgress<ProgressModel> progress, OptiDriveType driveType, bool isOldMemoryMap, bool isUserDefaultWrite, CancellationToken token)
    {
        ProgressModel progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0,
        };
        
        progress?.Report(progressModel);
        
        int maxIndex = driveType switch
        {
            OptiDriveType.P2 => MaxPIndex,
            OptiDriveType.Eco => MaxPIndex,
            OptiDriveType.E2 or OptiDriveType.E3 => isOldMemoryMap ? MaxEIndexOld : MaxEIndex,
            _ => throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null)
        };

        List<int[]> parameterValuesToSend = new List<int[]>();
        // GetRange needs the length to be a multiple of 8; the 96, 128 and 320 lengths built by
        // GetValuesFromDriveInfo all are.
        for (int i = 0; i < dataToWrite.Length; i += NumberOfValuesInOptibusMessage)
        {
            parameterValuesToSend.Add(dataToWrite.ToList().GetRange(i, NumberOfValuesInOptibusMessage).ToArray());
        }
        
        int startIndex = isUserDefaultWrite ? 100 : 0;

        int max = maxIndex + startIndex;
        
        // Sends slots startIndex to startIndex + maxIndex, taking chunk i − startIndex, so
        // dataToWrite must hold at least (maxIndex + 1) × 8 values.
        for (int i = startIndex; i <= max; i++)
        {
            int[] slotValues = parameterValuesToSend[i - startIndex];
            OptibusMessageGen2Send parameterWriteMsg = driveType switch
            {
                OptiDriveType.E2 or OptiDriveType.E3 => OptibusMessageFactory.CmdF2EParametersWriteSend(i, slotValues),
                OptiDriveType.P2 => OptibusMessageFactory.CmdF4P2ParametersWriteSend(i, slotValues),
                OptiDriveType.Eco => OptibusMessageFactory.CmdFAEcoParametersWriteSend(i, slotValues),
                _ => throw new ArgumentOutOfRangeException(nameof(driveType), driveType, null)
            };
            
            // Each slot is sent only after the previous reply arrives, and a missing reply stops
            // the write part way through.
            OptibusMessageGen2Receive parameterWriteResponse = await SendOptibusMessage<OptibusMessageGen2Receive>(parameterWriteMsg, token).ConfigureAwait(false);
            
            if(parameterWriteResponse == null)
                throw new NoResponseException();
            
            progressModel.Current = GetProgressPercent(i - startIndex, maxIndex);
            progress?.Report(progressModel);
        }
        
        progressModel.Current = 100;
        progress?.Report(progressModel);
    }

    /// <summary>
    /// Reads 128 PLC blocks in order and passes the bytes to FileHelper, which builds the file
    /// bytes returned.
    /// </summary>
    public async Task<byte[]> ReadPlc(IProgress<ProgressModel> progress, CancellationToken token)
    {
        ProgressModel progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0,
        };
        progress?.Report(progressModel);

        List<byte> plcData = new List<byte>();
        // The block count reuses the E image length constant, 128.
        for (int i = 0; i < EDriveParameterValuesLength; i++)
        {
            Gen2CmdF5PlcReadSend readMessage = OptibusMessageFactory.CmdF5PlcReadSend(i);

            Gen2CmdF5PlcReadReceive response = await SendOptibusMessage<Gen2CmdF5PlcReadReceive>(readMessage, token).ConfigureAwait(false);

            plcData.AddRange(response.PlcData);

            progressModel.Current = GetProgressPercent(i, EDriveParameterValuesLength);
            progress?.Report(progressModel);
        }

        // Byte 3 of the joined data is passed to the file builder as the program size.
        int plcProgramSize = plcData[3];
        // Copies the entire list; no bytes are trimmed here.
        List<byte> actualProgram = plcData.GetRange(0, plcData.Count);
        
        byte[] plcFileBytes = FileHelper.GetCompiledPlcProgramGen2Bytes(actualProgram.ToArray(), plcProgramSize);
        
        progressModel.Current = 100;
        progress?.Report(progressModel);

        return plcFileBytes;
    }
    
    public async Task WritePlc(IProgress<ProgressModel> progress, string filePathToReadFrom, CancellationToken token)
    {
        // The file is parsed into ready-made message payloads, one per write command, which are
        // sent with their list index as block number.
        Gen2PlcDataFile plcData = FileHelper.OpenCompiledPlcProgramGen2(filePathToReadFrom);
        
        ProgressModel progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0,
        };

        // Blocks are written strictly in order; a missing reply throws and leaves the blocks
        // already written in place.
        for (int i = 0; i < plcData.OptibusMessagePayloadBytes.Count; i ++)
        {
            var plcWriteMessage = OptibusMessageFactory.CmdF6PlcWriteSend(i, plcData.OptibusMessagePayloadBytes[i]);
            
            var response = await SendOptibusMessage<Gen2CmdF6PlcWriteReceive>(plcWriteMessage, token);

            if (response == null)
                throw new NoResponseException();

            progressModel.Current = GetProgressPercent(i, plcData.OptibusMessagePayloadBytes.Count);
            progress?.Report(progressModel);
        }
        
        progressModel.Current = 100;
        progress?.Report(progressModel);
    }
    
    public async Task WritePlc(IProgress<ProgressModel> progress, byte[] fileBytes, CancellationToken token)
    {
        // Same write loop as the file path overload, but the payloads come from bytes already in
        // memory.
        Gen2PlcDataFile plcData = FileHelper.ProcessPlcFileData(fileBytes);
        
        ProgressModel progressModel = new ProgressModel
        {
            Maximum = 100,
            Minimum = 0,
        };

        for (int i = 0; i < plcData.OptibusMessagePayloadBytes.Count; i ++)
        {
            var plcWriteMessage = OptibusMessageFactory.CmdF6PlcWriteSend(i, plcData.OptibusMessagePayloadBytes[i]);
            
            var response = await SendOptibusMessage<Gen2CmdF6PlcWriteReceive>(plcWriteMessage, token);

            if (response == null)
                throw new NoResponseException();

            progressModel.Current = GetProgressPercent(i, plcData.OptibusMessagePayloadBytes.Count);
            progress?.Report(progressModel);
        }
        
        progressModel.Current = 100;
        progress?.Report(progressModel);
    }

    public static OptistickDriveInfo GetDriveInfoFromValues(bool isEDrive, int[] allParameterValues, int[] allGroup0Values, int[] allUserDefaultValues, bool isOldMemoryMap = false)
    {
        // An image of the wrong length, e.g. 128 values on the old E map, gives null instead of an
        // exception.
        if (!IsParameterValuesArrayCorrectLength(isEDrive, isOldMemoryMap, allParameterValues, EDriveParameterValuesOldLength, EDriveParameterValuesLength, PDriveParameterValuesLength))
        {
            return null;
        }

        // The header and name are decoded from absolute positions in the full image, before the
        // header is stripped.
        DriveInformation driveInfo = ExtractDriveInformation(isEDrive, allParameterValues, isOldMemoryMap);

        int eLength = isOldMemoryMap ? EDriveParameterValuesOldLength : EDriveParameterValuesLength;
        
        // Example: new E copies 128 − 10 = 118 values from index 10 into a 128-long array, leaving
        // the last 10 entries zero.
        int pOrENonInfoLength = isEDrive ? eLength - DriveInfoCount : PDriveParameterValuesLength - DriveInfoCount;

        int[] actualParameterValues = new int[isEDrive ? eLength : PDriveParameterValuesLength];
        Array.ConstrainedCopy(allParameterValues, DriveInfoCount, actualParameterValues, 0, pOrENonInfoLength);
        
        // With the header gone, visibility words start at relative 81 for E and 256 for P.
        ParameterSetValue[] parameterSetValues = GetParameterSetValuesFromValues(isEDrive, isOldMemoryMap, actualParameterValues, PVisibilityStartIndex, EVisibilityStartIndex);

        ParameterSetValue[] userDefaultSetValues = null;
        
        if (IsParameterValuesArrayCorrectLength(isEDrive, isOldMemoryMap, allUserDefaultValues, EDriveParameterValuesOldLength, EDriveParameterValuesLength, PDriveParameterValuesLength))
        {
            // User defaults are decoded the same way, using the same header layout and lengths.
            int[] userDefaultValues = new int[isEDrive ? eLength : PDriveParameterValuesLength];
            Array.ConstrainedCopy(allUserDefaultValues, DriveInfoCount, userDefaultValues, 0, pOrENonInfoLength);
            
            userDefaultSetValues = GetParameterSetValuesFromValues(isEDrive, isOldMemoryMap, userDefaultValues, PVisibilityStartIndex, EVisibilityStartIndex);
        }
        
        ParameterSetValue[] group0ParameterSetValues = null;
        if (IsParameterValuesArrayCorrectLength(isEDrive, isOldMemoryMap, allGroup0Values, Group0Length, Group0Length, Group0Length))
        {
            // Group 0 drops its first 16 values and keeps the next 274; for P the 256 values and
            // their visibility words at 256 to 271 fit in that range.
            int[] x = new int[PDriveNameStartIndex - DriveNameCount];
            Array.ConstrainedCopy(allGroup0Values, DriveNameCount, x, 0, PDriveNameStartIndex - DriveNameCount);
            
            group0ParameterSetValues = GetParameterSetValuesFromValues(isEDrive, isOldMemoryMap, x, PVisibilityStartIndex, EVisibilityStartIndex);
        }

        return new OptistickDriveInfo
        {
            DriveInfo = driveInfo,
            ParameterValues = parameterSetValues,
            UserDefaultValues = userDefaultSetValues,
            Group0ParameterValues = group0ParameterSetValues,
        };
    }
    
    /// <summary>
    /// Decodes the header words 0 to 9 and, on new maps, the 16 name words; all indices are
    /// absolute image positions.
    /// </summary>
    private static DriveInformation ExtractDriveInformation(bool isEDrive, int[] allParameterValues, bool isOldMemoryMap)
    {
        PowerUnit powerUnit;
        
        if (isEDrive)
        {
            if (isOldMemoryMap)
            {
                // The old E map stores the unit as bit 0x10 of word 1, the same word that is
                // returned as RatingCode.
                powerUnit = (allParameterValues[1] & 0x10) == 0 ? PowerUnit.HorsePower : PowerUnit.KW;
            }
            else
            {
                // New E maps use the low byte of word 7, whose high byte is the default parameter
                // index.
                powerUnit = (allParameterValues[7] & 0x00FF) == 0 ? PowerUnit.HorsePower : PowerUnit.KW;
            }
        }
        else
        {
            // P/Eco use the high byte of word 7: 0x0100 reads as KW and 0x0000 as HorsePower.
            powerUnit = (allParameterValues[7] >> 8 & 0xFF) == 0 ? PowerUnit.HorsePower : PowerUnit.KW;
        }
        
        string driveName = string.Empty;
        
        if (!isOldMemoryMap)
        {
            // The full image must reach index 116 for E or 305 for P; PeakDrive pads its short
            // read so this holds.
            int startIndex = isEDrive ? EDriveNameStartIndex : PDriveNameStartIndex;
            List<int> driveNameRawValues = new List<int>();
            for (int i = startIndex; i < DriveNameCount + startIndex; i++)
            {
                driveNameRawValues.Add(allParameterValues[i]);
            }
            
            driveName = OptibusUtilities.IntArrayToString(driveNameRawValues);
        }

        // Example E: word 0 = 0x12 and word 9 = 0x34 give 0x1234; P images keep the full IdCode in
        // word 2.
        int idCode = isEDrive ? (allParameterValues[0] << 8) + allParameterValues[9] : allParameterValues[2];
        
        // Firmware versions are stored times 100, so 312 decodes as 3.12; E power rating is word 2
        // and P power rating is word 8.
        return new DriveInformation
        {
            IoFirmwareVersion = (decimal)allParameterValues[3] / 100,
            IoChecksum = allParameterValues[4],
            PsFirmwareVersion = (decimal)allParameterValues[5] / 100,
            PsChecksum = allParameterValues[6],
            DefaultParameterIndex = isEDrive ? (allParameterValues[7] >> 8 & 0xFF) : 0,
            PowerUnit = powerUnit,
            RatingCode = allParameterValues[1],
            PowerRating = (decimal)(isEDrive ? allParameterValues[2] : allParameterValues[8]) / 100,
            Mode = DriveMode.Normal,
            IdCode = idCode,
            DriveType = Gen2DriveMaster.GetDriveTypeFromDriveCode(idCode),
            DriveName = driveName,
        };
    }
    
    /// <summary>
    /// Builds the raw images for writing: it fills the 10 header words and places the parameters,
    /// visibility bits, name and checksums through AddParameterValuesToArray.
    /// </summary>
    public static void GetValuesFromDriveInfo(OptistickDriveInfo driveInfo, bool isOldMemoryMap, out int[] parameterData, out int[] userDefaultData)
    {
        bool isEDrive = driveInfo.DriveInfo.DriveType is OptiDriveType.E2 or OptiDriveType.E3;
        
        // Gives 96 for old E, 128 for new E and 320 for P/Eco, matching the slot counts that
        // WriteParameterData sends.
        int length = isEDrive ? isOldMemoryMap ? EDriveParameterValuesOldLength : EDriveParameterValuesLength : PDriveParameterValuesLength;

        int[] driveParameterData = new int[DriveInfoCount];
        if (isEDrive)
        {
            // Only E3 keeps the low IdCode byte in word 9; E2 writes zero there.
            int idCodeLowByte = driveInfo.DriveInfo.DriveType == OptiDriveType.E3 ? driveInfo.DriveInfo.IdCode & 0x00FF : 0x0000;
            int idCodeHighByte = (driveInfo.DriveInfo.IdCode >> 8) & 0xFF;
            
            driveParameterData[0] = idCodeHighByte;
            driveParameterData[1] = driveInfo.DriveInfo.RatingCode;
            // The decimal is multiplied by 100 and truncated, so 1.5 becomes 150 and 0.755 becomes
            // 75.
            driveParameterData[2] = (int)(driveInfo.DriveInfo.PowerRating * 100);
            driveParameterData[3] = (int)(driveInfo.DriveInfo.IoFirmwareVersion * 100);
            driveParameterData[4] = driveInfo.DriveInfo.IoChecksum;
            driveParameterData[5] = (int)(driveInfo.DriveInfo.PsFirmwareVersion * 100);
            driveParameterData[6] = driveInfo.DriveInfo.PsChecksum;

            // The old map has no words 7 to 9, so they stay zero.
            if (!isOldMemoryMap)
            {
                // Example: default index 2 with KW gives 0x0201, which ExtractDriveInformation
                // decodes back to index 2 and KW.
                driveParameterData[7] = ((driveInfo.DriveInfo.DefaultParameterIndex & 0xFF) << 8) + (driveInfo.DriveInfo.PowerUnit == PowerUnit.KW ? 1 : 0);
                driveParameterData[8] = 0x0000;
                driveParameterData[9] = idCodeLowByte;
            }
        }
        else
        {
            // P/Eco also store the high IdCode byte in word 0, but reading uses only the full
            // IdCode in word 2.
            int idCodeHighByte = (driveInfo.DriveInfo.IdCode >> 8) & 0xFF;
            
            driveParameterData[0] = idCodeHighByte;
            driveParameterData[1] = driveInfo.DriveInfo.RatingCode;
            driveParameterData[2] = driveInfo.DriveInfo.IdCode;
            driveParameterData[3] = (int)(driveInfo.DriveInfo.IoFirmwareVersion * 100);
            driveParameterData[4] = driveInfo.DriveInfo.IoChecksum;
            driveParameterData[5] = (int)(driveInfo.DriveInfo.PsFirmwareVersion * 100);
            driveParameterData[6] = driveInfo.DriveInfo.PsChecksum;
            driveParameterData[7] = driveInfo.DriveInfo.PowerUnit == PowerUnit.HorsePower ? 0x0000 : 0x0100;
            driveParameterData[8] = (int)(driveInfo.DriveInfo.PowerRating * 100);
            driveParameterData[9] = 0x0000;
        }

        // The array starts zeroed, which the visibility bits added with += in
        // AddParameterValuesToArray rely on.
        parameterData = new int[length];
        for (int i = 0; i < driveParameterData.Length; i++)
        {
            parameterData[i] = driveParameterData[i];
        }
        
        AddParameterValuesToArray(driveInfo.DriveInfo, driveInfo.ParameterValues, isOldMemoryMap, parameterData);
        
        // The user default image reuses the same header words, but a separate zeroed array keeps
        // its visibility bits and checksums apart.
        if (driveInfo.UserDefaultValues != null && driveInfo.UserDefaultValues.Length > 0)
        {
            userDefaultData = new int[length];
            for (int i = 0; i < driveParameterData.Length; i++)
            {
                userDefaultData[i] = driveParameterData[i];
            }
            AddParameterValuesToArray(driveInfo.DriveInfo, driveInfo.UserDefaultValues, isOldMemoryMap, userDefaultData);
        }
        else
        {
            userDefaultData = null;
        }
    }

    /// <summary>
    /// Adds the parameter values to the drive information array
    /// </summary>
    private static void AddParameterValuesToArray(DriveInformation driveInfo, ParameterSetValue[] parameterData, bool isOldMemoryMap, int[] driveParameterData)
    {
        // Order matters: values and visibility bits are placed first, then the name, then the
        // parameter info checksum, and last the full checksum, which covers the parameter info
        // checksum.
        bool isEDrive = driveInfo.DriveType is OptiDriveType.E2 or OptiDriveType.E3;

        int parameterValueIndex = 0;
        int nonVisibilityReferenceStartIndex = PVisibilityStartIndex;
        if (isEDrive)
        {
            // E visibility bits are offset by one, so parameter 1 is bit 0 of the first word and
            // parameter 17 is bit 0 of the second.
            parameterValueIndex = 1;
            nonVisibilityReferenceStartIndex = EVisibilityStartIndex;
        }

        //Add parameter values
        for (int i = 0; i < parameterData.Length; i++)
        {
            ParameterSetValue parameter = parameterData[i];
            // Values are stored as 16-bit words starting after the header, so −1 is stored as
            // 65535.
            driveParameterData[DriveInfoCount + i] = (ushort)parameter.ParameterValue;

            // The old map and E2 images carry no visibility words, name or parameter info
            // checksum.
            if (!isOldMemoryMap && driveInfo.DriveType != OptiDriveType.E2)
            {
                //Determine Hidden/Visible and set non-visibility values
                int visibleInt = parameter.IsVisible == false ? 1 : 0;
                // A set bit means hidden. Example P parameter 20 sets bit 4 of word 256 + 10 + 1 =
                // 267; reading tests the same bit.
                driveParameterData[nonVisibilityReferenceStartIndex + DriveInfoCount + ((i - parameterValueIndex) / DriveNameCount)] +=
                    visibleInt << ((i - parameterValueIndex) % DriveNameCount);
            }
        }
        
        if (!isOldMemoryMap && driveInfo.DriveType != OptiDriveType.E2)
        {
            //Add drive name
            if (!string.IsNullOrEmpty(driveInfo.DriveName))
            {
                // The name is turned into 16 words and written at the absolute name start, 101 or
                // 290.
                int[] nameValues = OptibusUtilities.StringToIntArray(driveInfo.DriveName, 16);

                int nameIndex = isEDrive ? EDriveNameStartIndex : PDriveNameStartIndex;
                for (int i = 0; i < nameValues.Length; i++)
                {
                    driveParameterData[nameIndex + i] = nameValues[i];
                }
            }

            //Calculate parameter info checksum
            int parameterInfoChecksumIndex = isEDrive ? EDriveParameterChecksumIndex : PDriveParameterChecksumIndex;
            // The end argument is exclusive, so this sums indices 10 to 119 for E (10 to 311 for
            // P) and stores the result at 121 (313).
            ushort parameterInfoChecksum = CalculateChecksum(DriveInfoCount, parameterInfoChecksumIndex - 1, driveParameterData);
            driveParameterData[parameterInfoChecksumIndex] = parameterInfoChecksum;
        }

        //Calculate checksum
        ushort fullChecksum = CalculateChecksum(0, driveParameterData.Length - 1, driveParameterData);
        driveParameterData[driveParameterData.Length - 1] = fullChecksum;
    }
    
    private static ushort CalculateChecksum(int minIndex, int count, int[] driveParameterData)
    {
        ushort sum = 0x0000;
        // The second argument is an exclusive end index, not a count.
        for (int i = minIndex; i < count; i ++)
        {
            // The 16-bit sum wraps, so 0xFFFF + 2 gives 0x0001.
            sum += (ushort)driveParameterData[i];
        }

        // Returns the one's complement of the 16-bit sum, e.g. a sum of 0x0003 gives 0xFFFC.
        return (ushort)~(sum & 0xFFFF);
    }

    private static bool IsParameterValuesArrayCorrectLength(bool isEDrive, bool isOldMemoryMap, int[] values, int oldEDriveLength, int newEDriveLength, int pDriveLength)
    {
        // Null or empty arrays count as absent data rather than errors, which lets callers pass
        // unread user default or group 0 arrays.
        if (values == null || values.Length == 0)
        {
            return false;
        }

        if (isEDrive)
        {
            return isOldMemoryMap ? values.Length == oldEDriveLength : values.Length == newEDriveLength;
        }

        return values.Length == pDriveLength;
    }
    
    /// <summary>
    /// Expects the header already removed; it reads 81 or 256 values from the start of the array
    /// and their visibility bits further on.
    /// </summary>
    private static ParameterSetValue[] GetParameterSetValuesFromValues(bool isEDrive, bool isOldMemoryMap, int[] parameterValues, int pVisibilityStartIndex, int eVisibilityStartIndex)
    {
        int eParamSetLength = isEDrive ? EParameterSetLength : PParameterSetLength;
        ParameterSetValue[] parameterSetValues = new ParameterSetValue[eParamSetLength];
        
        for (int i = 0; i < eParamSetLength; i ++)
        {
            int parameterValue = parameterValues[i];

            if (isEDrive && isOldMemoryMap)
            {
                // The old E map has no visibility words, so every parameter is marked visible.
                parameterSetValues[i] = new ParameterSetValue(parameterValue, true);
            }
            else
            {
                int eSubtractValue = 0;
                int visibilityStartIndex = pVisibilityStartIndex;
                if (isEDrive)
                {
                    eSubtractValue = 1;
                    visibilityStartIndex = eVisibilityStartIndex;
                }
                
                // A clear bit means visible. Example: E parameter 18 reads bit 1 of word 81 + 1.
                bool isParameterVisible = ((parameterValues[visibilityStartIndex + ((i - eSubtractValue) / DriveNameCount)] >> ((i - eSubtractValue) % DriveNameCount)) & 0x01) == 0;
                parameterSetValues[i] = new ParameterSetValue(parameterValue, isParameterVisible);
            }
        }

        return parameterSetValues;
    }
}

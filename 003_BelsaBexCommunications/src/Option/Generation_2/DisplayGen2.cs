/*
 * Checks that a display firmware image fits the connected display, then streams it to the display
 * line by line. The two entry points each accept only their own group of display types.
 * UpdateDriveDisplay takes contents that are already parsed, and UpdateRemoteDisplay verifies and
 * parses a file path first; both then share UpdateDisplayFirmware. That method first requests the
 * boot ID record and, unless IsNewDisplay is set, requires its processor and device IDs to fit
 * both the display type and the file. SendFileToDisplay then sends each programming message,
 * reports progress after each one, and stops at the first reply that differs from the expected
 * one.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Helpers.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming.IO;

namespace BelsaBex.Communications.Option.Generation_2;

// Unsupported stuff for right now
#pragma warning disable 1591

public class DisplayGen2 : Option
{
    /// <summary>
    /// A single factory builds every message this class sends.
    /// </summary>
    private readonly OptibusMessageGen2Factory _optibusMessageFactory = new OptibusMessageGen2Factory();

    public DisplayGen2(CommsConnection communicationsConnection) : base(communicationsConnection)
    {
    }


    /// <summary>
    /// When true, the boot ID is still requested, but both validations are skipped and the file is
    /// sent as is.
    /// </summary>
    internal bool IsNewDisplay { get; set; }

    /// <summary>
    /// Only DriveOled and DriveTft are accepted; any other type throws ArgumentException before a
    /// message is sent.
    /// </summary>
    internal async Task UpdateDriveDisplay(Gen2DisplayType displayType, IProgress<ProgressModel> progress, IoFileContents ioFileContents, CancellationToken token)
    {
        switch (displayType)
        {
            case Gen2DisplayType.DriveOled:
            case Gen2DisplayType.DriveTft:
                await UpdateDisplayFirmware(displayType, progress, ioFileContents, token).ConfigureAwait(false);
                break;
            default:
                throw new ArgumentException("not drive display", nameof(displayType));
        }
    }

    /// <summary>
    /// Only the three remote types are accepted. A null or empty path throws ArgumentNullException,
    /// and drive or undefined types throw ArgumentException. The file is verified by FileHelper
    /// before the display is contacted.
    /// </summary>
    public async Task UpdateRemoteDisplay(Gen2DisplayType displayType, IProgress<ProgressModel> progress, string displayFirmwareFilePath, CancellationToken token)
    {
        switch (displayType)
        {
            case Gen2DisplayType.OptiPort2:
            case Gen2DisplayType.OptiPadOled:
            case Gen2DisplayType.OptiPadTft:
            {
                if (string.IsNullOrEmpty(displayFirmwareFilePath))
                {
                    throw new ArgumentNullException(nameof(displayFirmwareFilePath));
                }

                IoFileContents ioFileContents = FileHelper.VerifyGen2IoFileAndGetContents(displayFirmwareFilePath);

                await UpdateDisplayFirmware(displayType, progress, ioFileContents, token).ConfigureAwait(false);
                break;
            }
            case Gen2DisplayType.DriveOled:
            case Gen2DisplayType.DriveTft:
            default:
                throw new ArgumentException("not remote display", nameof(displayType));
        }
    }

    private async Task UpdateDisplayFirmware(Gen2DisplayType displayType, IProgress<ProgressModel> progress, IoFileContents ioFileContents, CancellationToken token)
    {
        // This request runs before the IsNewDisplay check, so a failing boot ID request stops new
        // displays too.
        var bootId = await SendOptibusMessage<Gen2BootIdRecordIoReceive>(_optibusMessageFactory.Gen2ProgBootIdIo(), token).ConfigureAwait(false);

        if (IsNewDisplay)
        {
            await SendFileToDisplay(progress, ioFileContents, token).ConfigureAwait(false);
            return;

        }

        // The processor check runs first, so a file that mismatches on both counts reports a
        // processor mismatch.
        ValidateProcessorInfo(displayType, ioFileContents, bootId);
        ValidateDeviceId(displayType, ioFileContents, bootId);

        await SendFileToDisplay(progress, ioFileContents, token).ConfigureAwait(false);
    }

    /// <summary>
    /// Three checks run in order: the device ID must be defined in DeviceId, must be allowed for
    /// displayType, and must match the file's ID or be accepted as a conversion. Every failure
    /// throws the same FileAndDeviceDoNotMatch status.
    /// </summary>
    private void ValidateDeviceId(Gen2DisplayType displayType, IoFileContents ioFileContents, Gen2BootIdRecordIoReceive ioRecord)
    {
        int displayDeviceId = ioRecord.DeviceId;
        if (!Enum.IsDefined(typeof(DeviceId), displayDeviceId))
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Device ID mismatch");
        }

        if (!IsValidDeviceId(displayDeviceId, displayType))
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Device ID mismatch");
        }
        // A file may differ from the device ID only for the paired branded variants accepted by
        // IsBridadorConversion.
        if (ioFileContents.DeviceId != displayDeviceId && !IsBridadorConversion(displayDeviceId, ioFileContents.DeviceId))
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Device ID mismatch");
        }
    }

    /// <summary>
    /// Same three-step pattern as ValidateDeviceId, but the file's processor type must equal the
    /// record's exactly, with no conversion pairs.
    /// </summary>
    private void ValidateProcessorInfo(Gen2DisplayType displayType, IoFileContents ioFileContents, Gen2BootIdRecordIoReceive ioRecord)
    {
        int processorInfo = ioRecord.ProcessorInfo;
        if (!Enum.IsDefined(typeof(Gen2ProcessorType), processorInfo))
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Processor ID mismatch");
        }
        if (!IsValidProcessorId(processorInfo, displayType))
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Processor ID mismatch");
        }
        if (ioFileContents.ProcessorType != processorInfo)
        {
            throw new ProgrammingException(ProgrammingStatus.FileAndDeviceDoNotMatch, "Processor ID mismatch");
        }
    }

    /// <summary>
    /// Maximum is the line count, and a report at zero goes out before sending. A 200-line file
    /// therefore yields 201 reports, with Current running from 0 to 200.
    /// </summary>
    private async Task SendFileToDisplay(IProgress<ProgressModel> progress, IoFileContents ioFileContents, CancellationToken token)
    {
        var prog = new ProgressModel
        {
            Minimum = 0,
            Current = 0,
            Maximum = ioFileContents.ProgrammingMessages.Length
        };
        progress?.Report(prog);
        foreach (string ioFileLine in ioFileContents.ProgrammingMessages)
        {
            OptibusMessageGen2Send progCmd = _optibusMessageFactory.GetIoProgrammingMessageFromString(ioFileLine);
            // Progress advances before the reply is checked, so a line that fails still counts as
            // done.
            var progResp = await SendOptibusMessage<Gen2IoFileMessagesReceive>(progCmd, token).ConfigureAwait(false);
            prog.Current++;
            progress?.Report(prog);


            // If the factory returns any other message type, there is no expected response to
            // compare against, and the line is treated as a failure.
            var checkCmd = progCmd as Gen2IoFileGen2IoMessagesSend;
            if (checkCmd == null || progResp.Response != checkCmd.ExpectedResponse)
                throw new NoResponseException("Response was not what was expected");
        }
    }
    /// <summary>
    /// Accepts exactly four device/file pairs, each swapping a base ID with its Bridador
    /// counterpart in either direction. Equal IDs return false here, because the caller tests
    /// equality first.
    /// </summary>
    private static bool IsBridadorConversion(int deviceId, int fileDeviceId)
    {
        switch ((DeviceId)deviceId)
        {
            case DeviceId.OptiPort2:
                if (((DeviceId)fileDeviceId) != DeviceId.BridadorOptiPort)
                {
                    return false;
                }

                break;
            case DeviceId.BridadorOptiPort:
                if (((DeviceId)fileDeviceId) != DeviceId.OptiPort2)
                {
                    return false;
                }
                break;
            case DeviceId.TftOptiPad:
                if (((DeviceId)fileDeviceId) != DeviceId.BridadorTftOptiPad)
                {

                    return false;
                }
                break;
            case DeviceId.BridadorTftOptiPad:
                if ((DeviceId)fileDeviceId != DeviceId.TftOptiPad)
                {
                    return false;
                }
                break;
            default:
                return false;

        }
        return true;
    }
    /// <summary>
    /// OptiPort2 and OptiPadTft each accept a base ID or its Bridador ID; every other display type
    /// accepts a single ID.
    /// </summary>
    private bool IsValidDeviceId(int deviceId, Gen2DisplayType displayType)
    {
        switch (displayType)
        {
            case Gen2DisplayType.OptiPort2:
                return deviceId == (int)DeviceId.OptiPort2 || deviceId == (int)DeviceId.BridadorOptiPort;
            case Gen2DisplayType.OptiPadOled:
                return deviceId == (int)DeviceId.OledOptiPad;
            case Gen2DisplayType.OptiPadTft:
                return deviceId == (int)DeviceId.TftOptiPad || deviceId == (int)DeviceId.BridadorTftOptiPad;
            case Gen2DisplayType.DriveOled:
                return deviceId == (int)DeviceId.OledDisplay;
            case Gen2DisplayType.DriveTft:
                return deviceId == (int)DeviceId.TftDisplay;
            default:
                return false;
        }
    }

    /// <summary>
    /// The Oled processor serves both OptiPadOled and DriveOled, and Tft serves DriveTft and
    /// OptiPadTft; the enum values are compared after a byte cast.
    /// </summary>
    private bool IsValidProcessorId(int processorId, Gen2DisplayType displayType)
    {
        switch (displayType)
        {
            case Gen2DisplayType.OptiPort2:
                return processorId == (byte)Gen2ProcessorType.OptiPort;
            case Gen2DisplayType.OptiPadOled:
                return processorId == (byte)Gen2ProcessorType.Oled;
            case Gen2DisplayType.DriveOled:
                return processorId == (byte)Gen2ProcessorType.Oled;
            case Gen2DisplayType.DriveTft:
                return processorId == (byte)Gen2ProcessorType.Tft;
            case Gen2DisplayType.OptiPadTft:
                return processorId == (byte)Gen2ProcessorType.Tft;
            default:
                return false;
        }
    }
}

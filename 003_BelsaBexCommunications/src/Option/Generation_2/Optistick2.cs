/*
 * Specialises the generation-2 storage option for this stick type. ReadOptistickInformationAsync
 * reports fixed capability flags and adds version data from an F0 request when that request
 * succeeds. Group 0 and user-default operations are refused with NotSupportedException, and the
 * Eco parameter read and write reuse the P variants of the base class.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Option.Generation_2;

// Unsupported stuff for right now
#pragma warning disable 1591

public class Optistick2 : OptistickStorageGen2
{
    public Optistick2(CommsConnection communicationsConnection) : base(communicationsConnection)
    {
    }

    /// <summary>
    /// The flags are set before the request, so a failed request still returns them. Any exception
    /// is only logged, and the version and serial fields stay at their defaults. AppSvn is set to 0
    /// only on success, since the F0 reply carries no SVN field here.
    /// </summary>
    public override async Task<OptistickInformation> ReadOptistickInformationAsync(CancellationToken token)
    {
        var optistickInfo = new OptistickInformation
        {
            IsDriveFirmwareUpdatesSupported = true,
            IsParameterSetEraseSupported = false,
            IsSecurityEnabled = false,
            OptistickType = OptistickType.OptistickClassic
        };

        try
        {
            var optibusMessage = OptibusMessageFactory.CmdF0OptistickVersionInfoSend();
            var cmdF0OptistickVersionInfoReceive = await SendOptibusMessage<Gen2CmdF0OptistickVersionInfoReceive>(optibusMessage, token).ConfigureAwait(false);

            optistickInfo.AppVersion = cmdF0OptistickVersionInfoReceive.FirmwareVersion;
            optistickInfo.AppRevision = cmdF0OptistickVersionInfoReceive.FirmwareRevision;
            optistickInfo.AppSvn = 0;
            optistickInfo.SerialNumber = cmdF0OptistickVersionInfoReceive.SerialNumber;
        }
        catch
        {
            // Do not throw this
            BelsaBexCommunicationsLogger.LogInformation("Could not get Optistick 2 information");
        }

        return optistickInfo;
    }

    /// <summary>
    /// These overrides are not async, so the exception is thrown at the call itself rather than
    /// stored in a returned task.
    /// </summary>
    protected override Task<int[]> ReadGroup0ValuesAsync(OptiDriveType driveType, IProgress<ProgressModel> progress, CancellationToken token)
    {
        throw new NotSupportedException();
    }

    protected override Task<int[]> ReadUserDefaultValues(OptiDriveType driveType, IProgress<ProgressModel> progress, CancellationToken token)
    {
        throw new NotSupportedException();
    }

    protected override Task WriteUserDefaultValues(OptiDriveType driveType, IProgress<ProgressModel> progress, int[] userDefaultValues, CancellationToken token)
    {
        throw new NotSupportedException();
    }
    /// <summary>
    /// Eco reads and writes take the same path as P, so any change to ReadParametersP or
    /// WriteParametersP affects both.
    /// </summary>
    public override Task<OptistickDriveInfo> ReadParametersEco(IProgress<ProgressModel> progress, CancellationToken token)
    {
        return ReadParametersP(progress, token);
    }

    public override Task WriteParametersEco(OptistickDriveInfo driveInfo, IProgress<ProgressModel> progress, CancellationToken token)
    {
        return WriteParametersP(driveInfo, progress, token);
    }
}

/*
 * Drives an Ethernet option module through a generation-3 drive master that shares this option's
 * connection. It can identify the module, stream its process data and reprogram its firmware,
 * webserver resources or protocol. Process data is read in two steps: a config file is parsed
 * first, and only if it holds entries is the live data file streamed, with each chunk passed to
 * the caller's callback. Every update writes a file to an internal path, sends the program command
 * and then waits for the module to return, either by reconnecting and pinging or by finding it
 * again by MAC address.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation3;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Messages.OptibusBinary;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace BelsaBex.Communications.Option.Generation_3;

public class GenericEthernetOption : Option
{
    /// <summary>
    /// Handles every file transfer, ping, program and reset call in this class; it is built on the
    /// same connection as the base option and must be given any new connection through UpdateComms.
    /// </summary>
    private readonly Gen3DriveMaster _gen3Master;

    public GenericEthernetOption(CommsConnection connection) : base(connection)
    {
        _gen3Master = new Gen3DriveMaster(connection);
    }

    public override void UpdateComms(CommsConnection connection)
    {
        // The base property is set before the master is updated so that both use the same
        // connection; later calls such as Stop and Start act on this connection.
        CommsConnection = connection;
        _gen3Master?.UpdateComms(CommsConnection);
    }

    /// <summary>
    /// Identify an ethernet module in front of this device
    /// </summary>
    /// <param name="address"></param>
    /// <returns></returns>
    public Task WinkAsync(DeviceAddress address)
    {
        return _gen3Master.Wink(address);
    }

    /// <summary>
    /// The callback gets one EthernetProcessData holding only ConfigCollection, then one holding
    /// only DataCollection for each streamed chunk; a null callback still reads the files but
    /// discards the results.
    /// </summary>
    public async Task StreamProcessData(DeviceAddress address, Action<EthernetProcessData>? processDataAction, CancellationToken token)
    {
        using var mem = new MemoryStream();
        using var fileStream = new BinaryWriter(mem);

        var status = await _gen3Master.ReadFile(address, "/enet/processDataCfg.bin", fileStream,null,token);
        // A missing config file (DoesNotExist) is accepted and parses as an empty collection, so
        // no streaming starts.
        if (status is not (FileStatus.Ok or FileStatus.DoesNotExist))
            throw new FileReadException(status, "Failed to process data config");

        // Writing leaves the stream position at the end; without rewinding, the reader would see
        // no bytes and the config collection would be empty.
        mem.Rewind();
        using var binaryReader = new BigEndianBinaryReader(mem);

        var configCollection = new ProcessDataConfigCollection(binaryReader);
        processDataAction?.Invoke(new EthernetProcessData(configCollection));

        // read the process data
        if (configCollection.Count > 0)
            await _gen3Master.StreamFileAsync(address, "/enet/processData.bin",token,
                bytes =>
                {
                    // Each chunk is parsed on its own, so records are decoded correctly only when
                    // a chunk holds whole records.
                    using var mem = new MemoryStream(bytes);
                    using var binaryWriter = new BinaryWriter(mem);
                    mem.Rewind();

                    using var binaryReader = new BigEndianBinaryReader(mem);
                    var dataCollection = new ProcessDataCollection(binaryReader);
                    processDataAction?.Invoke(new EthernetProcessData(dataCollection));
                });
    }
    
    /// <summary>
    /// Firmware and webserver updates differ only in target path and in the wait before the first
    /// reconnect attempt, 10 seconds here and 3 seconds for the webserver.
    /// </summary>
    public Task UpdateFirmware(DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token, ProgressModel? sharedProgress = null)
    {
        return Program("/enet/fw.enetfw", TimeSpan.FromSeconds(10), address, filePath, progress, token, sharedProgress);
    }

    public Task UpdateWebserver(DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token, ProgressModel? sharedProgress = null)
    {
        return Program("/enet/fw.enetres", TimeSpan.FromSeconds(3), address, filePath, progress, token, sharedProgress);
    }

    /// <summary>
    /// Because the module can come back at a different IP address, it is found before the update to
    /// record its MAC address. After programming, the connection is stopped and it waits one
    /// minute. It then searches again and matches on that MAC, and the connection address is
    /// rewritten to the new module IP. The connection is left stopped.
    /// </summary>
    public async Task UpdateProtocol(DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token, ProgressModel? sharedProgress = null)
    {
        var commsAddress = CommsConnection.Settings.Address;
        var discovery = new CommsDeviceDiscoverer();
        // This first search is narrowed by the peer IP and takes the first result, so it fails
        // with CannotFindDevice before any file is written if nothing answers.
        var deviceBeforeUpdate = (await discovery.SearchForEthernetDevices(commsAddress.ClientIpAddress, token, commsAddress.PeerIpAddress).ConfigureAwait(false)).FirstOrDefault();
        if (deviceBeforeUpdate == null)
            throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);

        var macAddress = deviceBeforeUpdate.MacAddress;
        var status = await WriteFileAndProgram("/protocol/fw.hiff", address, filePath, progress, token, sharedProgress).ConfigureAwait(false);
        try
        {
            if (sharedProgress != null)
            {
                sharedProgress.IsIndeterminate = true;
                progress?.Report(sharedProgress);
            }

            if (status is FirmwareUpdateResponse.Rebooting or FirmwareUpdateResponse.Ready)
            {
                // usually the eth module will keep working after a protocol update so we need to manually restart it
                await CommsConnection.Stop().ConfigureAwait(false);
                await Task.Delay(TimeSpan.FromMinutes(1), token).ConfigureAwait(false);

                // look for the module again, as it might have a different IP address 
                var deviceAfterUpdate = (await discovery.SearchForEthernetDevices(commsAddress.ClientIpAddress, token).ConfigureAwait(false)).FirstOrDefault(d => d.MacAddress == macAddress);
                if (deviceAfterUpdate == null)
                    throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);

                CommsConnection.Settings.Address =
                    new ConnectionAddress(commsAddress.ClientIpAddress, deviceAfterUpdate.ModuleIpAddress.ToString());
            }
            else
            {
                _gen3Master.ThrowCorrectProgrammingException(status);
            }
        }
        finally
        {
            // Runs on both success and exception, so a shared progress bar always ends full and
            // determinate.
            if (sharedProgress != null)
            {
                sharedProgress.IsIndeterminate = false;
                sharedProgress.Current = sharedProgress.Maximum;
                progress?.Report(sharedProgress);
            }
        }
    }

    /// <summary>
    /// On a Rebooting or Ready response the connection is stopped, the code waits for the given
    /// timeout, and then it makes up to 20 tries to Start and Ping with a one-second pause after
    /// each failure. For a firmware update that means 10 seconds plus up to roughly 20 more seconds
    /// of retries. Cancelling the token ends the wait by throwing from Task.Delay.
    /// </summary>
    private async Task Program(string internalPath, TimeSpan timeout, DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token, ProgressModel? sharedProgress)
    {
        var status = await WriteFileAndProgram(internalPath, address, filePath, progress, token, sharedProgress).ConfigureAwait(false);
        if (status is FirmwareUpdateResponse.Rebooting or FirmwareUpdateResponse.Ready)
        {
            await CommsConnection.Stop().ConfigureAwait(false);

            await Task.Delay(timeout, token).ConfigureAwait(false);
            var triesLeft = 20;
            while (triesLeft > 0)
            {
                try
                {
                    // connect and ping until successful
                    await CommsConnection.Start().ConfigureAwait(false);
                    await _gen3Master.Ping(address, token).ConfigureAwait(false);

                    break;
                }
                catch
                {
                    await CommsConnection.Stop().ConfigureAwait(false);
                    await Task.Delay(TimeSpan.FromSeconds(1), token).ConfigureAwait(false);
                }

                triesLeft--;
            }

            // The counter reaches zero only when all 20 tries failed; a successful try breaks out
            // before decrementing, so it leaves at least 1.
            if (triesLeft == 0)
            {
                if (Debugger.IsAttached)
                    Debugger.Break();
                throw new ProgrammingException(ProgrammingStatus.CannotFindDevice);
            }
        }
        else
        {
            _gen3Master.ThrowCorrectProgrammingException(status);
        }
    }

    /// <summary>
    /// The whole file is read into memory and written, and the write must return Ok or Created. A
    /// shared progress model is advanced one stage after the write and one after programming.
    /// </summary>
    private async Task<FirmwareUpdateResponse> WriteFileAndProgram(string internalPath, DeviceAddress address, string filePath, IProgress<ProgressModel>? progress, CancellationToken token, ProgressModel? sharedProgress)
    {
        if (CommsConnection == null)
            throw new InvalidOperationException("Communications must be setup before programming the ethernet module");

        var data = File.ReadAllBytes(filePath);
        var result = await _gen3Master.WriteFileAsync(address, internalPath, data, progress, token, sharedProgress, true).ConfigureAwait(false);
        if (result is not (FileStatus.Ok or FileStatus.Created))
            throw new FileWriteException(result, $"Failed to write config file with status {result}");

        if (sharedProgress != null)
        {
            sharedProgress.CurrentStage++;
            progress?.Report(sharedProgress);
        }

        // This is returned if ProgramDevice throws and the reset reports failure, which makes
        // callers throw through ThrowCorrectProgrammingException.
        var status = FirmwareUpdateResponse.ErrorTimeout;
        try
        {
            status = await _gen3Master.ProgramDevice(address).ConfigureAwait(false);
            if (sharedProgress != null)
            {
                sharedProgress.CurrentStage++;
                progress?.Report(sharedProgress);
            }
        }
        catch
        {
            // A successful reset after a failed program command counts as Rebooting, so callers
            // still go on to reconnect.
            if (await _gen3Master.Reset(address).ConfigureAwait(false))
                status = FirmwareUpdateResponse.Rebooting;
        }

        return status;
    }
}

/// <summary>
/// Each instance carries exactly one of the two collections and the other stays null; callers tell
/// config from data by which property is set.
/// </summary>
public class EthernetProcessData
{
    public EthernetProcessData(ProcessDataConfigCollection configCollection)
    {
        ConfigCollection = configCollection;
    }

    public EthernetProcessData(ProcessDataCollection dataCollection)
    {
        DataCollection = dataCollection;
    }

    public ProcessDataCollection? DataCollection { get; }
    public ProcessDataConfigCollection? ConfigCollection { get; }
}

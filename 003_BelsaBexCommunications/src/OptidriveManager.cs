/*
 * Wraps a Gen3DriveMaster built over a CommsConnection and exposes drive operations as async
 * methods, each with a blocking twin that runs the async version through
 * Nito.AsyncEx.AsyncContext.Run. These operations include pings, parameter reads and writes,
 * default and save commands, firmware and encoder updates, file transfers and a data scope. A
 * connection must be supplied by a constructor or an UpdateComms* call first, because Master is
 * only created there and most calls forward to it. Parameter arrays are split into requests of at
 * most 20 entries. The scope keeps its cancellation source in a field so StopScopeAsync can end
 * the stream that StartScopeAsync began, and scope bytes are decoded into timestamped packets by
 * GetDataPackets using the layout that ScopeInfo parses.
 */
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Drives.Generation3;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Looper;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.Scope;
using System.IO;

namespace BelsaBex.Communications;

public sealed class OptidriveManager : IDriveManager
{
    /// <summary>
    /// Upper bound on parameters per request; WriteParameterSetAsync and ReadParametersAsync split
    /// arrays at this size, so 45 parameters become requests of 20, 20 and 5.
    /// </summary>
    private const int MaxParameterRwDefault = 20;

    public const int MaxDriveAddress = 247;

    /// <summary>
    /// Group 14, parameter 4: read as a bool by IsScopeArmedAsync and written as 1 or 0 by
    /// ArmScopeAsync.
    /// </summary>
    private readonly ObjectIdentifier _armParameter = new IdlParameterObject(14, 4);

    /// <summary>
    /// Group 14, parameter 3: ReadScopeTriggerDataAsync refuses to read scope data while this reads
    /// as true.
    /// </summary>
    private readonly ObjectIdentifier _scopeCaptureModeParameter = new IdlParameterObject(14, 3);

    /// <summary>
    /// Rebuilt by UpdateComms for every new connection; it stays null after the parameterless
    /// constructor until an UpdateComms* method runs, and most methods below dereference it without
    /// a null check.
    /// </summary>
    internal Gen3DriveMaster Master;

    /// <summary>
    /// Replaced on each StartScopeAsync, so only the latest scope session's source is held and
    /// cancelled by StopScopeAsync.
    /// </summary>
    private CancellationTokenSource _scopeCancelSource = new();


    /// <summary>
    /// Adopts an existing connection and builds the drive master over it.
    /// </summary>
    public OptidriveManager(CommsConnection commsConnection)
    {
        BelsaBexCommunicationsLogger.LogTrace($"Optidrive manager created with settings {commsConnection.Settings}");
        UpdateComms(commsConnection);
    }

    /// <summary>
    /// Creates a fresh CommsConnection from the settings, then the master over it.
    /// </summary>
    public OptidriveManager(ConnectionSettings settings)
    {
        BelsaBexCommunicationsLogger.LogTrace($"Optidrive manager created with settings {settings}");
        UpdateCommsSettings(settings);
    }

    /// <summary>
    /// Leaves CommsConnection and Master null, so an UpdateComms* call is required before any drive
    /// operation.
    /// </summary>
    public OptidriveManager()
    {
        BelsaBexCommunicationsLogger.LogTrace("Optidrive manager created with no settings");
        // Default no address
    }

    /// <summary>
    /// Passes through to the master; while no master exists it reads 0 and ignores writes instead
    /// of throwing.
    /// </summary>
    public int ScopePollDelay { get => Master?.ScopePollDelay ?? 0; set { if (Master is not null) { Master.ScopePollDelay = value; } } }

    public CommsConnection CommsConnection { get; set; }

    public void StopComms()
    {
        // Blocks until StopCommsAsync finishes; with no connection it returns at once.
        ExecuteSync(StopCommsAsync);
    }

    public void StartComms()
    {
        // Blocks on StartCommsAsync, so the InvalidOperationException for a missing connection
        // surfaces to the caller here.
        ExecuteSync(StartCommsAsync);
    }

    public Task StopCommsAsync()
    {
        // A missing connection yields a completed task, so stopping before setup does nothing
        // rather than failing.
        return CommsConnection == null ? Task.CompletedTask : CommsConnection.Stop();
    }

    public Task StartCommsAsync()
    {
        // Starting is the one comms call that fails on a missing connection; the throw happens
        // when the method is called, before any task is returned.
        return CommsConnection == null ? throw new InvalidOperationException("Connection has not been setup") : CommsConnection.Start();
    }

    public Task DisconnectCommsAsync()
    {
        // Same as StopCommsAsync except that true is passed to Stop; with no connection it
        // completes immediately.
        return CommsConnection == null ? Task.CompletedTask : CommsConnection.Stop(true);
    }

    public void DisconnectComms()
    {
        ExecuteSync(DisconnectCommsAsync);
    }

    public void UpdateComms(CommsConnection connection)
    {
        CommsConnection = connection;
        // The master is bound to the connection it was built with, so each connection change
        // replaces it; values set on the old master are not copied across by this code.
        Master = new Gen3DriveMaster(CommsConnection);
    }

    public void UpdateCommsSettings(ConnectionSettings settings)
    {
        UpdateComms(new CommsConnection(settings));
    }

    public void UpdateCommsToUsb(string usbSerialPort)
    {
        // The USB and RS-485 helpers pass the same 115200 argument and differ only in
        // ConnectionType.
        var settings = new ConnectionSettings
        {
            Address = new ConnectionAddress(usbSerialPort, ConnectionType.Usb, 115200)
        };

        UpdateCommsSettings(settings);
    }

    public void UpdateCommsToRs485(string rs485SerialPort)
    {
        var settings = new ConnectionSettings
        {
            Address = new ConnectionAddress(rs485SerialPort, ConnectionType.Serial, 115200)
        };

        UpdateCommsSettings(settings);
    }

    public void UpdateCommsToEthernet(string clientIp, string peerIp)
    {
        // Uses the two-address ConnectionAddress form, client address first and peer second.
        var settings = new ConnectionSettings
        {
            Address = new ConnectionAddress(clientIp, peerIp)
        };

        UpdateCommsSettings(settings);
    }

    public IParameterMonitor GetParameterMonitor(DeviceAddress address, string? name = null)
    {
        // Fails with NullReferenceException before setup; otherwise the monitor gets its own
        // DriveConnectionSettings pairing the connection's settings with the drive address, and is
        // fixed to OptiDriveType.P3.
        return CommsConnection == null ? throw new NullReferenceException("Connection must be setup before using a parameter monitor") : (IParameterMonitor)new ParameterMonitor(new DriveConnectionSettings(CommsConnection.Settings, address), name, OptiDriveType.P3);
    }

    public string ReadDriveSerialNumber(DeviceAddress address)
    {
        return ExecuteSync(() => { return ReadDriveSerialNumberAsync(address); });
    }

    public async Task<string> ReadDriveSerialNumberAsync(DeviceAddress address, CancellationToken token = default)
    {
        // Requests only the serial-number attribute; a reply that lacks it gives an empty string
        // rather than an error.
        var info = await ReadDriveInformationAsync(address, IdentityAttributes.SerialNumber, token);
        return info.Attributes.TryGetValue(IdentityAttributes.SerialNumber, out var value)
            ? (string)value
            : string.Empty;
    }

    public Task PingAsync(DeviceAddress address, CancellationToken token = default)
    {
        return Master.Ping(address, token);
    }

    public void Ping(DeviceAddress driveAddress)
    {
        ExecuteSync(() => { return PingAsync(driveAddress); });
    }

    public async Task WriteParameterSetAsync(DeviceAddress address, ObjectIdWithValue[] parameters, CancellationToken token = default, IProgress<ProgressModel>? progress = null)
    {
        // Chunk yields arrays lazily; the as-cast keeps an existing array of arrays, otherwise
        // ToArray materializes the chunks so Length is known and they are not enumerated twice.
        var split = parameters.Chunk(MaxParameterRwDefault);

        var chunks = split as ObjectIdWithValue[][] ?? split.ToArray();
        // Progress counts requests, not parameters: 45 parameters give Maximum 3, Current reported
        // as 0, 1, 2, 3, then one more report with IsFinished set.
        var model = new ProgressModel
        {
            Current = 0,
            Minimum = 0,
            Maximum = chunks.Length
        };

        progress?.Report(model);

        // Chunks are written strictly in sequence, each awaited before the next starts, so an
        // exception from one chunk leaves earlier chunks already sent and later ones unsent.
        foreach (var parameterChunk in chunks)
        {
            await Master.WriteParameters(address, token, parameterChunk).ConfigureAwait(false);
            model.Current++;
            progress?.Report(model);
        }

        model.IsFinished = true;
        progress?.Report(model);
    }

    public void WriteParameterSet(DeviceAddress address, ObjectIdWithValue[] parameters)
    {
        ExecuteSync(() => { return WriteParameterSetAsync(address, parameters); });
    }

    public async Task<ValueStatus> WriteSingleParameterAsync(DeviceAddress address, ObjectIdWithValue parameter, CancellationToken token = default)
    {
        // A single-parameter write sends one element and returns the first status from the reply.
        var statuses = await Master
            .WriteParameters(address, token, parameter)
            .ConfigureAwait(false);
        return statuses[0];
    }

    public ValueStatus WriteSingleParameter(DeviceAddress address, ObjectIdWithValue parameter)
    {
        return ExecuteSync(() => { return WriteSingleParameterAsync(address, parameter); });
    }

    public async Task<ValueStatus> WriteSingleParameterAsync(DeviceAddress address, ObjectIdentifier parameter, ValueWithStatus value, CancellationToken token = default)
    {
        var statuses = await Master
            .WriteParameters(address, token, new ObjectIdWithValue(parameter, value))
            .ConfigureAwait(false);
        return statuses[0];
    }

    public ValueStatus WriteSingleParameter(DeviceAddress address, ObjectIdentifier parameter, ValueWithStatus value)
    {
        return ExecuteSync(() => { return WriteSingleParameterAsync(address, parameter, value); });
    }

    public async Task<ValueStatus> WriteSingleParameterAsync(DeviceAddress address, byte group, byte parameter, ValueWithStatus value, CancellationToken token = default)
    {
        // Builds the identifier from group and parameter alone, with no index.
        var statuses = await Master
            .WriteParameters(address, token, new ObjectIdWithValue(new IdlParameterObject(group, parameter), value))
            .ConfigureAwait(false);
        return statuses[0];
    }

    public ValueStatus WriteSingleParameter(DeviceAddress address, byte group, byte parameter, ValueWithStatus value)
    {
        // Goes through the ObjectIdWithValue overload, which itself runs WriteSingleParameterAsync
        // under ExecuteSync.
        return WriteSingleParameter(address, new ObjectIdWithValue(new IdlParameterObject(group, parameter), value));
    }

    public Task<bool> WinkAsync(DeviceAddress address)
    {
        return Master.Wink(address);
    }

    public bool Wink(DeviceAddress address)
    {
        return ExecuteSync(() => { return WinkAsync(address); });
    }

    public Task<ParameterItem[]> ReadParameterSetAsync(DeviceAddress address, CancellationToken token = default, IProgress<ProgressModel>? progress = null)
    {
        // Traversal, chunking and progress reporting for a full set are left to the master.
        return Master.TraverseParameterSet(address, progress, token);
    }

    public ParameterItem[] ReadParameterSet(DeviceAddress address)
    {
        return ExecuteSync(() => { return ReadParameterSetAsync(address); });
    }

    public async Task<ValueWithStatus[]> ReadParametersAsync(DeviceAddress address, ObjectIdentifier[] parameters,
        IProgress<ProgressModel>? progress = null,
        CancellationToken token = default)
    {
        IEnumerable<ObjectIdentifier[]> split;
        // Arrays of 20 or fewer are sent as one request without copying; larger ones are split, so
        // 41 identifiers become requests of 20, 20 and 1.
        if (parameters.Length > MaxParameterRwDefault)
        {
            split = parameters.Chunk(MaxParameterRwDefault);
        }
        else
        {
            split = new List<ObjectIdentifier[]>(1) { parameters };
        }

        // Only this initial report is made, with Maximum set to the number of requests.
        var model = new ProgressModel
        {
            Minimum = 0,
            Maximum = split.Count()
        };

        progress?.Report(model);

        // Unlike writes, every chunk read starts at once and all are awaited together;
        // Task.WhenAll returns results in the order of the input chunks, so concatenating them
        // keeps the caller's parameter order.
        var resultsChunks = await Task
            .WhenAll(split.Select(parameterChunk => Master.ReadParameterValues(address, token, parameterChunk)))
            .ConfigureAwait(false);

        // Capacity is sized to the request; the result holds as many values as the replies return.
        var results = new List<ValueWithStatus>(parameters.Length);
        foreach (var chunk in resultsChunks)
        {
            results.AddRange(chunk);
        }

        return results.ToArray();
    }

    public Task<ValueWithStatus[]> ReadParametersAsync(DeviceAddress address, IdlParameterObject[] parameters)
    {
        // IdlParameterObject arrays are cast element-wise to the base identifier type so they
        // share the chunked read path.
        return ReadParametersAsync(address, parameters.Cast<ObjectIdentifier>().ToArray());
    }

    public ValueWithStatus[] ReadParameters(DeviceAddress address, ObjectIdentifier[] parameters)
    {
        return ExecuteSync(() => { return ReadParametersAsync(address, parameters); });
    }

    public ValueWithStatus[] ReadParameters(DeviceAddress address, IdlParameterObject[] parameters)
    {
        return ExecuteSync(() => { return ReadParametersAsync(address, parameters.Cast<ObjectIdentifier>().ToArray()); });
    }

    public Task<ObjectInfo> ReadSingleParameterInfoAsync(DeviceAddress address, ObjectIdentifier parameter, CancellationToken token = default)
    {
        // Both identifier forms reach the same master call; the overloads differ only in parameter
        // type.
        return Master.ReadParameterInfo(address, parameter, token);
    }

    public ObjectInfo ReadSingleParameterInfo(DeviceAddress address, ObjectIdentifier parameter)
    {
        return ExecuteSync(() => { return ReadSingleParameterInfoAsync(address, parameter); });
    }

    public Task<ObjectInfo> ReadSingleParameterInfoAsync(DeviceAddress address, IdlParameterObject parameter, CancellationToken token = default)
    {
        return Master.ReadParameterInfo(address, parameter, token);
    }

    public ObjectInfo ReadSingleParameterInfo(DeviceAddress address, IdlParameterObject parameter)
    {
        return ExecuteSync(() => { return ReadSingleParameterInfoAsync(address, parameter); });
    }

    public Task<ObjectInfo> ReadSingleParameterInfoAsync(DeviceAddress address, byte group, byte parameter, CancellationToken token = default)
    {
        return Master.ReadParameterInfo(address,
            new IdlParameterObject(group, parameter),
            token);
    }

    public ObjectInfo ReadSingleParameterInfo(DeviceAddress address, byte group, byte parameter)
    {
        return ExecuteSync(() => { return ReadSingleParameterInfoAsync(address, group, parameter); });
    }

    public async Task<ValueWithStatus> ReadSingleParameterAsync(DeviceAddress address, ObjectIdentifier parameter, CancellationToken token = default)
    {
        var statuses = await Master
            .ReadParameterValues(address, token, parameter)
            .ConfigureAwait(false);
        // An empty reply becomes an ArgumentException with no message; otherwise the first value
        // is returned.
        if (statuses.Length < 1)
        {
            throw new ArgumentException();
        }

        return statuses[0];
    }

    public ValueWithStatus ReadSingleParameter(DeviceAddress address, ObjectIdentifier parameter)
    {
        return ExecuteSync(() => { return ReadSingleParameterAsync(address, parameter); });
    }

    public async Task<ValueWithStatus> ReadSingleParameterAsync(DeviceAddress address, byte group, byte parameter, byte index = 0, CancellationToken token = default)
    {
        ObjectIdentifier idl;
        // Index 0 selects the two-argument identifier, so index 0 and no index make the same
        // request; only indexes 1 to 255 use the three-argument form.
        if (index > 0)
        {
            idl = new IdlParameterObject(group, parameter, index);
        }
        else
        {
            idl = new IdlParameterObject(group, parameter);
        }

        var statuses = await Master
            .ReadParameterValues(address, token, idl)
            .ConfigureAwait(false);
        if (statuses.Length < 1)
        {
            throw new ArgumentException();
        }

        return statuses[0];
    }

    public ValueWithStatus ReadSingleParameter(DeviceAddress address, byte group, byte parameter, byte index = 0)
    {
        return ExecuteSync(() => { return ReadSingleParameterAsync(address, group, parameter, index); });
    }

    public Task<bool> ResetAsync(DeviceAddress address)
    {
        // Reset and the default, save and statistics commands that follow forward straight to the
        // master and return its bool; none of them take a cancellation token.
        return Master.Reset(address);
    }

    public bool Reset(DeviceAddress address)
    {
        return ExecuteSync(() => { return ResetAsync(address); });
    }

    public Task<bool> FactoryDefaultAsync(DeviceAddress address)
    {
        return Master.FactoryDefault(address);
    }

    public bool FactoryDefault(DeviceAddress address)
    {
        return ExecuteSync(() => { return FactoryDefaultAsync(address); });
    }

    public Task<bool> UserDefaultAsync(DeviceAddress address, bool includeFieldbusSettings)
    {
        // The fieldbus flag is passed to the master unchanged.
        return Master.UserDefault(address, includeFieldbusSettings);
    }

    public bool UserDefault(DeviceAddress address, bool includeFieldbusSettings)
    {
        return ExecuteSync(() => { return UserDefaultAsync(address, includeFieldbusSettings); });
    }

    public Task<bool> SaveUserDefaultAsync(DeviceAddress address)
    {
        return Master.SaveUserDefault(address);
    }

    public bool SaveUserDefault(DeviceAddress address)
    {
        return ExecuteSync(() => { return SaveUserDefaultAsync(address); });
    }

    public Task<bool> SaveParameterSetAsync(DeviceAddress address)
    {
        return Master.SaveCurrentParameters(address);
    }

    public bool SaveParameterSet(DeviceAddress address)
    {
        return ExecuteSync(() => { return SaveParameterSetAsync(address); });
    }

    public Task<bool> ClearUserDefaultAsync(DeviceAddress address)
    {
        return Master.ClearUserDefault(address);
    }

    public bool ClearUserDefault(DeviceAddress address)
    {
        return ExecuteSync(() => { return ClearUserDefaultAsync(address); });
    }

    public Task<bool> ResetStatisticsAsync(DeviceAddress address)
    {
        return Master.ResetStatistics(address);
    }

    public bool ResetStatistics(DeviceAddress address)
    {
        return ExecuteSync(() => { return ResetStatisticsAsync(address); });
    }

    public Task UpdateEncoderAsync(DeviceAddress address, string filePath, IProgress<ProgressModel> progress, CancellationToken token = default)
    {
        // Progress goes to the caller's reporter; the path-only overload below sends it to the
        // ProgressUpdated event instead.
        return Master.UpdateEncoderAsync(address, filePath, progress, token);
    }

    public void UpdateEncoder(DeviceAddress address, string filePath, IProgress<ProgressModel> progress)
    {
        ExecuteSync(() => { return UpdateEncoderAsync(address, filePath, progress); });
    }

    public Task UpdateEncoderAsync(DeviceAddress address, string filePath, CancellationToken token = default)
    {
        // The Progress wrapper turns each model into a ProgressUpdated event. Progress<T> captures
        // the SynchronizationContext present when it is created and posts handlers there, or to
        // the thread pool when there is none.
        var progress = new Progress<ProgressModel>(model => { ProgressUpdated?.Invoke(this, new ProgressEventArgs(model)); });

        return Master.UpdateEncoderAsync(address, filePath, progress, token);
    }

    public void UpdateEncoder(DeviceAddress address, string filePath)
    {
        ExecuteSync(() => { return UpdateEncoderAsync(address, filePath); });
    }

    public Task UpdateDriveFirmwareAsync(DeviceAddress address, string ioPath,
        string powerPath,
        IProgress<ProgressModel> progress,
        CancellationToken token = default)
    {
        // Both firmware paths, progress and token are passed to the master unchanged.
        return Master.UpdateDriveFirmwareAsync(address, ioPath, powerPath, progress, token);
    }

    public void UpdateDriveFirmware(DeviceAddress address, string ioPath, string powerPath,
        IProgress<ProgressModel> progress)
    {
        ExecuteSync(() => { return UpdateDriveFirmwareAsync(address, ioPath, powerPath, progress); });
    }

    public Task UpdateDriveFirmwareAsync(DeviceAddress address, string ioPath,
        string powerPath,
        CancellationToken token = default)
    {
        // Same event routing as the path-only encoder update: each model becomes a ProgressUpdated
        // event.
        var progress = new Progress<ProgressModel>(model => { ProgressUpdated?.Invoke(this, new ProgressEventArgs(model)); });

        return Master.UpdateDriveFirmwareAsync(address, ioPath, powerPath, progress, token);
    }

    public void UpdateDriveFirmware(DeviceAddress address, string ioPath, string powerPath)
    {
        ExecuteSync(() => { return UpdateDriveFirmwareAsync(address, ioPath, powerPath); });
    }

    /// <summary>
    /// Stored on the master, so it throws before setup and is not carried over when UpdateComms
    /// builds a new master.
    /// </summary>
    public bool AttemptReconnectAfterIoUpdate
    {
        get => Master.AttemptReconnectAfterIoUpdate;
        set => Master.AttemptReconnectAfterIoUpdate = value;
    }

    public event EventHandler<ProgressEventArgs>? ProgressUpdated;

    /// <summary>
    /// Lets outside code raise the same event that the path-only update overloads use.
    /// </summary>
    public void RaiseProgressUpdated(ProgressModel model)
    {
        ProgressUpdated?.Invoke(this, new ProgressEventArgs(model));
    }

    public ModelInfo ReadDriveModelInfo(DeviceAddress address)
    {
        return ExecuteSync(() => { return ReadDriveModelInfoAsync(address); });
    }

    public async Task<ModelInfo> ReadDriveModelInfoAsync(DeviceAddress address)
    {
        using var mem = new MemoryStream();
        using var fileStream = new BinaryWriter(mem);
        // The model-info file is read into memory; Ok and OkEof both count as a complete transfer.
        var result = await Master.ReadFile(address, Master.FileLocations[FileLocations.ModelInfo], fileStream).ConfigureAwait(false);
        if (result is FileStatus.Ok or FileStatus.OkEof)
        {
            mem.Rewind();
            // The reader wraps the same MemoryStream that the writer filled, reached through
            // fileStream.BaseStream.
            using var reader = new BinaryReader(fileStream.BaseStream);
            var info = new ModelInfo(reader);
            // A transfer failure and a header that parses as invalid both end in the
            // FileReadException below, which carries the transfer status.
            if (info.IsValid)
            {
                return info;
            }
        }

        throw new FileReadException(result, "Failed to read model information");
    }

    public DeviceInformation ReadDriveInformation(DeviceAddress address, IdentityAttributes id)
    {
        return ExecuteSync(() => { return ReadDriveInformationAsync(address, id); });
    }

    public Task<DeviceInformation> ReadDriveInformationAsync(DeviceAddress address, IdentityAttributes id, CancellationToken token = default)
    {
        return Master.ReadDriveInformation(address, token, id);
    }

    [Obsolete("Use new Start scope command")]
    public Task<ValueWithStatus[]> GetScopeValuesAsync(DeviceAddress address, ObjectIdentifier[] current, CancellationToken token = default)
    {
        // Reads all identifiers in one request with no chunking, unlike ReadParametersAsync.
        return Master.ReadParameterValues(address, token, current);
    }

    public async Task<bool> IsScopeArmedAsync(DeviceAddress address)
    {
        var isArmed = await ReadSingleParameterAsync(address,
                _armParameter)
            .ConfigureAwait(false);
        // A failed read counts as not armed instead of throwing; only an OK read consults the bool
        // value.
        if (isArmed.IsStatusOk is false)
        {
            return false;
        }

        return isArmed.AsBool;
    }

    public Task ArmScopeAsync(DeviceAddress address, bool isArming)
    {
        // Writes 1 to arm and 0 to disarm; this Task returns no status, so a rejected write is not
        // reported here.
        return WriteSingleParameterAsync(address,
            new ObjectIdWithValue(_armParameter, isArming ? 1 : 0));
    }

    public void ArmScope(DeviceAddress address, bool isArming)
    {
        ExecuteSync(() => { return ArmScopeAsync(address, isArming); });
    }

    public async Task ConfigureScopeInDriveAsync(DeviceAddress address, ScopeConfigFile config)
    {
        // Rejects a null config before any drive traffic.
        if (config is null)
        {
            throw new ArgumentNullException(nameof(config));
        }

        if (await IsScopeArmedAsync(address).ConfigureAwait(false)) // This will reduce the number of busy frames received by the drive when we update its config
        {
            await ArmScopeAsync(address, false)
                .ConfigureAwait(false);
        }

        // The 10 ms pause runs whether or not a disarm was needed.
        await Task.Delay(10)
            .ConfigureAwait(false);

        var bytes = config.BuildBytes();
        var status = await Master.WriteFileAsync(address,
                Master.FileLocations[FileLocations.ScopeConfig],
                bytes)
            .ConfigureAwait(false);
        // Only Ok counts as success here, unlike the file reads and WriteCustomFileAsync, which
        // also accept OkEof; a failure is both printed to the console and thrown.
        if (status != FileStatus.Ok)
        {
            Console.WriteLine("Failed to write scope config with status {0}", status);
            throw new FileWriteException(status, $"Failed to write scope configuration {status}");
        }
    }

    public async Task<ScopeInfo> ReadCurrentScopeConfigAsync(DeviceAddress address)
    {
        using var mem = new MemoryStream();
        using var fileStream = new BinaryWriter(mem);
        var result = await Master.ReadFile(address,
                Master.FileLocations[FileLocations.ScopeInfo],
                fileStream)
            .ConfigureAwait(false);
        // Unlike the model-info and trigger-data reads, this returns the parsed ScopeInfo without
        // checking IsValid, so callers see invalid headers.
        if (result is FileStatus.Ok or FileStatus.OkEof)
        {
            mem.Rewind();
            return new ScopeInfo(fileStream.BaseStream);
        }

        throw new FileReadException(result, "Failed to read scope configuration");
    }

    public ScopeInfo ReadCurrentScopeConfig(DeviceAddress address)
    {
        return ExecuteSync(() => { return ReadCurrentScopeConfigAsync(address); });
    }

    public async Task<ScopeDataStream> ReadScopeTriggerDataAsync(DeviceAddress address,
        IProgress<ProgressModel>? progress, CancellationToken token = default)
    {
        // The capture mode is checked before any file transfer: true, or a failed read, each
        // throws with its own message.
        var mode = await Master.ReadParameterValue(address, _scopeCaptureModeParameter, token).ConfigureAwait(false);
        const string failedToReadMessage = "Could not read trigger data";
        if (mode.IsStatusOk)
        {
            if (mode.AsBool)
            {
                throw new FileReadException("Scope in wrong state");
            }
        }
        else
        {
            throw new FileReadException("Could not check scope state");
        }

        using var mem = new MemoryStream();
        using var fileStream = new BinaryWriter(mem);
        // This read reports progress and observes the token, unlike the model-info and scope-info
        // reads.
        var result = await Master.ReadFile(address,
                Master.FileLocations[FileLocations.ScopeData],
                fileStream, progress, token)
            .ConfigureAwait(false);
        if (result is FileStatus.Ok or FileStatus.OkEof)
        {
            mem.Rewind();
            using var reader = new BinaryReader(fileStream.BaseStream);
            var info = new ScopeInfo(reader);
            // A valid header is followed by packets decoded from the rest of the same stream, with
            // the sample counter starting at 0.
            if (info.IsValid)
            {
                uint time = 0;
                var packetList = GetDataPackets(reader, info, ref time);
                return new ScopeDataStream
                {
                    DataPackets = packetList.ToArray(),
                    TransferStatus = ScopeTransferStatus.Ok
                };
            }
        }

        // Transfer failures and invalid headers share this message, without the status.
        throw new FileReadException(failedToReadMessage);
    }

    public Task StartScopeAsync(DeviceAddress address, Action<ScopeDataStream> dataAction, CancellationToken token = default)
    {
        // Linking with the caller's token means either StopScopeAsync or the caller can end the
        // stream.
        _scopeCancelSource = new CancellationTokenSource();
        var combinedCancelTokenSource = CancellationTokenSource.CreateLinkedTokenSource(_scopeCancelSource.Token, token);

        // State shared by the streaming callback across chunks: whether the header is still
        // pending, and the header once it has parsed.
        var isFirstData = true;
        ScopeInfo? info = null;

        // Runs on the thread pool; the returned task completes when streaming returns or faults.
        return Task.Run(async () =>
        {
            // First, check if the scope is already armed
            var isArmed = await IsScopeArmedAsync(address).ConfigureAwait(false);

            if (isArmed is false)
            {
                // If not, arm it now to begin the packet transmission
                await ArmScopeAsync(address, true)
                    .ConfigureAwait(false);
            }
            
            // Let the drive catch up before we start reading...
            await Task.Delay(100, combinedCancelTokenSource.Token).ConfigureAwait(false);
            
            // Sample counter for index-based timestamps, carried across chunks so times keep
            // rising over the whole stream.
            uint time = 0;
            // Holds every header byte received so far, so each parse attempt can start from the
            // first byte.
            var scopeInfoBytes = new List<byte>();
            
            // The callback below receives each chunk read from the drive's scope-data file.
            await Master.StreamFileAsync(address, 
                    Master.FileLocations[FileLocations.ScopeData], combinedCancelTokenSource.Token, bytes =>
                {
                    // An empty chunk is reported as an Error stream; the code below still runs for
                    // it but adds nothing.
                    if (bytes.Length < 1)
                    {
                        dataAction.Invoke(new ScopeDataStream{DataPackets = null, TransferStatus = ScopeTransferStatus.Error});
                    }
                    // Header bytes are accumulated until ScopeInfo parses successfully. A header
                    // split over several chunks therefore throws ArgumentException on the early
                    // attempts and is retried with more bytes. The samples that follow the
                    // header in its chunk are handed on after ScopeInfo.
                    if (isFirstData)
                    {
                        scopeInfoBytes.AddRange(bytes);
                        // Every attempt reparses from the first accumulated byte: a header split
                        // as 10 + 30 bytes fails on the first chunk and parses from all 40 bytes
                        // on the second.
                        using var scopeBytes = new MemoryStream(scopeInfoBytes.ToArray());
                        using var reader = new BinaryReader(scopeBytes);
                        try
                        {
                            // The header is read first to determine the file structure.
                            info = new ScopeInfo(reader);
                            // The header is delivered on its own, with no packets, before any
                            // samples.
                            dataAction.Invoke(new ScopeDataStream{DataPackets = null, TransferStatus = ScopeTransferStatus.Ok, ScopeInfo = info});
                            isFirstData = false;
                            // Bytes left after the header in the same chunk are decoded straight
                            // away from the same reader.
                            if (info.IsValid && scopeBytes.Position < scopeBytes.Length)
                            {
                                dataAction.Invoke(new ScopeDataStream { DataPackets = GetDataPackets(reader, info, ref time).ToArray(), TransferStatus = ScopeTransferStatus.Ok });
                            }
                        }
                        catch (ArgumentException)
                        {
                            // Fine, move on...
                        }
                    }
                    else
                    {
                        // Later chunks are decoded independently, each from a fresh stream, and
                        // are dropped without notice if the header was invalid.
                        if(info is not null && info.IsValid)
                        {
                            using var mem = new MemoryStream(bytes);
                            using var reader = new BinaryReader(mem);
                            var packetList = GetDataPackets(reader, info, ref time);
                            dataAction.Invoke(new ScopeDataStream
                            {
                                DataPackets = packetList.ToArray(),
                                TransferStatus = ScopeTransferStatus.Ok
                            });
                        }
                       
                    }
                    
                    // Throws OperationCanceledException from the callback once either linked token
                    // is cancelled, checked after each chunk is handled.
                    combinedCancelTokenSource.Token.ThrowIfCancellationRequested();
                }, 10)
                .ConfigureAwait(false);
        });
        
    }

    /// <summary>
    /// Decodes packets until the reader's stream is exhausted. Each packet is an optional UInt32
    /// millisecond timestamp, present when CaptureMode is 1 or more, followed by one value per
    /// DataList channel. Values are 32-bit when Is32Bit is set and 16-bit otherwise, signed or
    /// unsigned per channel. Raw values go through ValueWithStatus with the channel's DecimalPlaces
    /// before conversion to decimal.
    /// </summary>
    private static List<ScopeDataPacket> GetDataPackets(BinaryReader reader, ScopeInfo info, ref uint time)
    {
        var packetList = new List<ScopeDataPacket>();
        while (reader.BaseStream.Position < reader.BaseStream.Length)
        {
            TimeSpan timeStamp;
            // Example: with SampleTime 500 and counter 3 the stamp is 3 × 500 × 10000 / 1000 =
            // 15000 ticks, 1.5 ms. Casting to long first keeps the product from overflowing 32
            // bits.
            if (info.CaptureMode < 1)
            {
                // The ref counter holds the sample index, and the time is computed in ticks from
                // SampleTime so that sub-millisecond steps are not lost.
                timeStamp = TimeSpan.FromTicks((long)time * (long)info.SampleTime * TimeSpan.TicksPerMillisecond / 1000);
                // The counter advances once per packet and persists through the ref, so the next
                // call continues the sequence.
                time++;
            }
            else
            {
                // In the other modes the drive sends its own millisecond timestamp ahead of the
                // channel values.
                timeStamp = TimeSpan.FromMilliseconds(reader.ReadUInt32());
            }
            // Values and Units arrays are indexed by channel, matching DataList's order.
            var channelCount = info.DataList.Count;
            var packet = new ScopeDataPacket
            {
                TimeStamp = timeStamp,
                Values = new decimal[channelCount],
                Units = new int[channelCount]
            };
            for (var i = 0; i < channelCount; i++)
            {
                var isSigned = info.DataList[i].IsSigned;
                packet.Units[i] = info.DataList[i].Units;
                // Word width comes from the header and applies to every channel; signedness and
                // decimal places are per channel.
                if(info.Is32Bit)
                {
                    if (isSigned)
                    {
                        packet.Values[i] =
                            (decimal)new ValueWithStatus(reader.ReadInt32(), info.DataList[i].DecimalPlaces,
                                ValueStatus.Ok);
                    }
                    else
                    {
                        packet.Values[i] =
                            (decimal)new ValueWithStatus(reader.ReadUInt32(), info.DataList[i].DecimalPlaces,
                                ValueStatus.Ok);
                    }
                }
                else
                {
                    if (isSigned)
                    {
                        packet.Values[i] =
                            (decimal)new ValueWithStatus(reader.ReadInt16(), info.DataList[i].DecimalPlaces,
                                ValueStatus.Ok);
                    }
                    else
                    {
                        packet.Values[i] =
                            (decimal)new ValueWithStatus(reader.ReadUInt16(), info.DataList[i].DecimalPlaces,
                                ValueStatus.Ok);
                    }
                }
            }

            packetList.Add(packet);
        }

        return packetList;
    }

    public Task StopScopeAsync(DeviceAddress address)
    {
        // Cancels the running stream first, then writes 0 to the arm parameter on the drive.
        _scopeCancelSource.Cancel();
        return ArmScopeAsync(address, false);
    }

    public async Task WriteCustomFileAsync(DeviceAddress address, string path, byte[] data, IProgress<ProgressModel>? progress = null, CancellationToken token = default)
    {
        var status = await Master.WriteFileAsync(address,
                path,
                data, progress, token: token)
            .ConfigureAwait(false);
        // Ok and OkEof both count as success, unlike ConfigureScopeInDriveAsync, which accepts
        // only Ok.
        if (status is FileStatus.Ok or FileStatus.OkEof)
        {
            return;
        }

        throw new FileWriteException(status, $"Failed to write file to {path} - {status}");
    }

    public void WriteCustomFile(DeviceAddress address, string path, byte[] data, IProgress<ProgressModel>? progress = null)
    {
        ExecuteSync(() => WriteCustomFileAsync(address,
            path,
            data,
            progress,
            CancellationToken.None));
    }

    public async Task<byte[]> ReadCustomFileAsync(DeviceAddress address, string path, IProgress<ProgressModel>? progress = null, CancellationToken token = default)
    {
        using var mem = new MemoryStream();
        using var fileStream = new BinaryWriter(mem);
        var result = await Master.ReadFile(address,
                path,
                fileStream, progress, token)
            .ConfigureAwait(false);
        if (result is FileStatus.Ok or FileStatus.OkEof)
        {
            mem.Rewind();
            // ToArray copies all written bytes regardless of the stream's position.
            return mem.ToArray();
        }

        throw new FileReadException(result, $"Failed to read file from {path} - {result}");
    }

    public byte[] ReadCustomFile(DeviceAddress address, string path, IProgress<ProgressModel>? progress = null)
    {
        return ExecuteSync(() => ReadCustomFileAsync(address,
            path,
            progress,
            CancellationToken.None));
    }

    public async Task DeleteFileAsync(DeviceAddress address, string path)
    {
        // A file that does not exist counts as deleted, so deleting twice succeeds; any other
        // status throws IOException.
        switch (await Master.DeleteFile(address, path))
        {
            case FileStatus.Ok:
            case FileStatus.OkEof:
            case FileStatus.DoesNotExist:
                return;
        }

        throw new IOException("Cannot delete file");
    }

    public void DeleteFile(DeviceAddress address, string path)
    {
        ExecuteSync(() => DeleteFileAsync(address, path));
    }

    public Task<FileStatus> StreamFileAsync(DeviceAddress address, string sourceFilePath, CancellationToken token, Action<byte[]> dataAction)
    {
        // Passes 10 as the final argument, the same value StartScopeAsync uses.
        return Master.StreamFileAsync(address, sourceFilePath, token, dataAction, 10);
    }

    public FileStatus StreamFile(DeviceAddress address, string sourceFilePath, CancellationToken token, Action<byte[]> dataAction)
    {
        // The caller's token still reaches the stream while this call blocks.
        return ExecuteSync(() => StreamFileAsync(address, sourceFilePath, token, dataAction));
    }

    private static void ExecuteSync(Func<Task> action)
    {
        // AsyncContext.Run runs the delegate on a single-threaded context, blocks until its task
        // ends, and rethrows a failure directly rather than wrapped in AggregateException; the
        // blocking methods above use this method or its generic twin.
        Nito.AsyncEx.AsyncContext.Run(action);
    }

    private static T ExecuteSync<T>(Func<Task<T>> action)
    {
        // Same as above, but returns the task's result.
        return Nito.AsyncEx.AsyncContext.Run(action);
    }

    public Task<DataContainers.FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFilesAsync(DeviceAddress address, string folderPath,
        IProgress<ProgressModel>? progress,
        CancellationToken token)
    {
        // The folder scan, progress and token are left entirely to the master.
        return Master.CheckFolderForCompatibleFirmwareFilesAsync(address, folderPath, progress, token);
    }

    public DataContainers.FirmwareFileInformation GetFileInformation(string filePath)
    {
        // A plain synchronous call to the master that needs no drive address, though it still
        // requires the master to exist.
        return Master.GetFileInformation(filePath);
    }
}

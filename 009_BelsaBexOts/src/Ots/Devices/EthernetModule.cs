/*
 * Stands for an Ethernet option found by a search. The constructor builds its parameter manager
 * and a connection from the given client IP to the module's IP. FitTo lets the module take a
 * drive's device address and follow that drive's online mode. Process data streaming runs on a
 * background task. That task shares _streamCancel, _stoppedByUser and IsStreamingProcessData with
 * StopStreamingProcessData and reports its end through ProcessDataStreamCompleted. Streaming and
 * firmware updates each start the connection for their own run and stop it afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Option.Generation_3;
using BelsaBex.Communications.Parameters;
using BelsaBex.Logging;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// An Ethernet option as its search found it: the drives behind it are reached over its link.
    /// It streams its process data and takes new firmware, webserver and protocol images.
    /// </summary>
    public partial class EthernetModule : Device, IOption
    {
        #region Fields
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<EthernetModule>();
        /// <summary>
        /// Linked token source created by the latest start of streaming; StopStreamingProcessData
        /// cancels it.
        /// </summary>
        private CancellationTokenSource _streamCancel;
        /// <summary>
        /// Set by StopStreamingProcessData and cleared at each start; the stream's end reports it,
        /// so handlers can tell a user stop from other cancellation.
        /// </summary>
        private bool _stoppedByUser;
        #endregion

        /// <summary>
        /// Raised on the background task, after IsStreamingProcessData has gone back to false.
        /// </summary>
        public event EventHandler<ProcessDataStreamEndedEventArgs> ProcessDataStreamCompleted;

        #region Constructor
        public EthernetModule(EthernetDeviceInfo info, string clientIp, IDriveDefinitionRepro repro = null, ILuaService luaService = null)
        {
            Info = info;
            ParameterManager = CreateParameterManager(repro, luaService);
            // The connection address pairs the local client IP with the module's own IP.
            ConnectionManager.UpdateConnection(new CommsConnection(new ConnectionSettings { Address = new ConnectionAddress(clientIp, info.ModuleIpAddress.ToString()) }));
        }
        #endregion

        #region Properties
        public EthernetDeviceInfo Info { get; private set; }

        public IPAddress ModuleIp => Info.ModuleIpAddress;

        public OptionType OptionType => OptionType.Ethernet;

        /// <summary>
        /// Uses the fieldbus name when it is non-empty and the product code otherwise.
        /// </summary>
        public string DeviceName => string.IsNullOrEmpty(Info.FieldbusName) ? Info.ProductCode : Info.FieldbusName;

        public string Version => Info.Version.ToString(System.Globalization.CultureInfo.InvariantCulture);

        public int FieldbusVersion => Info.FieldbusVersion;

        public IEnumerable<Trip> Trips => Enumerable.Empty<Trip>();

        /// <summary>
        /// A protocol version of zero means the module cannot stream process data.
        /// </summary>
        public bool SupportsProcessDataStreaming => Info.ProtocolVersion > 0;

        public bool IsStreamingProcessData { get; private set; }
        #endregion

        #region Methods
        public async Task InitialiseValues()
        {
            var address = ConnectionAddress.Value;
            // The search is aimed at the module's own IP, and its first result is used; when
            // nothing answers, Info keeps its earlier value.
            var info = (await new CommsDeviceDiscoverer().SearchForEthernetDevices(address.ClientIpAddress, CancellationToken.None, address.PeerIpAddress).ConfigureAwait(false)).FirstOrDefault();
            if (info != null)
            {
                Info = info;
            }
        }

        /// <summary>
        /// The monitor uses the module's connection and DeviceAddress, which FitTo sets to the
        /// drive's address.
        /// </summary>
        public IParameterMonitor GetParameterMonitor(string name) => new OptidriveManager(ConnectionManager.Connection).GetParameterMonitor(DeviceAddress, name);

        /// <summary>
        /// The module fitted to a drive addresses that drive and is online while the drive is.
        /// </summary>
        internal void FitTo(DriveBase drive)
        {
            DeviceAddress = drive.DeviceAddress;
            OnlineMode = drive.OnlineMode;
            // From here on the module's OnlineMode follows every change the drive reports.
            drive.OnlineModeChanged += (_, e) => OnlineMode = e.Status;
        }

        /// <summary>
        /// Streams the process data in the background until stopped, cancelled or the link fails;
        /// ProcessDataStreamCompleted tells which.
        /// </summary>
        public void StartStreamingProcessData(Action<EthernetProcessData> processDataAction, CancellationToken token)
        {
            // A second start while a stream runs does nothing, and its action and token are not
            // used.
            if (IsStreamingProcessData)
            {
                return;
            }
            _stoppedByUser = false;
            // Linked, so the stream ends when either the caller's token is cancelled or
            // StopStreamingProcessData runs.
            _streamCancel = CancellationTokenSource.CreateLinkedTokenSource(token);
            // Set before the task is queued, so a second call made at once is already turned away.
            IsStreamingProcessData = true;
            var cancel = _streamCancel.Token;
            _ = Task.Run(async () =>
            {
                Exception error = null;
                try
                {
                    await ConnectionManager.Connection.Start().ConfigureAwait(false);
                    try
                    {
                        await new GenericEthernetOption(ConnectionManager.Connection).StreamProcessData(DeviceAddress, processDataAction, cancel).ConfigureAwait(false);
                    }
                    finally
                    {
                        // Runs in finally, so the connection is stopped after a normal end, a
                        // cancellation or a failure of the stream.
                        await ConnectionManager.Connection.Stop(false).ConfigureAwait(false);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                catch (Exception ex)
                {
                    Log.LogError(ex, "Process data stream of {Module} failed", ModuleIp);
                    error = ex;
                }
                // Reached on every path because both catches swallow their exception. A user stop
                // reports true and no error; a link failure reports false with the exception;
                // cancellation through the caller's token reports false and no error.
                IsStreamingProcessData = false;
                ProcessDataStreamCompleted?.Invoke(this, new ProcessDataStreamEndedEventArgs(_stoppedByUser, error));
            });
        }

        public void StopStreamingProcessData()
        {
            // The flag is set before cancelling, so the task reads true when it reports. Before
            // any stream has started, _streamCancel is null and only the flag changes, and the
            // next start resets it.
            _stoppedByUser = true;
            _streamCancel?.Cancel();
        }

        /// <summary>
        /// Programs each image given: firmware, webserver, protocol.
        /// </summary>
        public async Task UpdateGen3FirmwareAsync(IProgress<ProgressModel> progress, string firmwarePath, string webserverPath, string protocolPath, CancellationToken token)
        {
            var connection = ConnectionManager.Connection;
            // One connection start serves all three images, and the finally stops it even when one
            // of them throws or is cancelled.
            await connection.Start().ConfigureAwait(false);
            try
            {
                var option = new GenericEthernetOption(connection);
                // A null or empty path skips that image. The order is firmware, webserver,
                // protocol, and an exception stops the images after it. All three report through
                // the same progress.
                if (!string.IsNullOrEmpty(firmwarePath))
                {
                    await option.UpdateFirmware(DeviceAddress, firmwarePath, progress, token).ConfigureAwait(false);
                }
                if (!string.IsNullOrEmpty(webserverPath))
                {
                    await option.UpdateWebserver(DeviceAddress, webserverPath, progress, token).ConfigureAwait(false);
                }
                if (!string.IsNullOrEmpty(protocolPath))
                {
                    await option.UpdateProtocol(DeviceAddress, protocolPath, progress, token).ConfigureAwait(false);
                }
            }
            finally
            {
                await connection.Stop(false).ConfigureAwait(false);
            }
        }

        public override string ToString() => $"{DeviceName} {ModuleIp}";
        #endregion
    }
}

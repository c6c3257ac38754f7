using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Helpers;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Utils;
using Plugin.BLE;
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;


namespace BelsaBex.Communications.Comms
{
    /// <summary>
    /// Bluetooth Low Energy Adapter manager for connect, message.
    /// </summary>
    internal class PluginBleAdapter : IBluetoothLowEnergy
    {
        #region members
        private readonly BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType _device;

        private const string CommunicationServiceGuid = "49535343-fe7d-4ae5-8fa9-9fafd205e455";
        private const string CommunicationCharacterGuid = "49535343-1e4d-4bd9-ba61-23c647249616";
        private const int MinMtu = 20, MaxMtu = 512;
        private const int ModbusReadHeader = 4;

        private readonly IAdapter _bleAdapter;
        private readonly IBluetoothLE _bleManager;

        private IDevice? _bleDevice;
        private readonly List<byte> _bleResponse = new List<byte>(256);
        private int ActualMtu { get; set; } = MinMtu;
        private Messages.OptibusAscii.Generation_2.OptibusMessageGen2Factory _messageFactory = new Messages.OptibusAscii.Generation_2.OptibusMessageGen2Factory();
        private Messages.Modbus.ModbusFactory _modbusFactory = new BelsaBex.Communications.Messages.Modbus.ModbusFactory();
        private bool _isAsciiMsg = true;
        private bool _isSendingMessage, _isUpdatingRssi;
        private TaskCompletionSource<bool>? _sendAndReceiveTcs;
        private bool _updateRssi;
        private Utils.Crc16 _crc16 = new Utils.Crc16();
        private ICharacteristic? DataCharacteristic { get; set; }
        private IService? DataService { get; set; }

        /// <summary>
        /// Gets is the BLE adapter scanning for new devices or not
        /// </summary>
        public bool IsScanning => _bleAdapter.IsScanning;
        #endregion

        #region constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="PluginBleAdapter"/> class.
        /// Bluetooth Low Energy Adapter manager for connecting and sending/receiving to a BLE device.
        /// </summary>
        public PluginBleAdapter(BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType device)
        {
            _device = device;
            
            
            _bleManager = CrossBluetoothLE.Current;
            _bleManager.StateChanged += _bleManager_StateChanged;

            _bleAdapter = _bleManager.Adapter;
            _bleAdapter.DeviceDiscovered += _bleAdapter_DeviceDiscovered;
            _bleAdapter.ScanTimeoutElapsed += _bleAdapter_ScanTimeoutElapsed;
            _bleAdapter.DeviceConnectionLost += _bleAdapter_DeviceConnectionLost;
            // Scans stop after 30 seconds, and ScanTimeoutElapsed is raised through ScanTimedOut.
            ScanTimeoutMs = 30000;
            _bleAdapter.ScanMode = ScanMode.LowLatency;
        }
        #endregion

        #region properties
        /// <summary>
        /// Gets a value indicating whether Bluetooth is on
        /// </summary>
        public bool IsBleOn => _bleManager.IsOn;

        /// <summary>
        /// Gets a value indicating whether bluetooth is available
        /// </summary>
        public bool IsBleAvailable => _bleManager.IsAvailable;

        /// <summary>
        /// Gets a value indicating whether connected to a bluetooth low energy device
        /// </summary>
        public bool IsDeviceConnected => _bleDevice != null && _bleDevice.State == DeviceState.Connected;

        /// <summary>
        /// Gets or Sets the time before the scanning for new bluetooth low energy devices times out (in milliseconds)
        /// </summary>
        public int ScanTimeoutMs
        {
            get => _bleAdapter.ScanTimeout;

            private set => _bleAdapter.ScanTimeout = value;
        }
        public int OptistickSmartStatus { get; set; }
        public bool IsOptistickSmartStatusValid { get; set; }
        public decimal BleChipVersion { get; }
        #endregion

        #region events
        /// <summary> Event for when the connection to the Bluetooth Low Energy device has been lost </summary> 
        public event EventHandler? ConnectionLost;

        /// <summary> Event for when the bluetooth low energy adapter has discovered a bluetooth low energy device </summary>
        public event EventHandler<BleDeviceDiscoveredEventArgs>? DeviceDiscovered;

        /// <summary> Event for when the scanning for new bluetooth low energy device has timed out </summary>
        public event EventHandler<EventArgs>? ScanTimedOut;

        /// <summary> Event for when the signal strength of the connected device has been updated </summary>
        public event EventHandler<RssiChangedEventArgs>? RssiChanged;
        #endregion

        #region methods

        #region send and receive
        /// <summary> Sends a message and waits for a response </summary>
        /// <param name="msgBytes"> Optibus ascii message to send </param>
        /// <returns> Optibus message response and ticks of when the response was received</returns>
        /// <exception cref="System.InvalidOperationException"></exception>
        public async Task<Tuple<Messages.OptibusAscii.Interfaces.IOptibusMessageReceive, long>> SendAndReceiveMessageAsync(Messages.OptibusAscii.OptibusMessageAscii msgBytes)
        {
            _isAsciiMsg = true;
            var (responseBytes, ticks) = await SendAndReceiveMessageAsync(msgBytes.MessageBytes.ToArray()).ConfigureAwait(false);

            var responseValues = responseBytes.ToList();
            // Searches for the first carriage return, which is the ASCII terminator. The status is
            // parsed when one is present, or when the device ends its replies with the status block.
            var index = responseValues.IndexOf(0x0d);
            if(index != -1 || _device == BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType.OptistickSmart)
            {
                // The status block is cut out of responseValues in place, so the terminator is
                // searched for again on the bytes after the cut.
                var countBeforeCut = responseValues.Count;
                GetOptistickStatus(responseValues);
                index = responseValues.IndexOf(0x0d);
                if (index == -1 && responseValues.Count < countBeforeCut)
                {
                    // The status block ended the reply, so the terminator is put back after the message.
                    responseValues.Add(0x0d);
                    index = responseValues.Count - 1;
                }
            }
            // If there is no '\r', index is -1 and Take(0) gives an empty array to the factory.
            // Otherwise the reply is cut just after the first '\r', which also drops anything
            // after it.
            var sublist = responseValues.Take(index + 1);

            return new Tuple<Messages.OptibusAscii.Interfaces.IOptibusMessageReceive, long>(_messageFactory.BuildOptibusMessage(sublist.ToArray()), ticks);
        }

        public void GetOptistickStatus(List<byte> byteList)
        {
            int lastOpenChevr = byteList.LastIndexOf(0x3C);
            int lastClosedChevr = byteList.LastIndexOf(0x3E);

            // A status block only counts when its '>' comes after its '<'. Otherwise the list and
            // both status properties are left as they were, so the values from the previous reply
            // stay in place.
            if (lastOpenChevr >= 0 && lastClosedChevr >= 0 && lastClosedChevr > lastOpenChevr)
            {
                // Get the bytes between < and >
                var statusBytes = byteList.Skip(lastOpenChevr + 1).Take(byteList.Count - (byteList.Count - lastClosedChevr) - lastOpenChevr - 1);

                //convert to string then convert the hex string to a number
                OptistickSmartStatus = Messages.OptibusAscii.OptibusUtilities.AsciiBytesToInt(statusBytes.ToArray(), 16);
                IsOptistickSmartStatusValid = true;

                // Delete status information
                byteList.RemoveRange(lastOpenChevr, byteList.Count - 1 - lastOpenChevr + 1);
            }
        }


        //can send either ascii or modbus
        public async Task<Tuple<ModbusMessageReceive, long>> SendAndReceiveMessageAsync(Messages.Modbus.ModbusMessageSend msgBytes)
        {
            _isAsciiMsg = false;

            var (responseBytes, ticks) = await SendAndReceiveMessageAsync(msgBytes.Build(_crc16)).ConfigureAwait(false);
            var responseValues = responseBytes.ToList();

            //need to get status bytes
            //assume that optistick sends status bytes at the end of the modbus response <#>
            if (_device == BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType.OptistickSmart)
            {
                GetOptistickStatus(responseValues);
            }

            var bytes = responseValues.ToArray();

            return new Tuple<ModbusMessageReceive, long>(_modbusFactory.BuildModbusMessage(bytes), ticks);
        }
        #endregion

        #region scan
        /// <summary> Starts the Bluetooth Low Energy device scanning process Async</summary>
        /// <param name="token"></param>
        public async Task ScanAsync(CancellationToken token)
        {
            // A scan in progress is stopped first, so the new scan starts with this token and
            // timeout.
            if (IsScanning)
            {
                await StopScanAsync().ConfigureAwait(false);
            }

            // Connected devices are reported as discovered, since they may not show up in the scan
            // again.
            ConnectedDevices();

            await _bleAdapter.StartScanningForDevicesAsync(cancellationToken: token).ConfigureAwait(false);
        }

        /// <summary>
        ///  Stops the bluetooth low energy scanning process Async
        /// </summary>
        /// <returns></returns>
        public async Task StopScanAsync()
        {
            // On iOS, if bluetooth is going to turn off whilst we are trying to stop,
            // it can crash.

            try
            {
                await _bleAdapter.StopScanningForDevicesAsync().ConfigureAwait(false);
            }
            catch { }
        }
        #endregion

        #region connect / disconnect

        /// <summary>
        ///  Disconnects the bluetooth low energy device Async
        /// </summary>
        public async Task DisconnectAsync()
        {
            // Stops the RSSI loop before tearing down, then waits for an RSSI read in progress so
            // it does not run against a disposed device.
            _updateRssi = false;

            // Wait for update rssi to finish
            while (_isUpdatingRssi)
            {
                await Task.Delay(50).ConfigureAwait(false);
            }

            if (_bleDevice != null && _bleAdapter != null)
            {
                try
                {
                    if (DataCharacteristic != null)
                    {
                        // Unsubscribes before stopping updates, so no late notification reaches
                        // the handler during disconnect.
                        DataCharacteristic.ValueUpdated -= Character_ValueUpdated;
                        await DataCharacteristic.StopUpdatesAsync().ConfigureAwait(false);
                    }
                }
                catch { }

                try
                {
                    await _bleAdapter.DisconnectDeviceAsync(_bleDevice).ConfigureAwait(false);
                }
                catch
                {
                    // ignored, because all we are doing is disposing
                }
                finally
                {
                    // _bleDevice is disposed but not set to null. IsDeviceConnected and UpdateRssi
                    // still test the old reference.
                    _bleDevice?.Dispose();
                    DataService?.Dispose();
                }
            }
        }

        /// <summary> Connects to a bluetooth low energy device Async </summary>
        public async Task ConnectAsync(BluetoothLeInformation discoveredDevice, CancellationToken token)
        {
            // Retry logic for android GATT connection, where it nearly always fails first time, then works second time. 
            //
            // If we get DeviceConnectionException or TaskCanceledException or it times out (OpenCommsException), 
            //     we retry once before throwing an error.
            //
            // Also if it says the device is unreachable (seems to be a random error), we will retry and wait 500ms before retrying. 
            // This normally works (screen would flash OFF)
            //
            // Any other error will throw an error.

            var tryCount = 2;

            // At most two attempts. tryCount == 1 marks the last one, where errors are rethrown
            // instead of retried.
            while (tryCount > 0)
            {
                try
                {
                    await ConnectToDeviceAsync(discoveredDevice, token).ConfigureAwait(false);
                    // Setting the count to 0 ends the loop after the decrement below, since the
                    // count then goes negative.
                    tryCount = 0;
                }

                // This got thrown when attempting to pair for the first time on a k281 smart dongle. 
                // We should pass this straight up to the ui so it can ask for the password
                catch (IncorrectBlePairingKeyException) { throw; }


                // General sort of connection errors
                catch (OpenCommsException)
                {
                    await DisconnectAsync().ConfigureAwait(false);
                    if (tryCount == 1)
                    {
                        throw;
                    }
                }

                // When devices drop off (due to battery failing etc), this is what gets thrown, 
                //   as well as AccessDeniedException.
                //
                // Also, this sometimes gets thrown if dashboard is made to leave the native connect page before it is finished.
                catch (DeviceConnectionException)
                {
                    if (tryCount == 1)
                    {
                        throw;
                    }
                }

                // Happens when BLE is turned off whilst attempting to connect.
                // Also when the app is backgrounded on android (dashboard_frontscreen).
                catch (System.Threading.Tasks.TaskCanceledException e)                    
                {
                    throw new LostConnectionException("Could not connect", e);
                }

                catch (Exception e)
                {
                    // Case-insensitive match on the message text. An "unreachable" error before the
                    // last attempt is not rethrown, and only delays 500 ms.
                    if (tryCount > 1 && e.Message.ToLower().Contains("unreachable".ToLower()))
                    {
                        await Task.Delay(500).ConfigureAwait(false);
                    }
                    else if (tryCount == 1)
                    {
                        await DisconnectAsync().ConfigureAwait(false);
                        throw;
                    }
                }
                tryCount--;
            }

        }
        #endregion

        #region Events
        void _bleAdapter_ScanTimeoutElapsed(object? sender, EventArgs e)
        {
            ScanTimedOut?.Invoke(this, EventArgs.Empty);
        }
        void _bleAdapter_DeviceConnectionLost(object? sender, DeviceErrorEventArgs e)
        {
            _updateRssi = false;
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        /// <summary> Event for when the bluetooth adapter has received an updated bluetooth state (e.g. off => on)</summary>
        public event EventHandler<BtStateChangedEventArgs>? StateChanged;
        void _bleManager_StateChanged(object? sender, BluetoothStateChangedArgs e)
        {
            StateChanged?.Invoke(this, new BtStateChangedEventArgs { State = ConvertState(e.NewState) });
        }

        /// <summary>
        /// Returns the value (state) of CurrentState (on, off, etc.). Can be called without having instantiated an object of the class.
        /// </summary>
        public static BluetoothState CurrentState => ConvertState(CrossBluetoothLE.Current.State);
        private static BluetoothState ConvertState(Plugin.BLE.Abstractions.Contracts.BluetoothState s)
        {
            return s switch
            {
                Plugin.BLE.Abstractions.Contracts.BluetoothState.Unknown => BluetoothState.Unknown,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.Unavailable => BluetoothState.Unavailable,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.Unauthorized => BluetoothState.Unauthorized,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOn => BluetoothState.TurningOn,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.On => BluetoothState.On,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.TurningOff => BluetoothState.TurningOff,
                Plugin.BLE.Abstractions.Contracts.BluetoothState.Off => BluetoothState.Off,
                _ => BluetoothState.Unknown
            };
        }
        
        /// <summary> The bluetooth low energy adapter has discovered another bluetooth low energy device </summary>
        void _bleAdapter_DeviceDiscovered(object? sender, DeviceEventArgs e)
        {
            IDevice device = e.Device;

            RaiseDeviceDiscovered(device);
        }

        private void RaiseDeviceDiscovered(IDevice device)
        {
            try
            {
                if (device == null) return;
                // Devices with no name are skipped. The display name below also needs at least 5
                // characters, and shorter names throw and are dropped by the catch.
                if (string.IsNullOrWhiteSpace(device.Name)) return;

                // default for the advertised name
                var advertisedName = Encoding.ASCII.GetBytes(device.Name);

                //dig into the advertising records for the name
                foreach (var record in device.AdvertisementRecords)
                {
                    // A Complete Local Name record in the advertisement replaces the GATT name for
                    // type detection. The last such record wins.
                    if (record.Type == AdvertisementRecordType.CompleteLocalName)
                    {
                        advertisedName = record.Data;
                    }
                }

                BluetoothLowEnergyDeviceType deviceType = BluetoothLeInformation.GetDeviceTypeFromName(advertisedName);

                var discoveredDevice = new BluetoothLeInformation
                {
                    DeviceType = deviceType,
                    AdvertisedDeviceName = device.Name,
                    Rssi = device.Rssi,
                    BluetoothAddress = Array.Empty<byte>(),
                    DeviceAddressType = BluetoothLowEnergyAddressType.Public,
                    DisplayDeviceName = device.Name.Substring(0, device.Name.Length - 5).Trim(),        // remove last 5 characters (space + 4 hex characters of id)
                    IsPairingKeyRequired = device.BondState == DeviceBondState.Bonded,
                    BlePluginDevice = device
                };

                DeviceDiscovered?.Invoke(this, new BleDeviceDiscoveredEventArgs(discoveredDevice));
            }
            catch { }
        }
        #endregion
        #region private
        /// <summary> Connects to a bluetooth low energy device Async </summary>
        private async Task ConnectToDeviceAsync(BluetoothLeInformation discoveredDevice, CancellationToken token)
        {
            token.ThrowIfCancellationRequested();

            // check the device is not already connected
            if (_bleAdapter.ConnectedDevices.Contains(discoveredDevice.BlePluginDevice)) { return; }

            // null checks
            _ = discoveredDevice ?? throw new ArgumentNullException(nameof(discoveredDevice));
            var device = discoveredDevice.BlePluginDevice ?? throw new ArgumentNullException(nameof(discoveredDevice));

            // Per-device RSSI polling from discovery is stopped before connecting. After
            // connecting, UpdateRssi takes over.
            discoveredDevice.StopGettingRssiUpdates();

            if (_bleAdapter.IsScanning)
            {
                await StopScanAsync().ConfigureAwait(false);
            }

            using var cts = new CancellationTokenSource();

            // Wait and attempt to connect to the device
            // In situations where the user is quick to click into the drive, it sometimes fails to connect. 
            //  See this via the 'token' having been cancelled.  We pass the error up to the user so they can try again.
            using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(cts.Token, token))
            {
                await _bleAdapter.ConnectToDeviceAsync(device, ConnectParameters.None, linkedCts.Token).ConfigureAwait(false);
            }
            

            await HandleAndroidPairingAsync(token, device).ConfigureAwait(false);


            // Checked after connecting, because the connect call can return without the device
            // reaching the Connected state.
            if (device.State != DeviceState.Connected)
            {
                BelsaBexCommunicationsLogger.LogTrace("Device state is {0}. It should be connected", device.State);
                throw new OpenCommsException("Connection failed");
            }

            // Assigned before the MTU, service and characteristic steps, since those read
            // _bleDevice.
            _bleDevice = device;

            // There can be issues with multiple PLC devices on iOS, where it doesn't return a max seen before so try a minimum of 20 bytes with a max of 512
            await RequestMtuAsync().ConfigureAwait(false);

            await GetServicesAsync(token).ConfigureAwait(false);

            await GetCharacteristicAsync().ConfigureAwait(false);

            if (DataCharacteristic == null)
            {
                throw new OpenCommsException("No characteristic found");
            }

            // register to characteristic for traffic over the comms channel
            DataCharacteristic.ValueUpdated += Character_ValueUpdated;

            // Set the write type to WithoutResponse
            // Android connecting to iPad 4MC3 was failing using the default (WithResponse)
            DataCharacteristic.WriteType = CharacteristicWriteType.WithoutResponse;
            await DataCharacteristic.StartUpdatesAsync(token).ConfigureAwait(false);

            _updateRssi = true;
            // Fire-and-forget loop. It runs until _updateRssi is cleared by disconnect, connection
            // loss, or a null device.
            _ = Task.Run(UpdateRssi);
        }

        private async Task UpdateRssi()
        {
            while (_updateRssi)
            {
                if (_bleDevice == null)
                {
                    _updateRssi = false;
                    break;
                }

                // While the device is not connected the loop spins with no delay until the state
                // changes or _updateRssi is cleared.
                if (_bleDevice.State == DeviceState.Connected)
                {
                    if (!_isSendingMessage)
                    {
                        _isUpdatingRssi = true;
                        try
                        {
                            if (await _bleDevice.UpdateRssiAsync().ConfigureAwait(false))
                            {
                                RssiChanged?.Invoke(this, new RssiChangedEventArgs { Rssi = _bleDevice.Rssi });
                            }
                        }
                        finally
                        {
                            _isUpdatingRssi = false;
                        }
                    }

                    await Task.Delay(TimeSpan.FromMilliseconds(500)).ConfigureAwait(false);
                }
            }
        }

        private static async Task HandleAndroidPairingAsync(CancellationToken token, IDevice device) { }

        /// <summary>
        /// Ask for mtu size, can only be done once on after connect on iOS or after connect and service discovery on Android
        /// </summary>
        private async Task RequestMtuAsync()
        {
            try
            {
                var actualMtu = await _bleDevice!.RequestMtuAsync(MaxMtu).ConfigureAwait(false);
                ActualMtu = actualMtu;
                
                // The negotiated value is clamped to the range 20 to 512.
                if (ActualMtu > MaxMtu)
                {
                    // ignore silly values, seen on some bricks
                    ActualMtu = MaxMtu;
                }
                else if (ActualMtu < MinMtu)
                {
                    // force a minimum sane value
                    ActualMtu = MinMtu;
                }
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Failed to get MTU");
                throw new OpenCommsException("Failed to negotiate MTU");
            }
        }
        /// <summary>
        /// Gets the characteristics
        /// </summary>
        private async Task GetCharacteristicAsync()
        {
            // get the service characteristic (for transfer)
            try
            {
                DataCharacteristic = await DataService!.GetCharacteristicAsync(Guid.Parse(CommunicationCharacterGuid)).ConfigureAwait(false);
                if (DataCharacteristic == null)
                {
                    BelsaBexCommunicationsLogger.LogError($"Failed to get comms char");
                    throw new OpenCommsException("Failed To Get Characteristics");
                }
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Failed to get characteristics");
                throw new OpenCommsException("Failed To Get Characteristics");
            }
        }

        /// <summary>
        ///  Gets the service
        /// </summary>
        private async Task GetServicesAsync(CancellationToken token)
        { 
            try
            {
                DataService = await _bleDevice!.GetServiceAsync(Guid.Parse(CommunicationServiceGuid), token).ConfigureAwait(false);
                if (DataService == null)
                {
                    BelsaBexCommunicationsLogger.LogError($"Failed to get service");
                    throw new OpenCommsException("Failed To Get Services");
                }
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Failed to read services");
                throw new OpenCommsException("Failed To Get Services");
            }
        }

        /// <summary>
        /// Sends a message and waits for a response on the bluetooth low energy characteristic
        /// </summary>
        /// <param name="message"> Byte list of message to send </param>
        /// <returns> Byte list response and ticks of when the response was received </returns>
        /// <exception cref="InvalidOperationException"></exception>
        private async Task<Tuple<byte[], long>> SendAndReceiveMessageAsync(byte[] message)
        {
            if (!IsDeviceConnected)
            {
                throw new LostConnectionException("BLE device has lost connection");
            }

            if (DataCharacteristic == null)
            {
                throw new InvalidOperationException("BLE: characteristic is null");
            }

            if (!DataCharacteristic.CanWrite)
            {
                throw new InvalidOperationException("BLE: characteristic can not write");
            }

            if (!DataCharacteristic.CanUpdate)
            {
                throw new InvalidOperationException("BLE: characteristic can not update");
            }

            TimeSpan timeToWait = TimeSpan.FromSeconds(2);      

            // The buffer must be empty before the write. Character_ValueUpdated starts adding to
            // it as soon as _isSendingMessage is set.
            _bleResponse.Clear();
            
            var byteArraysToSend = ProcessBytesForSending(message);

            // Wait for update rssi to finish
            while(_isUpdatingRssi)
            {
                await Task.Delay(TimeSpan.FromMilliseconds(5)).ConfigureAwait(false);
            }
            

            var sw = new Stopwatch();
            sw.Start();

            _isSendingMessage = true;
            _sendAndReceiveTcs = new TaskCompletionSource<bool>();

            foreach (var currentMessage in byteArraysToSend)
            {
                try
                {
                    var writeTask = DataCharacteristic.WriteAsync(currentMessage);
                    // The write is given at most one second, and the wait goes on whether or not
                    // the write finished in that time. Exceptions from the write only surface here
                    // if it fails at once.
                    await Task.WhenAny(writeTask, Task.Delay(TimeSpan.FromSeconds(1))).ConfigureAwait(false);
                }
                catch (Exception e)
                {
                    _isSendingMessage = false;
                    throw new LostConnectionException("Failed to write", e);                    
                }
            }

            try
            {
                using var cancelSource = new CancellationTokenSource();
                // Waits up to two seconds for a complete reply. Cancelling the delay once the
                // reply arrives frees the timer at once.
                await Task.WhenAny(_sendAndReceiveTcs.Task, Task.Delay(timeToWait, cancelSource.Token)).ConfigureAwait(false);

                if (_sendAndReceiveTcs.Task.IsCompleted)
                {
                    cancelSource.Cancel();
                    var response = _bleResponse.ToArray();
                    sw.Stop();
                    // ElapsedMilliseconds is used, so the value named "ticks" is really the round
                    // trip in milliseconds, covering the write and the reply.
                    var ticks = sw.ElapsedMilliseconds;
                    return new Tuple<byte[], long>(response, ticks);                        
                }
                else
                {
                    sw.Stop();
                    _sendAndReceiveTcs.TrySetCanceled();
                    // On timeout the connection state decides the error. A device that is still
                    // connected gives NoResponseException, and one that has dropped gives
                    // LostConnectionException.
                    if(IsDeviceConnected)
                    {
                        throw new NoResponseException("No response. Task not completed");                            
                    }
                    else
                    {
                        throw new LostConnectionException("BLE device has lost connection");
                    }                        
                }
            }
            finally
            {
                // Always cleared, so later notifications are ignored and UpdateRssi can poll
                // again.
                _isSendingMessage = false;
            }
        }

        private List<byte[]> ProcessBytesForSending(byte[] messageBytes)
        {
            return new List<byte[]>{messageBytes};
        }

        // Call back whenever data is received on our comm line
        private void Character_ValueUpdated(object? sender, CharacteristicUpdatedEventArgs characteristicUpdatedEvent)
        {
            // Notifications that arrive outside a send are dropped, so unsolicited data never ends
            // up in the next response.
            if(!_isSendingMessage)
            {
                return;
            }

            try
            {
                var bytes = characteristicUpdatedEvent.Characteristic.Value;
                // Replies can arrive across several notifications, so chunks are added to the
                // buffer until a terminator or complete frame is found.
                _bleResponse.AddRange(bytes);

                if(_isAsciiMsg)
                {
                    //check for the termination characters for ascii messages. 
                    var foundIt = CheckAsciiResponse();
                    if (foundIt)
                    {
                        _sendAndReceiveTcs?.TrySetResult(true);
                    }
                }
                else
                {
                    //modbus messages need to be at least 4 bytes
                    if (_bleResponse.Count < 4)
                    {
                        return;
                    }

                    // Checks that we have at least the bare minimum to return bytes
                    try
                    {
                        var foundMatch = CheckModbusResponse();

                        if (foundMatch)
                        {
                            _sendAndReceiveTcs?.TrySetResult(true);
                        }
                    }

                    // Otherwise it could be an Ascii response. We are doing Modbus, but the drive returns Ascii because 
                    // it doesn't understand the Modbus command
                    // When a command that is not understood by the drive (e.g. new drives with old dashboard)
                    // And can happen when the dashboard is trying to send commands after the ascii dialog has been sent, but before the dash has switched to modbus.
                    catch
                    {
                        if(CheckAsciiResponse())
                        { 
                            _sendAndReceiveTcs?.TrySetResult(true);
                        }
                    }
                }
            }
            catch
            {

            }
        }

        private bool CheckAsciiResponse()
        {
            bool foundIt = false;
            char lookForChar;
            if(_device == BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType.OptistickSmart)
            {
                // example response <4B19> \r
                lookForChar = '>';
            }
            else
            {
                lookForChar = '\r';
            }

            if (ResponseContains(lookForChar))
            {
                // Remove all response that isn't a response
                if (ResponseContains('-'))
                {
                    // A response containing '-' is discarded and we keep waiting
                    _bleResponse.Clear();
                }
                else
                {
                    foundIt = true;
                }
            }

            return foundIt;
        }

        private bool ResponseContains(char c)
        {
            return _bleResponse.IndexOf((byte)c) > -1;
        }

        //as modbus has a variable length packet
        //it's hard to tell where the end of the packet is
        //so have to look for bytes to read indicator byte
        private bool CheckModbusResponse()
        {
            // check if we should be reading a fixed amount of bits, base that on the function code
            var functionCode = _bleResponse[1];
            int bytesToRead;
            bool foundIt = false;

            //first lets test for errors
            if (ModbusProtocol.IsFunctionCodeError(functionCode))
            {
                //we're looking for an error response from Modbus
                bytesToRead = 1;
            }
            else
            {
                //otherwise we're expecting a normal read/write response
                bytesToRead = ModbusProtocol.GetBytesToReadCountFromFunctionCode((Messages.Modbus.ModbusFunctionCode)functionCode, _bleResponse.ToArray());
            }

            
            int bytesReceived;
            if (_device == BelsaBex.Communications.Enums.BluetoothLowEnergyDeviceType.OptistickSmart)
            {
                // Need to remove any status bytes
                int openChevr = _bleResponse.IndexOf(0X3C);
                int closedChevr = _bleResponse.IndexOf(0x3E);
                if(openChevr < closedChevr)
                {
                    // Counts only the bytes before the first '<', so a trailing status block is
                    // never measured against the expected Modbus length. The expression reduces to
                    // openChevr, e.g. 12 bytes with '<' at index 7 gives 7.
                    bytesReceived = (int)_bleResponse.Count - ((int)_bleResponse.Count - openChevr);
                }
                else
                {
                    // don't need this, so remove
                    bytesReceived = (int)_bleResponse.Count - 4;
                }
            }
            else
            {
                bytesReceived = (int)_bleResponse.Count;
            }

            //found an error response
            if (bytesToRead == int.MinValue)
            {

                // Get the CRC
                _crc16.Append(_bleResponse.Take(_bleResponse.Count - 2).ToArray());
                ushort hash = _crc16.GetHashAndReset();
                // The CRC is compared high byte first, then low byte. A hash of 0x1234 must appear
                // as 0x12 then 0x34 at the end of the frame.
                var crcHigh = (int)((hash >> 8) & 0xFF);
                var crcLow = hash & 0x00FF;

                var highOrderMatch = _bleResponse[bytesReceived - 2] == crcHigh;
                var lowOrderMatch = _bleResponse[bytesReceived - 1] == crcLow;

                if (highOrderMatch && lowOrderMatch)
                {
                    foundIt = true;
                }
            }
            else
            {
                // A complete frame is the counted payload plus four bytes for address, function
                // code and two CRC bytes. A read of 4 data bytes (bytesToRead 4) therefore
                // completes at 8 bytes received.
                if (bytesReceived == (int)(bytesToRead + 4))
                {
                    foundIt = true;
                }
            }

            return foundIt;
        }

        //try to call this everytime the bluetooth state changes
        //and maybe on startup
        public void ConnectedDevices()
        {
            var devices = _bleAdapter.ConnectedDevices;

            foreach (var device in devices)
            {
                RaiseDeviceDiscovered(device);
            }
        }
        #endregion
        #endregion

    }
}

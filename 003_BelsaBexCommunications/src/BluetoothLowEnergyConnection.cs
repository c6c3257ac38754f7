using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.Enums;

namespace BelsaBex.Communications
{
    /// <summary>
    /// BLE link over either the platform's built-in radio or an external serial BLE module; the
    /// choice is fixed at construction by whether a serial port is given.
    /// </summary>
    internal sealed class BluetoothLowEnergyConnection
        : Connection
    {
        // Private Data

        // helper class to interact with the bluetooth
        readonly IBluetoothLowEnergy _bleHelper;
        // needed for bluegiga to set the bonding pin code
        readonly string _pairingKey;
        // the current optistick status - use this to send notify when an event occurs
        int _optistickSmartStatus;
        bool _connectionActive;
        static List<BluetoothLeInformation> _discoveredDevices;

        public BluetoothLeInformation BluetoothDevice { get; }
        public string CurrentSerialPort { get; private set; }

        public BluetoothLowEnergyConnection(ConnectionSettings settings, string pairingKey)
            : base(settings)
        {
            // Fails fast because every later step needs the device type and address.
            BluetoothDevice = settings.Address.BluetoothInfo ?? throw new ArgumentNullException("settings", "Bluetooth info cannot be null");

            // create the BLE adapter that is appropriate for the comms setup and device type
            if (string.IsNullOrEmpty(settings.Address.SerialPort))
            {
                // no serial port so we use the built-in BLE of the device
                CurrentSerialPort = string.Empty;
                _bleHelper = new PluginBleAdapter(BluetoothDevice.DeviceType);
            }
            else
            {
                // connecting via an external e.g. bluegiga module 
                CurrentSerialPort = settings.Address.SerialPort;
                // The adapter keeps the serial port string given at construction; Connect does not
                // take a port.
                _bleHelper = new BluegigaAdapter(BluetoothDevice.DeviceType, settings.Address.SerialPort);
            }

            // listen for connection lost (only bluegiga supports this)
            _bleHelper.ConnectionLost += new EventHandler(this.BleConnectionLost);

            // Only the external module path uses this key, when connecting.
            _pairingKey = pairingKey;
        }

        /// <summary>
        /// Clears the active flag before raising the event so handlers that query IsActive already
        /// see the link as down.
        /// </summary>
        private void BleConnectionLost(object o, EventArgs e)
        {
            _connectionActive = false;
            InvokeConnectionLost();
        }

        public override async Task<Generation> GetDetectedGenerationAsync()
        {
            // Zero means not yet worked out; the result is cached, so the device is queried at
            // most once after a successful detection.
            if (this.SupportedGeneration == 0)
            {
                if (BluetoothDevice.DeviceType == BluetoothLowEnergyDeviceType.OptistickSmart)
                {
                    await AskOptistickSmartWhatItSupports().ConfigureAwait(false);
                    return this.SupportedGeneration;
                }
                // Non-smart devices are classified by type alone, with no traffic: a gen2 drive is
                // gen2 only, every other type is gen2 plus gen3.
                this.SupportedGeneration = BluetoothDevice.DeviceType == BluetoothLowEnergyDeviceType.Gen2DriveBle ? Generation.Two : Generation.Two | Generation.Three;
            }

            return this.SupportedGeneration;
        }

        private async Task AskOptistickSmartWhatItSupports()
        {
            // Set before querying so the query's own send passes the generation check, and so gen2
            // remains the answer if the query fails.
            this.SupportedGeneration = Generation.Two;

            int svn = 0;
            try
            {
                if (await SendAndReceiveAsync(new Gen2CmdE9OptistickSpecialCommandSend((int)CmdE9SubCommands.VersionSvnSerialNumbers, null), CancellationToken.None).ConfigureAwait(false) is Gen2CmdE9OptistickSpecialCommandReceive gen2Response
                    && gen2Response.Data is Gen2CmdE902VersionSvnSerialNumbers svnResponse) svn = svnResponse.FirmwareSvn;
            }
            catch
            {
            }
            // Firmware with SVN 278 or above adds gen3, e.g. 277 gives gen2 only, 278 gives gen2
            // plus gen3. Any failure or unexpected reply leaves svn at 0, so gen2 only.
            if (svn >= 278)
                this.SupportedGeneration |= Generation.Three;
        }

        public override async Task Connect()
        {
            if (_bleHelper is BluegigaAdapter bluegigaAdapter)
            {
                // we need to know the address type and pairing key to connect
                await bluegigaAdapter.Connect(this.BluetoothDevice.BluetoothAddress, (int)this.BluetoothDevice.DeviceAddressType, _pairingKey).ConfigureAwait(false);
            }
            else if (_bleHelper is PluginBleAdapter pluginAdapter)
            {
                // Only the built-in radio path is bounded by a timeout; the external module path
                // has no cancellation here.
                TimeSpan timeout = TimeSpan.FromSeconds(10);
                using (var cts = new CancellationTokenSource(timeout))
                {
                    await pluginAdapter.ConnectAsync(this.BluetoothDevice, cts.Token).ConfigureAwait(false);
                }
            }
            else
            {
                throw new NotSupportedException();
            }

            // Set only after the adapter call returns, so a failed or timed-out connect leaves the
            // link inactive.
            _connectionActive = true;

            // Gives the link a short settle time before the first message is sent.
            await Task.Delay(500).ConfigureAwait(false);
        }

        public override async Task Disconnect()
        {
            if (_bleHelper is BluegigaAdapter bgAdapter)
            {
                bgAdapter.Disconnect();
            }
            else if (_bleHelper is PluginBleAdapter pluginAdapter)
            {
                await pluginAdapter.DisconnectAsync().ConfigureAwait(false);
            }

            // Cleared even when the adapter is neither kind, so the link always reports inactive
            // afterwards.
            _connectionActive = false;
        }


        public async override Task<IOptibusMessageReceive> SendAndReceiveAsync(OptibusMessageAscii messageToSend, CancellationToken token, int timeOut = 0)
        {
            if (messageToSend == null)
                throw new ArgumentNullException(nameof(messageToSend));

            // This may itself send a version query to an Optistick Smart on first use, before the
            // caller's message goes out.
            if (!await IsGenerationSupportedAsync(messageToSend))
                throw new DeviceNotSupportedOnCommsLinkException();

            // add the start flag if needed
            messageToSend = AddStartFlag(messageToSend);

            // send the message and get a response. If an error occurred throw an exception
            try
            {
                var (messageReceived, statusReceived) = await _bleHelper.SendAndReceiveMessageAsync(messageToSend).ConfigureAwait(false);

                // Status piggybacks on each exchange; it is only taken when the adapter marks it
                // valid so a stale value raises no change event.
                if (_bleHelper.IsOptistickSmartStatusValid)
                {
                    OptistickSmartStatus = _bleHelper.OptistickSmartStatus;
                }
                if (messageReceived == null)
                {
                    // An empty reply is treated as a failure, so the catch below also marks the
                    // link inactive.
                    throw new NoResponseException();
                }
                return messageReceived;
            }
            catch (LostConnectionException)
            {
                // Only a lost-connection error raises the event; other errors just mark the link
                // inactive and rethrow.
                _connectionActive = false;
                InvokeConnectionLost();
                throw;
            }
            catch
            {
                _connectionActive = false;
                throw;
            }
        }

        public async override Task<ModbusMessageReceive> SendAndReceiveAsync(ModbusMessageSend messageToSend, CancellationToken token, int timeOut = 0)
        {
            if (messageToSend == null)
                throw new ArgumentNullException(nameof(messageToSend));

            // Reads the cached flags directly rather than detecting, so Modbus is rejected until
            // detection has run and found gen3.
            if (!SupportedGeneration.HasFlag(Generation.Three))
                throw new DeviceNotSupportedOnCommsLinkException();

            try
            {
                var (messageReceived, statusReceived) = await _bleHelper.SendAndReceiveMessageAsync(messageToSend).ConfigureAwait(false);

                if (messageReceived == null)
                {
                    throw new NoResponseException();
                }
                return messageReceived;
            }
            catch (LostConnectionException)
            {
                _connectionActive = false;
                InvokeConnectionLost();
                throw;
            }
            catch
            {
                _connectionActive = false;
                throw;
            }
        }

        /// <summary>
        /// gets the connected device's ble chip verion e.g. 1.00 or 1.05 for Optistick Smart
        /// </summary>
        public decimal ConnectedDeviceBleChipVersion => _bleHelper?.BleChipVersion ?? 0;

        /// <summary>
        /// invoked when the status of the optistick smart has changed 
        /// </summary>
        internal event EventHandler<OptistickSmartStatusChangedEventArgs> OptistickSmartStatusChanged;

        /// <summary>
        /// 7 bit committed status is stored at the module to tell it if there has been a 
        /// change since last time as this stops multiple notifications being sent - 
        /// i.e. app reads xx, module knows app has read xx so it doesn't need to notify.
        /// 
        /// bit 7 = 0 meaning - data has been committed to flash (as per write notification in standard gatt)
        /// bit 7 = 1 meaning - data has changed since last commit to flash (as per write notification in standard gatt)
        /// 
        /// bit 6 = 0 meaning both bit 0 and 2 has been committed to device (or not yet received heart beat) 
        /// bit 6 = 1 meaning either bit 0 or 2 has changed since last committed to falsh (or not yet received heart beat) 
        /// 
        /// bit 5 = 0 bit 4 = 0 means optistick is not in diag mode
        /// bit 5 = 1 bit 4 = 0 means optistick is diag menu
        /// bit 5 = 0 bit 4 = 1 means optistick is performing test
        /// bit 5 = 1 bit 4 = 1 means optistick is test complete mode           
        /// 
        /// bit 3 = 0, therefore setting of OK on mobile device and optistick     allowed - module has seen 
        ///     optistick smart box attached. If this changes to  1 then box has been disconnected
        /// 
        /// bit 2, if not zero then data has been committed to flash at some stage
        /// bit 1, if not zero then dongle connected
        /// remaining bit, free to use 
        /// 
        /// A percentage into bits 4 and 5
        /// 
        /// bit 6 needs to toggle to a 1 if bit 0 or 2 changes value and then back to 0 if off - 
        /// when running api call to set 0x50/80 each time button released in app.
        /// 
        ///  bit 7 is a toggle back to 0 when committed to flash and back to a 1 when it changes.
        ///  
        /// </summary>
        private int OptistickSmartStatus
        {
            set
            {
                // Only a differing value raises the event; the event receives the low 8 bits only,
                // e.g. 0x1A5 is passed as 0xA5, while the full int is still stored for the next
                // comparison.
                if (value != _optistickSmartStatus)
                {
                    int status = (byte)value;

                    // status changed notify
                    OptistickSmartStatusChanged?.Invoke(this, new OptistickSmartStatusChangedEventArgs((OptistickSmartStatus)status));
                }

                _optistickSmartStatus = value;
            }
        }

        public override bool IsActive()
        {
            return _connectionActive;
        }

        /// <summary>
        /// returns the message with a start flag added.
        /// </summary>
        /// <param name="msgToSend"></param>
        /// <returns></returns>
        protected override OptibusMessageAscii AddStartFlag(OptibusMessageAscii msgToSend)
        {
            if (msgToSend is OptibusMessageGen2)
            {
                // The start flag is rewritten in place on the caller's message, so resending the
                // same object sees the already changed flag.
                if (msgToSend.MessageBytes[0] == OptibusMessageGen2.StartFlag2Send)
                {
                    // change the start flag if Optistick 2 since this supports multi-point comms
                    // Set the start flag to 0x07 since its bluetooth and it MUST show the address
                    // except that IO commands must again use 0x01 (bug in optistick)
                    if (msgToSend is IPing)
                    {
                        // can't use this for ping as it snows down the detection process by having to wait for a response
                        // that is never going to come (fortunately pings dont need to have the correct start flag
                        // nack response is returned quicker with 0x01)
                        msgToSend.MessageBytes[0] = OptibusMessageGen2.StartFlag0ShowAddressSend;
                    }
                    else
                    {
                        msgToSend.MessageBytes[0] = OptibusMessageGen2.StartFlag0Send;
                    }

                }
                // Checked after the rewrite above, so a message arriving with the IO or power flag
                // gets one trailing 0x0D byte; each call appends another, so a resent object gains
                // a second one.
                if (msgToSend.MessageBytes[0] == OptibusMessageGen2.StartFlagIoSend)
                {
                    // IO/VSD voltage commands must have checksum of 0x0d added else nack received
                    msgToSend.MessageBytes.Add(13);
                }
                else if (msgToSend.MessageBytes[0] == OptibusMessageGen2.StartFlagPowerSend)
                {
                    // IO/VSD voltage commands must have checksum of 0x0d added else nack received
                    msgToSend.MessageBytes.Add(13);
                }
            }

            return msgToSend;
        }

        /// <summary>
        /// Static: discovery runs without a connection object; a null or empty port selects the
        /// built-in radio.
        /// </summary>
        public static async Task<BluetoothLeInformation[]> SearchForBleDevicesAsync(int discoveryTimeout, string serialPort = null)
        {
            if (string.IsNullOrEmpty(serialPort))
            {
                return await DiscoverUsingBuiltInBle(discoveryTimeout).ConfigureAwait(false);
            }
            else
            {
                // any other serial port use the maxconverter 1142 (bluegiga module)
                return await DiscoverUsingBluegiga(discoveryTimeout, serialPort).ConfigureAwait(false);
            }
        }

        private static async Task<BluetoothLeInformation[]> DiscoverUsingBluegiga(int discoveryTimeout, string serialPort)
        {
            // The device type only configures the scanning adapter; every device seen is collected
            // regardless of type.
            BluegigaAdapter bluegiga = new BluegigaAdapter(BluetoothLowEnergyDeviceType.OptistickSmart, null);

            try
            {
                // Discovered devices go into a shared static list that each scan replaces, so two
                // scans running at once mix or lose results.
                _discoveredDevices = new List<BluetoothLeInformation>();

                bluegiga.SetupCommunications(serialPort);
                bluegiga.DeviceDiscovered += Bluegiga_DeviceDiscovered;
                bluegiga.BeginDiscovery();
                // Discovery always lasts the full timeout in milliseconds; there is no early exit
                // once devices are found.
                await Task.Delay(discoveryTimeout).ConfigureAwait(false);
                bluegiga.DeviceDiscovered -= Bluegiga_DeviceDiscovered;

                return _discoveredDevices.ToArray();
            }
            catch
            {
                BelsaBexCommunicationsLogger.LogError("Cannot discover using bluegiga");
                throw;
            }
            finally
            {
                // Runs on both success and failure so the serial port is released.
                bluegiga.EndDiscovery();
                bluegiga.Disconnect();
            }
        }

        private static async Task<BluetoothLeInformation[]> DiscoverUsingBuiltInBle(int discoveryTimeout)
        {
            // Plugin.BLE API - you cannot pass in the serial port
            var plugin = new PluginBleAdapter(BluetoothLowEnergyDeviceType.OptistickSmart);

            // we need plugin.DeviceDiscovered so we can build up a list
            _discoveredDevices = new List<BluetoothLeInformation>();
            // Both discovery paths share one handler, which fills the static list and forwards
            // each device to subscribers.
            plugin.DeviceDiscovered += Bluegiga_DeviceDiscovered;
            using (CancellationTokenSource cts = new CancellationTokenSource(discoveryTimeout))
            {
                try
                {
                    // Cancellation on timeout is the normal way this scan ends, so those
                    // exceptions are swallowed below.
                    await plugin.ScanAsync(cts.Token).ConfigureAwait(false);
                }
                catch (TaskCanceledException) { }           // normal return for timeout     
                catch (OperationCanceledException) { }      // normal return for timeout
            }

            // in case it wasn't already cancelled
            await plugin.StopScanAsync().ConfigureAwait(false);

            // remove the event handler for a clean exit and return
            plugin.DeviceDiscovered -= Bluegiga_DeviceDiscovered;

            return _discoveredDevices.ToArray();
        }

        public static event EventHandler<BleDeviceDiscoveredEventArgs> BleDeviceDiscovered;
        /// <summary>
        /// Devices are added as reported, with no duplicate check, so one device can appear more
        /// than once in the result.
        /// </summary>
        private static void Bluegiga_DeviceDiscovered(object sender, BleDeviceDiscoveredEventArgs args)
        {
            _discoveredDevices.Add(args.DeviceDiscovered);
            BleDeviceDiscovered?.Invoke(sender, args);
        }

        /// <summary>
        /// Reports the built-in radio state even when scanning goes through an external module.
        /// </summary>
        public static BluetoothState BluetoothAdapterState => PluginBleAdapter.CurrentState;
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.DataContainers;
using BelsaBex.Communications.DataContainers.DisplayData;
using BelsaBex.Communications.DataContainers.StatusData;
using BelsaBex.Communications.Drives;
using BelsaBex.Communications.Drives.Generation1;
using BelsaBex.Communications.Drives.Generation2;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Firmware;
using BelsaBex.Communications.Firmware.Generation_2;
using BelsaBex.Communications.Looper;
using BelsaBex.Communications.Parameters;
using BelsaBex.Communications.PLC;
using BelsaBex.Communications.Scope;
using BelsaBex.Communications.Utils;
using Nito.AsyncEx;

namespace BelsaBex.Communications
{
    /// <summary>
    /// Drive Manages to communicate with Drives accounting for legacy generation drives (Opti plus, OD)
    /// </summary>
    public sealed class LegacyOptidriveManager : IDriveManager
    {
        /// <summary>
        /// If the drive is in this address, it is saying 'broadcast mode'. i.e. talking to all drives.
        /// </summary>
        public static DeviceAddress BroadcastAddress { get; } = DeviceAddress.AddressDrive(71);
        
        /// <summary>
        /// If the drive is in this address, it is saying 'universal mode'. i.e. accepting communications on
        /// every address
        /// </summary>
        public static DeviceAddress UniversalAddress { get; } = DeviceAddress.AddressDrive(0x55);

        /// <summary>
        /// Maximum address supported
        /// </summary>
        public const int MaxDriveAddress = 63;

        /// <summary>
        /// Stores connections that we've already established
        /// </summary>
        private readonly Dictionary<int, IAsciiDriveMaster> _connections = new Dictionary<int, IAsciiDriveMaster>();

        /// <summary>
        /// Search options for scanning
        /// </summary>
        private LegacySearch _searchOptions = LegacySearch.Gen2;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="commsConnection"></param>
        public LegacyOptidriveManager(CommsConnection commsConnection)
        {
            // Same path as UpdateComms, so the cache starts empty.
            UpdateComms(commsConnection);
        }
        
        /// <summary>
        /// Constructor
        /// </summary>
        public LegacyOptidriveManager()
        {
        }

        /// <summary>
        /// Search options for scanning
        /// </summary>
        public LegacySearch SearchOptions
        {
            get => _searchOptions;
            set
            {
                // None is rejected, while Gen1 and Gen2 may be combined, since discovery tests
                // each with HasFlag.
                if (value == LegacySearch.None)
                    throw new ArgumentException("Cannot have invalid search options");
                // Takes effect on the next discovery; masters already cached are not re-detected.
                _searchOptions = value;
            }
        }

        /// <summary>
        /// Any drive manager must utilise a <see cref="CommsConnection"/> to communicate with any hardware
        /// that may be utilised
        /// </summary>
        public CommsConnection CommsConnection { get; set; }


        /// <summary>
        /// Stops the connection under <see cref="CommsConnection"/> without informing the
        /// slaves on the connection
        /// </summary>
        public void StopComms()
        {
            if (CommsConnection != null)
            {
                // Passing false stops only this side, without informing the drives on the
                // connection.
                AsyncContext.Run(() => CommsConnection.Stop(false));
            }
        }

        /// <summary>
        /// Stops the connection under <see cref="CommsConnection"/> without informing the
        /// slaves on the connection
        /// </summary>
        /// <returns></returns>
        public Task StopCommsAsync()
        {
            if (CommsConnection != null)
            {
                // Returns the Stop task unawaited, so the caller observes any failure.
                return CommsConnection.Stop(false);
            }

            // Stopping without a connection is a no-op rather than an error.
            return Task.CompletedTask;
        }

        /// <summary>
        /// Starts the connection under <see cref="CommsConnection"/>
        /// </summary>
        public void StartComms()
        {
            // AsyncContext.Run blocks until the task finishes on a single-threaded context, and
            // rethrows the task's exception directly instead of as an AggregateException.
            AsyncContext.Run(StartCommsAsync);
        }

        /// <summary>
        /// Starts the comms setup in <see cref="CommsConnection"/>
        /// </summary>
        public async Task StartCommsAsync()
        {
            // There is no default connection. The parameterless constructor leaves it null until
            // UpdateComms or the property setter is used.
            if(CommsConnection == null)
                throw new InvalidOperationException("Connection has not been setup");
            await CommsConnection.Start().ConfigureAwait(false);
            // This is a fixed 250 ms pause after Start completes. Thread.Sleep holds the thread
            // even on the async path.
            Thread.Sleep(250);
        }

        /// <summary>
        /// Kills whats ever extant in <see cref="CommsConnection"/>.
        /// For example, if its Ethernet communications, it would kill the socket
        /// </summary>
        public Task DisconnectCommsAsync()
        {
            if (CommsConnection != null)
            {
               // Passing true tears down the underlying transport, such as the socket for
               // Ethernet.
               return CommsConnection.Stop(true);
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Kills whats ever extant in <see cref="CommsConnection"/>.
        /// For example, if its Ethernet communications, it would kill the socket
        /// </summary>
        public void DisconnectComms()
        {
            AsyncContext.Run(DisconnectCommsAsync);
        }

        /// <summary>
        /// Connection has to change (e.g. serial port disconnected)
        /// </summary>
        /// <param name="connection"></param>
        public void UpdateComms(CommsConnection connection)
        {
            // Assigning the new connection alone would leave cached masters bound to the old one,
            // so the cache is cleared straight after.
            CommsConnection = connection;
            ClearCachedConnections();
        }

        /// <summary>
        /// Connection settings (e.g. port changed)
        /// </summary>
        /// <param name="settings"></param>
        public void UpdateCommsSettings(ConnectionSettings settings)
        {
            //Settings are basically irrelevant when switching to USB (set speed only relevant to RS485),
            //but EtherNet relies on the IP addresses. Easier to just reconstruct the object
            UpdateComms(new CommsConnection(settings));
        }

        /// <summary>
        /// Firebox USB Port
        /// </summary>
        /// <param name="usbSerialPort"></param>
        public void UpdateCommsToUsb(string usbSerialPort)
        {
            // USB and RS485 both use 115200. Per the comment above, the speed matters only for
            // RS485.
            UpdateCommsSettings(new ConnectionSettings()
            {
                Address = new ConnectionAddress(usbSerialPort, ConnectionType.Usb, 115200)
            });
        }

        /// <summary>
        /// Firebox RS485 Port
        /// </summary>
        /// <param name="rs485SerialPort"></param>
        public void UpdateCommsToRs485(string rs485SerialPort)
        {
            UpdateCommsSettings(new ConnectionSettings()
            {
                Address = new ConnectionAddress(rs485SerialPort,ConnectionType.Serial, 115200)
            });
        }

        /// <summary>
        /// Firebox Ethernet Port
        /// </summary>
        /// <param name="clientIp"></param>
        /// <param name="peerIp"></param>
        public void UpdateCommsToEthernet(string clientIp, string peerIp)
        {
            // Ethernet needs both the client and the peer address. Rebuilding the connection picks
            // them up.
            UpdateCommsSettings(new ConnectionSettings()
            {
                Address = new ConnectionAddress(clientIp, peerIp)
            });
        }

        /// <summary>
        /// Pings the drive at at specified address
        ///
        /// This function will throw a <see cref="NoResponseException"/> if the drive is not found
        /// or a <see cref="GenerationMisMatchException"/> when the drive at the address is not the
        /// same as the drive manage which is being used to communicate.
        ///
        /// For example if Drive Manager <see cref="LegacyOptidriveManager"/> and if the drive
        /// found is a serial drive only (<see cref="LegacySearch.Gen1"/>)
        /// (like Powerdrive (Brushless), Memodrive etc) then this will throw
        /// a GenerationMisMatchException
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public Task PingAsync(DeviceAddress address,CancellationToken token = default)
        {
            // Ping always uses a fresh Gen2 probe. It neither uses nor fills the master cache.
            var testDrive = new Gen2DriveP2(CommsConnection);
            return testDrive.Ping(address.SlaveId, token);
        }

        /// <summary>
        /// Pings the drive at at specified address
        ///
        /// This function will throw a <see cref="NoResponseException"/> if the drive is not found
        /// or a <see cref="GenerationMisMatchException"/> when the drive at the address is not the
        /// same as the drive manage which is being used to communicate.
        ///
        /// For example if Drive Manager <see cref="LegacyOptidriveManager"/> and if the drive
        /// found is a serial drive only (<see cref="LegacySearch.Gen1"/>)
        /// (like Powerdrive (Brushless), Memodrive etc) then this will throw
        /// a GenerationMisMatchException
        /// </summary>
        /// <param name="address">Drive Slave Id</param>
        public void Ping(DeviceAddress address)
        {
            // Blocking wrapper; exceptions from the ping surface unwrapped.
            AsyncContext.Run(() => PingAsync(address));
        }

        /// <summary>
        /// Generates a continuous periodic monitor of the drives parameters
        /// </summary>
        /// <param name="address">Drive for which the parameter needs to be monitored</param>
        /// <param name="name">Name of the monitor</param>
        /// <returns>A <see cref="ParameterMonitor"/> that contains the monitoring information</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public IParameterMonitor GetParameterMonitor(DeviceAddress address,string? name = null)
        {
            // Checked explicitly because the monitor is built from the connection's settings.
            if(CommsConnection == null)
                throw new NullReferenceException("Connection must be setup before using a parameter monitor");
            // The monitor gets a settings snapshot plus the address rather than this manager. The
            // drive type is passed as Unknown.
            return new ParameterMonitor(new DriveConnectionSettings(CommsConnection.Settings, address), name, OptiDriveType.Unknown);
        }

        /// <summary>
        /// Reads the drives serial number from non-volatile memory
        /// </summary>
        /// <param name="address">Drive for which the parameter needs to be monitored</param>
        /// <returns>Drive Serial Number</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public string ReadDriveSerialNumber(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadDriveSerialNumberAsync(address));
        }

        /// <summary>
        /// Reads the drives serial number from non-volatile memory
        /// </summary>
        /// <param name="address">Drive for which the parameter needs to be monitored</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>Drive Serial Number</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public async Task<string> ReadDriveSerialNumberAsync(DeviceAddress address,CancellationToken token = default)
        {
            // Resolving the master first means a first call on this address also runs detection.
            var drive = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // The serial number read needs the drive's IdCode. That costs a second Gen2 type read,
            // made even when the cached master is Gen1.
            var driveTypeInfo = await GetDriveTypeAsync(address, token).ConfigureAwait(false);
            // The IdCode from the Gen2 read is paired with whichever master is cached for the
            // address.
            return await drive.ReadSerialNumber(address.SlaveId,driveTypeInfo.IdCode, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the Optidrive type from a specified drive code
        /// </summary>
        /// <param name="driveIdCode">Drive Code that needs to be spoofed</param>
        /// <returns>Drives Optidrive Type
        /// (<see cref="BelsaBex.Communications.Enums.OptiDriveType.Unknown"/> if unknown)
        /// </returns>
        public static OptiDriveType GetDriveTypeFromDriveCode(int driveIdCode)
        {
            // Static and offline; it only maps a code and makes no bus traffic.
            return Gen2DriveMaster.GetDriveTypeFromDriveCode(driveIdCode);
        }

        /// <summary>
        /// Determines whether a drive is in programming mode.
        /// If its in programming mode, it will set drive into prog mode
        /// </summary>
        /// <returns><see cref="BelsaBex.Communications.Discovery.DriveInformation"/>
        /// if there is a drive in programming mode or a null value</returns>
        public async Task<DriveInformation?> CheckForDriveInProgrammingModeAsync(CancellationToken token = default)
        {
            // No address is given; the probe looks for any drive in programming mode on the
            // connection.
            var gen2DriveP2 = new Gen2DriveP2(CommsConnection);
            var information = await gen2DriveP2.CheckForDriveInProgrammingMode(token).ConfigureAwait(false);
            // Null means no drive in programming mode was found.
            return information;
        }
        
        /// <summary>
        /// Determines whether a drive is in programming mode.
        /// If its in programming mode, it will set drive into prog mode
        /// </summary>
        /// <returns><see cref="BelsaBex.Communications.Discovery.DriveInformation"/>
        /// if there is a drive in programming mode or a null value</returns>
        public DriveInformation? CheckForDriveInProgrammingMode()
        {
            // Blocking wrapper around the programming-mode check, using the default token.
            return AsyncContext.Run(() => CheckForDriveInProgrammingModeAsync());
        }

        /// <summary>
        /// Discovers the drive at a specified address
        /// </summary>
        /// <returns>Communication interface to the drives available
        /// (e.g. the Interface that allows P2C.Communications to the drive) and also the Optidrive type</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public async Task<DriveInformation> DiscoverDriveAsync(DeviceAddress address,CancellationToken token = default)
        {
            // Discovery always probes with a Gen2DriveP2, whatever drive is really there. It is
            // used only to ping and to read the drive type. The master that is kept is picked
            // afterwards from the detected type.
            IAsciiDriveMaster testDrive = new Gen2DriveP2(CommsConnection);
            Gen2DriveTypeInfo? driveTypeInfo = null;
            
            // Read once, up front. It decides whether an unanswered Gen2 probe falls through to
            // the Gen1 ping below.
            var supportPlus = SearchOptions.HasFlag(LegacySearch.Gen1);
            var type = OptiDriveType.Unknown;
            
            if (SearchOptions.HasFlag(LegacySearch.Gen2))
            {
                // The Gen2 probe swallows only NoResponseException and
                // GenerationMisMatchException, so the Gen1 fallback still gets its turn. Any other
                // exception reaches the caller. When the probe fails, type stays Unknown and
                // driveTypeInfo stays null.
                try
                {
                    await testDrive.Ping(address.SlaveId, token).ConfigureAwait(false);
                    driveTypeInfo = await ((Gen2DriveP2)testDrive).ReadOptidriveType(address.SlaveId, token).ConfigureAwait(false);
                    type = driveTypeInfo.DriveType;
                }
                catch (NoResponseException)
                {
                }
                catch (GenerationMisMatchException)
                {
                }
            }
            
            // The fallback runs only when the Gen2 probe gave no type. Its ping is not wrapped in
            // a try, so a silent Gen1 drive throws straight to the caller. A successful ping is
            // taken to mean a Plus drive, and no type is read.
            if (supportPlus && type == OptiDriveType.Unknown)
            {
                testDrive = new Gen1DriveMaster(CommsConnection);
                await testDrive.Ping(address.SlaveId, token).ConfigureAwait(false);
                type = OptiDriveType.Plus;
            }

            // Reached when no enabled search found a drive, for example a Gen2-only search with no
            // answer. The caller sees the same exception as for a silent drive.
            if (type == OptiDriveType.Unknown)
                throw new NoResponseException();
            
            // A new master is built for the detected type and overwrites any cached one.
            // Rediscovering an address therefore refreshes the cache after a drive has been
            // swapped.
            var master = GetMasterFromType(type);
            AddToConnections(address.SlaveId, master);
            // On the Gen1 path driveTypeInfo is still null, and it is handed to the master as
            // null.
            return await master.ReadDriveInformation(address.SlaveId,driveTypeInfo, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Discovers the drive at a specified address
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>Communication interface to the drive available
        /// (e.g. the Interface that allows P2C.Communications to the drive) and also the Optidrive type</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public DriveInformation DiscoverDrive(DeviceAddress address)
        {
            // Blocking wrapper. Discovery side effects, such as updating the cache, still happen.
            return AsyncContext.Run(() => DiscoverDriveAsync(address));
        }

        /// <summary>
        /// Gets the optidrive type information at a specified address
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>Communication interface to the drive available
        /// (e.g. the Interface that allows P2C.Communications to the drive) and also the Optidrive type</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public Task<Gen2DriveTypeInfo> GetDriveTypeAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Always a Gen2 probe, never the cached master, so a Gen1-only drive fails here with
            // whatever the Gen2 master raises.
            var testDrive = new Gen2DriveP2(CommsConnection);
            return testDrive.ReadOptidriveType(address.SlaveId, token);
        }

        /// <summary>
        /// Gets the optidrive type information at a specified address
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>Communication interface to the drive available
        /// (e.g. the Interface that allows P2C.Communications to the drive) and also the Optidrive type</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public Gen2DriveTypeInfo GetDriveType(DeviceAddress address)
        {
            return AsyncContext.Run(() => GetDriveTypeAsync(address));
        }

        internal Task<IAsciiDriveMaster> GetMasterForAddressAsync(DeviceAddress address, CancellationToken token)
        {
            // A cache hit returns without any bus traffic. The cache is keyed by SlaveId alone.
            if (_connections.TryGetValue(address.SlaveId, out var master))
            {
                return Task.FromResult(master);
            }

            // First use of an address pays for detection: one Gen2 type read, and possibly a Gen1
            // read as well.
            return AddNewMasterAsync(address, token);
        }

        private async Task<IAsciiDriveMaster> AddNewMasterAsync(DeviceAddress address, CancellationToken token)
        {
            IAsciiDriveMaster? master;
            // Any failure of the Gen2 type read leads to the Gen1 attempt, not just a missing
            // response. The Gen1 attempt is made only when the connection reports Generation.One
            // support.
            try
            {
                //Determine generation preferentially
                var testDrive = new Gen2DriveP2(CommsConnection);
                var driveTypeInformation = await testDrive.ReadOptidriveType(address.SlaveId, token).ConfigureAwait(false);
                // GetMasterFromType throws for Unknown, so an unrecognised type ends in that
                // ArgumentException.
                master = GetMasterFromType(driveTypeInformation.DriveType);
            }
            catch
            {
                //Try a version that supports Gen1... Might be legacy drive
                var generations = await CommsConnection.GetConnectionSupportedGenerations().ConfigureAwait(false);
                // Without Generation.One support, the bare throw below rethrows the original Gen2
                // exception with its stack trace intact.
                if (generations.HasFlag(Generation.One))
                {
                    var testDrive = new Gen1DriveMaster(CommsConnection);
                    // If this Gen1 read also fails, its exception replaces the Gen2 one.
                    var driveTypeInformation = await testDrive.ReadOptidriveType(address.SlaveId, token).ConfigureAwait(false);
                    master = GetMasterFromType(driveTypeInformation.DriveType);
                }
                else
                    throw;
            }
            if (master == null)
            {
                throw new InvalidOperationException("Cannot get master for address");
            }

            // Once cached, later calls for this SlaveId skip detection entirely. Detection runs
            // again only after ClearCachedConnections, ClearCachedConnectionFor or UpdateComms.
            AddToConnections(address.SlaveId, master);

            return master;
        }

        /// <summary>
        /// P2 and Eco share one master class. Unknown and any unlisted value throw
        /// ArgumentException, so callers must resolve a concrete type first.
        /// </summary>
        internal IAsciiDriveMaster GetMasterFromType(OptiDriveType type)
        {
            switch (type)
            {
                // Plus is the only type that maps to the Gen1 master.
                case OptiDriveType.Plus:
                    return new Gen1DriveMaster(CommsConnection);
                case OptiDriveType.E2:
                    return new Gen2DriveE2(CommsConnection);
                case OptiDriveType.E3:
                    return new Gen2DriveE3(CommsConnection);
                case OptiDriveType.P2:
                case OptiDriveType.Eco:
                    return new Gen2DriveP2(CommsConnection);
                case OptiDriveType.Unknown:
                default:
                    // nameof is not used, so the message is the literal word "type".
                    throw new ArgumentException("type");
            }
        }

        /// <summary>
        /// Behaves like indexer assignment: for a given address, the last master added wins.
        /// </summary>
        internal void AddToConnections(int address, IAsciiDriveMaster drive)
        {
            // Keeps a single entry per address.
            if (_connections.ContainsKey(address))
            {
                _connections[address] = drive;
                return;
            }
            _connections.Add(address,drive);
        }

        /// <summary>
        /// The Commander stores connections after <see cref="DiscoverDrive"/> has been called. If access mode
        /// has changed, then this method must be called to purge connections otherwise the same
        /// connection type must be used
        /// </summary>
        public void ClearCachedConnections()
        {
            // Needed whenever the access mode or connection changes, because every cached master
            // holds the connection object it was built with.
            _connections.Clear();
        }

        /// <summary>
        /// Clears the cached connection for a specific address
        /// </summary>
        /// <param name="address">Byte address of the drive</param>
        public void ClearCachedConnectionFor(DeviceAddress address)
        {
            // ReSharper disable once ReplaceWithSingleCallToRemove
            if(_connections.ContainsKey(address.SlaveId))
                _connections.Remove(address.SlaveId);
        }

        /// <summary>
        /// Winks the drive (blinks the display)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public async Task WinkAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Same pattern as the forwarders below: resolve or detect the master, then send the
            // request to the SlaveId.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false)).Wink(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Winks the drive (blinks the display)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        public void Wink(DeviceAddress address)
        {
            AsyncContext.Run(() => WinkAsync(address));
        }

        /// <summary>
        /// Reads from the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="groupNumber">Group number</param>
        /// <param name="parameterNumber">Parameter number within the group</param>
        /// <param name="subIndex">Sub-Index of the parameter</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The values that have been read from memory with scaling already applied</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<ReadSingleParameterValues> ReadSingleParameterAsync(DeviceAddress address, int groupNumber,
            int parameterNumber, int subIndex = 0,CancellationToken token = default)
        {
            // Group, parameter and subIndex are passed through unchecked. Any range checks belong
            // to the master.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadSingleParameter(address.SlaveId, groupNumber, parameterNumber, subIndex, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads from the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="groupNumber">Group number</param>
        /// <param name="parameterNumber">Parameter number within the group</param>
        /// <param name="subIndex">Sub-Index of the parameter</param>
        /// <returns>The values that have been read from memory with scaling already applied</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public ReadSingleParameterValues ReadSingleParameter(DeviceAddress address, int groupNumber, int parameterNumber,int subIndex = 0)
        {
            return AsyncContext.Run(() => ReadSingleParameterAsync(address, groupNumber, parameterNumber, subIndex));
        }

        /// <summary>
        /// Reads from the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="parameter">Parameter to read</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The values that have been read from memory with scaling already applied</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<ReadSingleParameterValues> ReadSingleParameterAsync(DeviceAddress address, IdlParameterObject parameter,CancellationToken token = default)
        {
            // Same as the numeric overload, taking Group, Parameter and SubIndex from the object.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadSingleParameter(address.SlaveId, parameter.Group, parameter.Parameter, parameter.SubIndex, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads from the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="parameter">Parameter to read</param>
        /// <returns>The values that have been read from memory with scaling already applied</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public ReadSingleParameterValues ReadSingleParameter(DeviceAddress address, IdlParameterObject parameter)
        {
            return AsyncContext.Run(() => ReadSingleParameterAsync(address, parameter));
        }
        
        /// <summary>
        /// Writes to the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="groupNumber">Group number</param>
        /// <param name="parameterNumber">Parameter number within the group</param>
        /// <param name="subIndex">Sub-Index of the parameter</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="valueToWrite">Value to write to the drive</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task WriteSingleParameterAsync(DeviceAddress address, int groupNumber, int parameterNumber, int subIndex, int valueToWrite,
            CancellationToken token = default)
        {
            // The value is an already scaled integer and is sent as given.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteSingleParameter(address.SlaveId, groupNumber, parameterNumber, subIndex, valueToWrite, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes to the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="groupNumber">Group number</param>
        /// <param name="parameterNumber">Parameter number within the group</param>
        /// <param name="subIndex">Sub-Index of the parameter</param>
        /// <param name="valueToWrite">Value to write to the drive</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void WriteSingleParameter(DeviceAddress address, int groupNumber, int parameterNumber, int subIndex, int valueToWrite)
        {
            AsyncContext.Run(() => WriteSingleParameterAsync(address, groupNumber, parameterNumber, subIndex, valueToWrite));
        }
        
        /// <summary>
        /// Writes to the drive for a single given parameter
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="parameter">Parameter to write to</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="valueToWrite">Value to write to the drive</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task WriteSingleParameterAsync(DeviceAddress address, IdlParameterObject parameter, int valueToWrite,
            CancellationToken token = default)
        {
            // Same as the numeric overload, with the parameter address taken from the object.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteSingleParameter(address.SlaveId, parameter.Group, parameter.Parameter, parameter.SubIndex, valueToWrite, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes to the drive for a single given parameter.
        ///
        /// Action Serialized
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="parameter">Parameter to write to</param>
        /// <param name="valueToWrite">Value to write to the drive</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void WriteSingleParameter(DeviceAddress address, IdlParameterObject parameter, int valueToWrite)
        {
            AsyncContext.Run(() => WriteSingleParameterAsync(address, parameter, valueToWrite));
        }

        /// <summary>
        /// Reads all the parameters in a drive (i.e. Bulk Read)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <returns>The drive parameter set</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2BulkParameterSet> ReadParameterSetAsync(DeviceAddress address, IProgress<ProgressModel> progress,
            CancellationToken token = default)
        {
            // Progress is reported by the master; this layer adds no steps of its own.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadParameterSet(address.SlaveId, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads all the parameters in a drive (i.e. Bulk Read)
        ///
        /// Action Serialized
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <returns>The drive parameter set</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2BulkParameterSet ReadParameterSet(DeviceAddress address, IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(() => ReadParameterSetAsync(address, progress));
        }

        /// <summary>
        /// Reads multiple parameters in a drive (i.e. Bulk Read) at a specific parameter index for Gen2 Optidrives
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="index">Parameter index number</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The drive parameter values</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<int[]> ReadParametersInBulkAsync(DeviceAddress address, int index,CancellationToken token = default)
        {
            // The index is passed straight through. The layout of the returned values comes from
            // the master.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadParameterInBulk(address.SlaveId, index, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads multiple parameters in a drive (i.e. Bulk Read) at a specific parameter index for Gen2 Optidrives
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="index">Parameter index number</param>
        /// <returns>The drive parameter values</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public int[] ReadParametersInBulk(DeviceAddress address, int index)
        {
            return AsyncContext.Run(() => ReadParametersInBulkAsync(address, index));
        }

        /// <summary>
        /// Returns the ODUser drives active parameters
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="token">Cancel this method</param>
        /// <returns><see cref="Gen2BulkParameterSet"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2BulkParameterSet> ReadUserDefaultParameterSetAsync(DeviceAddress address,
            IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // Reads the ODUser set rather than the active values.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadUserDefaults(address.SlaveId, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the ODUser drives active parameters
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <returns><see cref="Gen2BulkParameterSet"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2BulkParameterSet ReadUserDefaultParameterSet(DeviceAddress address,IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(() => ReadUserDefaultParameterSetAsync(address, progress));
        }

        /// <summary>
        /// Writes a parameter set to the drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To track progress</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="parameterSet">The parameter set to write</param>
        /// <param name="driveCode">Drive for which the parameter set has been built</param>
        /// <param name="driveSizeRating">The power rating of the drive</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task WriteParameterSetAsync(DeviceAddress address, Gen2BulkParameterSet parameterSet,
            int driveCode, int driveSizeRating,IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // driveCode and driveSizeRating go to the master with the set, which checks whether
            // the set fits this drive.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteParameterSet(address.SlaveId, parameterSet, driveCode, driveSizeRating, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a parameter set to the drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="parameterSet">The parameter set to write</param>
        /// <param name="driveCode">Drive for which the parameter set has been built</param>
        /// <param name="driveSizeRating">The power rating of the drive</param>
        /// <param name="progress">To track progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void WriteParameterSet(DeviceAddress address, Gen2BulkParameterSet parameterSet,
            int driveCode, int driveSizeRating,IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(()=> WriteParameterSetAsync(address, parameterSet, driveCode,driveSizeRating,progress));
        }

        /// <summary>
        /// Writes a set of parameters to the drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To track progress</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="valuesToWrite">The parameter values to write</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task WriteParameterListAsync(DeviceAddress address, ParameterListWriteValue[] valuesToWrite,
            IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // Entries are sent in one call; their order is kept as given.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteParameterList(address.SlaveId, valuesToWrite, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a set of parameters to the drive
        ///
        /// Action Serialized
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To track progress</param>
        /// <param name="valuesToWrite">The parameter values to write</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void WriteParameterList(DeviceAddress address, ParameterListWriteValue[] valuesToWrite,
            IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(()=> WriteParameterListAsync(address, valuesToWrite, progress ));
        }

        /// <summary>
        /// Reads the Gen2OD user read only parameters and retains parameter scaling, i.e. compatible
        /// with the order of the user defaults list (!!!)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To track progress</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<int[]> ReadReadOnlyParametersAsync(DeviceAddress address, IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // The returned order matches the user-defaults list, so results can be matched by
            // position.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadReadOnlyParameters(address.SlaveId, progress, token).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Reads the Gen2OD user read only parameters and retains parameter scaling, i.e. compatible
        /// with the order of the user defaults list (!!!)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To track progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public int[] ReadReadOnlyParameters(DeviceAddress address, IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(() => ReadReadOnlyParametersAsync(address, progress));
        }
        
        /// <summary>
        /// Reads a string from the drive representing its name
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>Drive name</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<string> ReadDriveNameAsync(DeviceAddress address,CancellationToken token = default)
        {
            // Forwarded without change.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadDriveName(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads a string from the drive representing its name
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>Drive name</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public string ReadDriveName(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadDriveNameAsync(address));
        }

        /// <summary>
        /// Writes a driveName to the Drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="driveName">string to write to the drive - must be 16 ascii charaacters</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="driveName"/> does not contain 16 bytes</exception>
        public async Task WriteDriveNameAsync(DeviceAddress address, string driveName,CancellationToken token = default)
        {
            // Length is not checked here. The 16-byte rule from the docs is left to the master.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteDriveName(address.SlaveId, driveName, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes a driveName to the Drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="driveName">string to write to the drive - must be 16 ascii charaacters</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="ArgumentOutOfRangeException"><paramref name="driveName"/> does not contain 16 bytes</exception>
        public void WriteDriveName(DeviceAddress address, string driveName)
        {
            AsyncContext.Run(() => WriteDriveNameAsync(address, driveName));
        }

        /// <summary>
        /// Ble enabled drives have an program pairing code. Determines whether the drive has a BLE chip
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>True if the drive has ble built in (and a pairing code)</returns>
        public async Task<bool> DoesDriveHaveBleBuiltInAsync(DeviceAddress address, CancellationToken token = default)
        {
            var driveHasBleBuiltIn = false;
            var drive = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // A non-E3 master returns false instead of throwing. ChangeBlePairingCodeAsync throws
            // for the same case.
            if (drive is Gen2DriveE3 e3Drive)
            {
                driveHasBleBuiltIn = await e3Drive.DoesDriveHaveBleBuiltIn(address.SlaveId, token).ConfigureAwait(false);
            }

            return driveHasBleBuiltIn;
        }

        /// <summary>
        /// Ble enabled drives have an program pairing code. Determines whether the drive has a BLE chip
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>True if the drive has ble built in (and a pairing code)</returns>
        public bool DoesDriveHaveBleBuiltIn(DeviceAddress address)
        {
           return AsyncContext.Run(() => DoesDriveHaveBleBuiltInAsync(address));
        }
        
        /// <summary>
        /// Writes to the BLE pairing code of the drive (this drive must be ble enabled)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="pairingCode">Code to set the pairing code</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task ChangeBlePairingCodeAsync(DeviceAddress address, int pairingCode, CancellationToken token = default)
        {
            var drive = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // Only E3 masters can change the pairing code. Every other master type throws
            // NotSupportedException before any write.
            if (drive is Gen2DriveE3 e3Drive)
            {
                // Pairing-code range rules, if any, are left to the E3 master.
                await e3Drive.ChangePairingCode(address.SlaveId, pairingCode, token).ConfigureAwait(false);
            }
            else
                throw new NotSupportedException("Drive does not support this function");
        }

        /// <summary>
        /// Writes to the BLE pairing code of the drive (this drive must be ble enabled)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="pairingCode">Code to set the pairing code</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void ChangeBlePairingCode(DeviceAddress address, int pairingCode)
        {
            AsyncContext.Run(() => ChangeBlePairingCodeAsync(address, pairingCode));
        }

        /// <summary>
        /// Saves the current values in the drive into the ODUser
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task SaveUserDefaultsInDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Overwrites the ODUser with the current values.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .SaveUserDefaults(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the current values in the drive into the ODUser
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void SaveUserDefaultsInDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => SaveUserDefaultsInDriveAsync(address));
        }

        /// <summary>
        /// Changes the ODUser in the drive to the factory default
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task ClearUserDefaultsInDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Resets the ODUser to factory values but leaves the active parameters alone.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ClearUserDefaults(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the ODUser in the drive to the factory default
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void ClearUserDefaultsInDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => ClearUserDefaultsInDriveAsync(address));
        }

        /// <summary>
        /// For Optidrive Gen 2 only (OD/P2/E2/S1), traverses through the sparse legacy indxes
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="currentParameter">The parameter to traverse</param>
        /// <param name="operation">Desired operation to traverse through the drive parameters</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The next parameter that matches the descending/ascending criteria
        /// or if its not applicable the actual value requested in <paramref name="currentParameter"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<IdlParameterObject> TraverseAsync(DeviceAddress address, IdlParameterObject currentParameter, TraverseOperation operation,
            CancellationToken token = default)
        {
            // Gen2 masters walk the sparse index. Where it does not apply, the requested parameter
            // comes back unchanged.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .Traverse(address.SlaveId, currentParameter, operation, token).ConfigureAwait(false);
        }

        /// <summary>
        /// For Optidrive Gen 2 only (OD/P2/E2/S1), traverses through the sparse legacy indxes
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="currentParameter">The parameter to traverse</param>
        /// <param name="operation">Desired operation to traverse through the drive parameters</param>
        /// <returns>The next parameter that matches the descending/ascending criteria
        /// or if its not applicable the actual value requested in <paramref name="currentParameter"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public IdlParameterObject Traverse(DeviceAddress address, IdlParameterObject currentParameter, TraverseOperation operation)
        {
            return AsyncContext.Run(() => TraverseAsync(address, currentParameter, operation));
        }
        
        /// <summary>
        /// Asks the drive to start its application if it is halted (say after a stop)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task StartDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Start, stop and reset all go through the cached master, so they need a detected
            // drive.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .Start(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the drive to start its application if it is halted (say after a stop)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void StartDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => StartDriveAsync(address));
        }
        
        /// <summary>
        /// Asks the drive to stop its application
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task StopDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .Stop(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the drive to stop its application
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void StopDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => StopDriveAsync(address));
        }
        
        /// <summary>
        /// Asks the drive to reset. If the drive is in programming mode, this function will have
        /// no effect. If the drive is running an application, this function will have no effect.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task ResetDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Per the summary, this has no effect while the drive is in programming mode or
            // running an application.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .Reset(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Asks the drive to reset. If the drive is in programming mode, this function will have
        /// no effect. If the drive is running an application, this function will have no effect.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void ResetDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => ResetDriveAsync(address));
        }

        /// <summary>
        /// Changes the drive to factory default. Does not clear the drive ODUser.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task FactoryDefaultDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Leaves the ODUser untouched, unlike ClearUserDefaultsInDrive.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .FactoryDefault(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the drive to factory default. Does not clear the drive ODUser.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void FactoryDefaultDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => FactoryDefaultDriveAsync(address));
        }
        
        /// <summary>
        /// Changes the drive to the values held in the ODUser.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task UserDefaultDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Loads the ODUser values into the active set.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .UserDefault(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Changes the drive to the values held in the ODUser.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void UserDefaultDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => UserDefaultDriveAsync(address));
        }

        /// <summary>
        /// Sends a speed setpoint to the drive.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="speedReference">Speed reference (fractional Hz e.g. 50.0hz = 500)</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task SetSpeedReferenceAsync(DeviceAddress address, int speedReference, CancellationToken token = default)
        {
            // The value is in tenths of a hertz: 50.0 Hz is sent as 500, and 12.5 Hz as 125.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .WriteSpeedReference(address.SlaveId, speedReference, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a speed setpoint to the drive.
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="speedReference">Speed reference (fractional Hz e.g. 50.0hz = 500)</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void SetSpeedReference(DeviceAddress address, int speedReference)
        {
            AsyncContext.Run(() => SetSpeedReferenceAsync(address, speedReference));
        }

        /// <summary>
        /// Reads the Optidrives Status Words (S1 and S2) and all bitmask objects
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns><see cref="DriveStatusData"/>Optidrive status data (contains derived objects that interpret the status words)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<DriveStatusData> ReadDriveStatusAsync(DeviceAddress address, CancellationToken token = default)
        {
            // The returned object also carries the decoded bitmask views of S1 and S2.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadStatus(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the Optidrives Status Words (S1 and S2) and all bitmask objects
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns><see cref="DriveStatusData"/>Optidrive status data (contains derived objects that interpret the status words)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public DriveStatusData ReadDriveStatus(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadDriveStatusAsync(address));
        }

        /// <summary>
        /// Reads the Optidrives most useful variables for on-going display in a single list
        ///
        /// Includes speed feedback, current etc
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns><see cref="DriveDisplayData"/>Optidrive status data (contains derived objects that interpret the status words)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<DriveDisplayData> ReadDriveDisplayValuesAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Display values are read in one call for periodic refresh.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .DriveDisplayDataValues(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the Optidrives most useful variables for on-going display in a single list
        ///
        /// Includes speed feedback, current etc
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns><see cref="DriveDisplayData"/>Optidrive status data (contains derived objects that interpret the status words)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public DriveDisplayData ReadDriveDisplayValues(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadDriveDisplayValuesAsync(address));
        }

        /// <summary>
        /// Reads the current PLC status, state, size and check sum status
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>Plc parameter information</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2PlcParameterInfo> ReadPlcInformationAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Includes the checksum status, which can be checked before reading or writing a
            // program.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadPlcInformation(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the current PLC status, state, size and check sum status
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>Plc parameter information</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2PlcParameterInfo ReadPlcInformation(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadPlcInformationAsync(address));
        }

        /// <summary>
        /// Erases the plc program in the drive (do not do this if another drive is running a PLC program
        /// based on this one {PLC slaves) (this will put the running drive in error)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task ErasePlcProgramInDriveAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Erasing a program that other drives depend on as PLC slaves puts those drives in
            // error.
            await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ErasePlcProgram(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Erases the plc program in the drive (do not do this if another drive is running a PLC program
        /// based on this one {PLC slaves) (this will put the running drive in error)
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void ErasePlcProgramInDrive(DeviceAddress address)
        {
            AsyncContext.Run(() => ErasePlcProgramInDriveAsync(address));
        }

        /// <summary>
        /// Saves the PLC program to an 'opx' file
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="saveFilePath">Location on disk</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task ReadPlcProgramInDriveAsync(DeviceAddress address, string saveFilePath, IProgress<ProgressModel> progress,
            CancellationToken token = default)
        {
            // The whole program is read before anything is written, so a failed or cancelled read
            // leaves no file.
            var contents = await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadPlcProgramFromDrive(address.SlaveId, progress, token).ConfigureAwait(false);
            // WriteAllBytes creates the file or overwrites an existing one.
            File.WriteAllBytes(saveFilePath, contents);
        }

        /// <summary>
        /// Saves the PLC program to an 'opx' file
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="saveFilePath">Location on disk</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public void ReadPlcProgramInDrive(DeviceAddress address,string saveFilePath,IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(() => ReadPlcProgramInDriveAsync(address,saveFilePath,progress));
        }

        /// <summary>
        /// Saves the PLC program to an 'opx' file
        /// </summary>
        /// <param name="address">Modbus address</param> 
        /// <param name="progress">To keep track of progress</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>A byte array representing the saved memory contents of an opx file</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<byte[]> ReadPlcProgramInDriveAsync(DeviceAddress address,IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // Returns the raw opx bytes instead of saving them, so callers choose the storage.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadPlcProgramFromDrive(address.SlaveId, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Saves the PLC program to an 'opx' file
        /// </summary>
        /// <param name="address">Modbus address</param>   
        /// <param name="progress">To keep track of progress</param> 
        /// <returns>A byte array representing the saved memory contents of an opx file</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public byte[] ReadPlcProgramInDrive(DeviceAddress address, IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(() => ReadPlcProgramInDriveAsync(address,progress));
        }

        /// <summary>
        /// Writes the plc program to the drive from the ladder logic file opx
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="filePath">Location on disk (appended with .opx if not existing)</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task WritePlcProgramInDriveAsync(DeviceAddress address, string filePath, IProgress<ProgressModel> progress,
            CancellationToken token = default)
        {
            var driveMaster = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // The file is parsed by this master's FileHelper before any bus traffic. A bad file
            // fails without touching the drive.
            var file = driveMaster.FileHelper.OpenCompiledPlcProgramGen2(filePath);
            // Token and progress go only to the transfer; the file parse cannot be cancelled.
            await driveMaster.WritePlcProgramToDrive(address.SlaveId, file,progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the plc program to the drive from the ladder logic file opx
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="filePath">Location on disk (appended with .opx if not existing)</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        public void WritePlcProgramInDrive(DeviceAddress address, string filePath,IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(() => WritePlcProgramInDriveAsync(address, filePath, progress));
        }
        
        /// <summary>
        /// Writes the plc program to the drive from the ladder logic file opx
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="fileBytes">The file (not plc program) read using File.ReadAllBytes</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        public async Task WritePlcProgramInDriveAsync(DeviceAddress address, byte[] fileBytes, IProgress<ProgressModel> progress,
            CancellationToken token = default)
        {
            var driveMaster = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // The bytes must be the whole opx file, not just the program section.
            var file = driveMaster.FileHelper.ProcessPlcFileData(fileBytes);
            await driveMaster.WritePlcProgramToDrive(address.SlaveId, file, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Writes the plc program to the drive from the ladder logic file opx
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="fileBytes">The file (not plc program) read using File.ReadAllBytes</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        public void WritePlcProgramInDrive(DeviceAddress address,byte[] fileBytes,IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(() => WritePlcProgramInDriveAsync(address,fileBytes,progress));
        }

        /// <summary>
        /// Reads the user values from the opx file held in the drive
        /// (this does not need to have been saved before via <see cref="WritePlcProgramInDrive(BelsaBex.Communications.DeviceAddress,string,System.IProgress{BelsaBex.Communications.ProgressModel})"/> )
        ///
        /// These can be different in drive (e.g. someone might read from another PLC over some communications).
        ///
        /// Therefore, they can only be read from the drive
        ///
        /// Check the <see cref="Gen2PlcParameterInfo.IsWireLevelBoardAttached"/> to determine if the drive has the hardware
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns><see cref="Gen2PlcParameterInfo"/> Containing user values of the PLC program</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2PlcParameterInfo> ReadPlcUserParameterValuesAsync(DeviceAddress address, CancellationToken token = default)
        {
            // Values come from the drive, because other devices may have changed them since the
            // program was written.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadPlcUserParameterValues(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the user values from the opx file held in the drive
        /// (this does not need to have been saved before via <see cref="WritePlcProgramInDrive(BelsaBex.Communications.DeviceAddress,string,System.IProgress{BelsaBex.Communications.ProgressModel})"/> )
        ///
        /// These can be different in drive (e.g. someone might read from another PLC over some communications).
        ///
        /// Therefore, they can only be read from the drive
        ///
        /// Check the <see cref="Gen2PlcParameterInfo.IsWireLevelBoardAttached"/> to determine if the drive has the hardware
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns><see cref="Gen2PlcParameterInfo"/> Containing user values of the PLC program</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2PlcParameterInfo ReadPlcUserParameterValues(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadPlcUserParameterValuesAsync(address));
        }

        /// <summary>
        /// Reads the PLC file header to check file compatibility
        /// </summary>
        /// <param name="filePath">Location on disk (appended with .opx if not existing)</param>
        /// <returns><see cref="Gen2PlcFileHeader"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2PlcFileHeader ReadPlcFileHeader(string filePath)
        {
            // Offline: a fresh helper is used, with no connection or master needed.
            var fileHelper = new Gen2FileHelper();
            var file = fileHelper.OpenCompiledPlcProgramGen2(filePath);
            // Only the header is returned; the parsed program is discarded.
            return file.Header;
        }
        
        /// <summary>
        /// Reads the PLC file header to check file compatibility
        /// </summary>
        /// <param name="fileBytes">The file (not plc program) read using File.ReadAllBytes</param>
        /// <returns><see cref="Gen2PlcFileHeader"/></returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2PlcFileHeader ReadPlcFileHeader(byte[] fileBytes)
        {
            var fileHelper = new Gen2FileHelper();
            // Same as the path overload but from bytes already in memory.
            var file = fileHelper.ProcessPlcFileData(fileBytes);
            return file.Header;
        }

        /// <summary>
        /// Determines if a scope trigger has occured and data is available
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>True if the trigger has occured and data is available</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<bool> IsScopeTriggerDataAvailableAsync(DeviceAddress address,CancellationToken token = default)
        {
            // Polling this before reading the trigger data avoids reading an untriggered buffer.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .IsScopeTriggerDataAvailable(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Determines if a scope trigger has occured and data is available
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>True if the trigger has occured and data is available</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public bool IsScopeTriggerDataAvailable(DeviceAddress address)
        {
            return AsyncContext.Run(() => IsScopeTriggerDataAvailableAsync(address));
        }

        /// <summary>
        /// Reads the drives most recent data in its memory
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="channel1Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel2Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel3Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel4Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The scope data</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2ScopeData> ReadChannelValuesAsync(DeviceAddress address,byte channel1Index, byte channel2Index,  byte channel3Index,  byte channel4Index,CancellationToken token = default)
        {
            // The four channel indexes must be among those enabled in the scope settings.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadChannelValues(address.SlaveId,channel1Index,channel2Index,channel3Index,channel4Index,token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the drives most recent data in its memory
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="channel1Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel2Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel3Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel4Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <returns>The scope data</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2ScopeData ReadChannelValues(DeviceAddress address,byte channel1Index, byte channel2Index,  byte channel3Index,  byte channel4Index)
        {
            return AsyncContext.Run(() => ReadChannelValuesAsync(address, channel1Index, channel2Index, channel3Index,
                channel4Index));
        }

        /// <summary>
        /// Sets up and waits for a scope trigger
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="settingsForTrigger">Settings for trigger</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>Raw memory data</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<Gen2ScopeData> SetupTriggerInDriveAsync(DeviceAddress address,ScopeSettings settingsForTrigger,CancellationToken token = default)
        {
            // Sets up the trigger and waits for it, so the call lasts until the drive triggers or
            // the token cancels.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .SetupTriggerInDrive(address.SlaveId, settingsForTrigger, token).ConfigureAwait(false);
        }
        
        /// <summary>
        /// Sets up and waits for a scope trigger
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="settingsForTrigger">Settings for trigger</param>
        /// <returns>Raw memory data</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public Gen2ScopeData SetupTriggerInDrive(DeviceAddress address,ScopeSettings settingsForTrigger)
        {
            return AsyncContext.Run(() => SetupTriggerInDriveAsync(address,settingsForTrigger));
        }

        /// <summary>
        /// Reads and processes continuously until all of the scope data has been processed
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="channel1Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel2Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel3Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel4Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>All of the data up to the trigger location</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<GenScopeTriggerData> ReadScopeTriggerDataAsync(DeviceAddress address, byte channel1Index, byte channel2Index,  byte channel3Index, 
            byte channel4Index, IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // Keeps reading until all data up to the trigger point is processed, with progress
            // reported along the way.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadScopeTriggerData(address.SlaveId, channel1Index, channel2Index, channel3Index, channel4Index, progress, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads and processes continuously until all of the scope data has been processed
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="channel1Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel2Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel3Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="channel4Index">One of the enabled parameter indexes (from the scope settings)</param>
        /// <param name="progress">To keep track of progress</param>
        /// <returns>All of the data up to the trigger location</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public GenScopeTriggerData ReadScopeTriggerData(DeviceAddress address,byte channel1Index, byte channel2Index, byte channel3Index, byte channel4Index, IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(() => ReadScopeTriggerDataAsync(address,channel1Index,channel2Index,channel3Index,channel4Index,progress));
        }

        /// <summary>
        /// Reads the drives scope settings from the drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The drive scope settings</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<ScopeSettings> ReadScopeSettingsAsync(DeviceAddress address,CancellationToken token = default)
        {
            // The result supplies the enabled channel indexes for the channel reads.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .ReadScopeSettings(address.SlaveId, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the drives scope settings from the drive
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <returns>The drive scope settings</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public ScopeSettings ReadScopeSettings(DeviceAddress address)
        {
            return AsyncContext.Run(() => ReadScopeSettingsAsync(address));
        }

        /// <summary>
        /// Takes a folder and searches for compatible drive firmware for the drive at a specific address
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="updateMode"><see cref="DriveUpdateMode"/></param>
        /// <param name="folderPath">Folder location for the drive</param>
        /// <param name="progress">To keep track progress</param>
        /// <param name="token">Cancel this method</param>
        /// <returns>The files that are compatible (or not)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public async Task<FirmwareFileInformation[]> CheckFolderForCompatibleFirmwareFilesAsync(DeviceAddress address, DriveUpdateMode updateMode,string folderPath,
            IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // Discovery also replaces the cached master. The lookup that follows therefore returns
            // the master for the freshly detected type, not a stale one.
            var driveTypeInfo = await DiscoverDriveAsync(address, token).ConfigureAwait(false);
            // The discovered drive information is passed on, so compatibility is judged against
            // the current drive.
            return await (await GetMasterForAddressAsync(address, token).ConfigureAwait(false))
                .CheckFolderForCompatibleFirmwareFiles(progress, address.SlaveId, updateMode, folderPath, driveTypeInfo, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Takes a folder and searches for compatible drive firmware for the drive at a specific address
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="updateMode"><see cref="DriveUpdateMode"/></param>
        /// <param name="folderPath">Folder location for the drive</param>
        /// <param name="progress">To keep track progress</param>
        /// <returns>The files that are compatible (or not)</returns>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        public FirmwareFileInformation[] CheckFolderForCompatibleFirmwareFiles(DeviceAddress address, DriveUpdateMode updateMode,string folderPath,
            IProgress<ProgressModel> progress)
        {
            return AsyncContext.Run(()=> CheckFolderForCompatibleFirmwareFilesAsync(address, updateMode, folderPath, progress));
        }

        /// <summary>
        /// Gets a <see cref="FirmwareFileInformation"/> object from the specified filePath
        /// to show information e.g. for prompting upgrade
        /// </summary>
        /// <param name="filePath">Full file path of the firmware file</param>
        /// <returns>File information object</returns>
        /// <exception cref="ArgumentException">Unknown File Type</exception>
        public FirmwareFileInformation GetFileInformation(string filePath)
        {
            // Every file is opened with the same Ots1 key set.
            var fileHelper = new Gen2FileHelper(Gen2RsaKeys.Ots1RsaKeys);
            var file = fileHelper.OpenGen2DriveFirmwareFiles(filePath);
            FirmwareFileType fileType;
            // Only IO-stage and power-stage files are accepted; any other content throws
            // ArgumentException.
            switch (file)
            {
                case IoFileContents ioFileContents:
                    fileType = FirmwareFileType.IoStage;
                    break;
                case PowerFileContents powerFileContents:
                    fileType = FirmwareFileType.PowerStage;
                    break;
                default:
                    throw new ArgumentException("Unknown file type", nameof(filePath));
            }

            // The version comes from the file, not from a drive; no connection is needed.
            return new FirmwareFileInformation(filePath, file.FileNewVersion.AsVersion(),
                fileType, file?.CheckSum);
        }

        /// <summary>
        /// Upgrades the firmware of the drive at the specified address using the given
        /// io and power stage firmware files
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="updateMode"><see cref="DriveUpdateMode"/></param>
        /// <param name="ioFirmwareFilePath">Full file path of the io firmware file</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="keepCurrentSettings">True to save the ODUser and retain</param>
        /// <param name="powerStageFilePath">Full file path of the power firmware file</param>
        /// <param name="token">Cancel this method</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public async Task UpgradeDriveFirmwareAsync(DeviceAddress address, DriveUpdateMode updateMode,string? ioFirmwareFilePath,
            string? powerStageFilePath,bool keepCurrentSettings,IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            //Determine the generation to see if its in programming mode
            DriveInformation? driveTypeInfo;
            // A silent drive is not fatal here. Null lets the next step look for a drive sitting
            // in programming mode. GenerationMisMatchException is not caught and still propagates.
            try
            {
                driveTypeInfo = await DiscoverDriveAsync(address, token).ConfigureAwait(false);
            }
            catch (NoResponseException)
            {
                driveTypeInfo = null;
            }

            //Determine if theres a drive in programming mode and if thats the case, omit the generation
            //mismatch
            if (driveTypeInfo == null)
            {
                // This can still be null when no drive is found in programming mode, and the null
                // is passed on to UpdateFirmware unchanged.
                driveTypeInfo = await CheckForDriveInProgrammingModeAsync(token).ConfigureAwait(false);
            }

            // After a successful discovery the master is already cached, so this is a cache hit.
            // Otherwise it runs full type detection.
            var master = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // Re-adding is harmless because AddToConnections overwrites the existing entry.
            AddToConnections(address.SlaveId,master);
            await master.UpdateFirmware(progress,address.SlaveId, updateMode, ioFirmwareFilePath, powerStageFilePath, keepCurrentSettings,
                driveTypeInfo,token).ConfigureAwait(false);
        }

        /// <summary>
        /// Upgrades the firmware of the drive at the specified address using the given
        /// io and power stage firmware files
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="updateMode"><see cref="DriveUpdateMode"/></param>
        /// <param name="ioFirmwareFilePath">Full file path of the io firmware file</param>
        /// <param name="progress">To keep track of progress</param>
        /// <param name="powerStageFilePath">Full file path of the power firmware file</param>
        /// <param name="keepCurrentSettings"></param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public void UpgradeDriveFirmware(DeviceAddress address, DriveUpdateMode updateMode, string? ioFirmwareFilePath,
            string? powerStageFilePath, bool keepCurrentSettings, IProgress<ProgressModel> progress)
        {
            // Blocking wrapper. The drive may be found in programming mode rather than through
            // discovery.
            AsyncContext.Run(() => UpgradeDriveFirmwareAsync(address, updateMode, ioFirmwareFilePath, powerStageFilePath, keepCurrentSettings, progress));
        }

        /// <summary>
        /// Update the BLE firmware on an e3
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="bleChipFirmwareFilePath">Location of the BLE chip</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public async Task UpdateBleChipFirmwareAsync(DeviceAddress address,string bleChipFirmwareFilePath,
            IProgress<ProgressModel> progress,CancellationToken token = default)
        {
            // For a non-E3 drive, NotSupportedException is thrown inside this try. Only
            // NoResponseException is caught, so that exception still reaches the caller.
            try
            {
                // Detection runs here, so a drive that does not answer normally drops into the
                // bootloader path.
                var drive = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
                if (drive is Gen2DriveE3 e3Drive)
                {
                    // Returns at once so the NotSupportedException below is never reached for E3
                    // masters.
                    await e3Drive.UpdateBleChipFirmwareAsync(progress, address.SlaveId, bleChipFirmwareFilePath, token).ConfigureAwait(false);
                    return;
                }
                throw new NotSupportedException("Drive does not support this function");
            }
            catch (NoResponseException)
            {
                // try and access bootloader (Only works in programming mode)
                var e3Manager = new Gen2DriveE3(CommsConnection);
                // The fallback builds an E3 master directly with no detection, so it is tried on a
                // drive that never answered. A failure here propagates to the caller.
                await e3Manager.UpdateBleChipFirmwareAsync(progress, address.SlaveId, bleChipFirmwareFilePath, token).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Update the BLE firmware on an e3
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="bleChipFirmwareFilePath">Location of the BLE chip</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public void UpdateBleChipFirmware(DeviceAddress address, string bleChipFirmwareFilePath, IProgress<ProgressModel> progress)
        {
            AsyncContext.Run(() => UpdateBleChipFirmwareAsync(address, bleChipFirmwareFilePath, progress));
        }

        /// <summary>
        /// Enters bootloader and updates the 24F Pic 18 LCD of the Compact P2. Drive is in programming mode again on return.
        /// Drive is unusable unless powered down
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="displayFirmwareFilePath">Location of the firmware</param>
        /// <param name="displayTypeToUpgrade">Display type on the drive</param>
        /// <param name="token">Cancel this method</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public async Task UpdateDisplayAsync(DeviceAddress address, string displayFirmwareFilePath, Gen2DisplayType displayTypeToUpgrade, IProgress<ProgressModel> progress,
            CancellationToken token = default)
        {
            var drive = await GetMasterForAddressAsync(address, token).ConfigureAwait(false);
            // Gen2DriveP2 also serves Eco drives, because GetMasterFromType maps Eco to it. Other
            // masters get NotSupportedException.
            if (drive is Gen2DriveP2 p2Drive)
            {
                // Per the summary, the drive is back in programming mode afterwards and needs a
                // power cycle.
                await p2Drive.UpdateDisplay(address.SlaveId,displayTypeToUpgrade, progress, displayFirmwareFilePath, token).ConfigureAwait(false);
            }
            else
                throw new NotSupportedException("Drive does not support this function");
        }
      
        /// <summary>
        /// Enters bootloader and updates the 24F Pic 18 LCD of the Compact P2. Drive is in programming mode again on return.
        /// Drive is unusable unless powered down
        /// </summary>
        /// <param name="address">Modbus address</param>
        /// <param name="displayFirmwareFilePath">Location of the firmware</param>
        /// <param name="displayTypeToUpgrade">Display type on the drive</param>
        /// <param name="progress">To keep track of progress</param>
        /// <exception cref="NoResponseException">No response</exception>
        /// <exception cref="GenerationMisMatchException">When the drive at the address is
        /// not the same as the drive manage which is being used to communicate</exception>
        /// <exception cref="ArgumentExceededException">One of the drive values exceeded the limits</exception>
        /// <exception cref="InvalidOperationException"></exception>
        /// <exception cref="Exception">A number of exceptions depending on the error</exception>
        public void UpdateDisplay(DeviceAddress address, string displayFirmwareFilePath, Gen2DisplayType displayTypeToUpgrade, IProgress<ProgressModel> progress)
        {
            // Blocking wrapper; non-P2 masters still get NotSupportedException.
            AsyncContext.Run(() => UpdateDisplayAsync(address, displayFirmwareFilePath, displayTypeToUpgrade, progress));
        }
    }
}

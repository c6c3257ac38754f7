/*
 * Searches links for drives, networks for Ethernet modules and Bluetooth LE for devices, reporting
 * each find through an event as it comes. A drive search opens one link, reads which drive
 * generations it carries, caps the address range to match, then asks address after address, trying
 * the generation 1/2 protocol before the generation 3 one. A drive that answers is looked up in
 * the definition repository by id code and version. With a definition it becomes a drive object on
 * a new link of its own; without one an unsupported-drive event is raised and the search goes on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Logging;
using BelsaBex.Ots.Enums;
using BelsaBex.Ots.Services;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;
using Microsoft.Extensions.Logging;

namespace BelsaBex.Ots.Devices.Services
{
    /// <summary>
    /// Finds drives by asking each address of a link: first as a generation 1/2 drive, then as a
    /// generation 3 drive, as far as the link carries them. A drive found is made with its
    /// definition and rating and keeps its own link; it is still offline.
    /// </summary>
    public class DiscoveryService : IDiscoveryService
    {
        #region Fields
        /// <summary>
        /// Logs only the failure to open a link.
        /// </summary>
        private static readonly ILogger Log = LogFactoryManager.CreateLogger<DiscoveryService>();
        /// <summary>
        /// Source of drive definitions and ratings; it is also handed to each Ethernet module made.
        /// </summary>
        private readonly IDriveDefinitionRepro _repro;
        private readonly IParameterFavouritesService _favourites;
        /// <summary>
        /// Each drive or Ethernet module found gets a new service of its own from this factory,
        /// made with the argument true.
        /// </summary>
        private readonly ILuaServiceFactory _luaFactory;
        #endregion

        #region Events
        public event EventHandler<DriveDiscoveredEventArgs> DriveDiscovered;
        public event EventHandler<UnSupportedDriveFoundEventArgs> UnSupportedDriveDiscovered;
        public event EventHandler<ConnectionErrorEventArgs> ConnectionError;
        public event EventHandler<EthernetModuleDiscoveredEventArgs> EthernetDeviceDiscovered;
        /// <summary>
        /// Forwarded from the discoverer used by DiscoverBleDeviceAsync, with this service as
        /// sender.
        /// </summary>
        public event EventHandler<BleDeviceDiscoveredEventArgs> BleDeviceDiscovered;
        #endregion

        #region Constructor
        public DiscoveryService(IDriveDefinitionRepro repro, IParameterFavouritesService favourites, ILuaServiceFactory luaFactory)
        {
            _repro = repro;
            _favourites = favourites;
            _luaFactory = luaFactory;
        }
        #endregion

        /// <summary>
        /// The highest address a USB socket's drive is looked for at.
        /// </summary>
        public static int MaxUsbAddress { get; set; } = 63;

        #region Drives
        /// <summary>
        /// Searches each distinct link in turn for every drive from address 1 up to maxAddress, or
        /// up to the link's own limit if that is lower. Results come only through DriveDiscovered.
        /// A link that cannot be opened or is lost is reported through ConnectionError, and the
        /// next link is still searched.
        /// </summary>
        public async Task DiscoverDrivesAsync(CancellationToken token, IEnumerable<ConnectionAddress> addresses, int maxAddress)
        {
            // Distinct keeps a link that is listed twice from being searched twice.
            foreach (var address in addresses.Distinct().ToList())
            {
                await SearchLinkAsync(token, address, 1, maxAddress, false).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Asks only the one address, since first and last are both driveAddress. The result is
        /// null when the drive does not answer or has no definition. It is also null when the
        /// address lies above the link's limit, because last then falls below first and the loop
        /// never runs.
        /// </summary>
        public async Task<IDrive> GetDriveAsync(CancellationToken token, ConnectionAddress address, int driveAddress)
        {
            return (await SearchLinkAsync(token, address, driveAddress, driveAddress, true).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Takes the lowest address from 1 to MaxUsbAddress where a supported drive answers; null
        /// if none does.
        /// </summary>
        public async Task<IDrive> GetDriveUsbAsync(CancellationToken token, ConnectionAddress address)
        {
            return (await SearchLinkAsync(token, address, 1, MaxUsbAddress, true).ConfigureAwait(false)).FirstOrDefault();
        }

        /// <summary>
        /// Asks each address from first to last, none above the highest that the link's drive
        /// generations allow; stops at the first drive when told to.
        /// </summary>
        private async Task<List<IDrive>> SearchLinkAsync(CancellationToken token, ConnectionAddress address, int first, int last, bool firstOnly)
        {
            var found = new List<IDrive>();
            // This link serves the search only and is stopped in the finally block; each drive
            // found gets its own link from Connect.
            var connection = new CommsConnection(new ConnectionSettings { Address = address });
            Generation generations;
            try
            {
                // The link is opened here, so any failure at this point ends the search of this
                // link with an empty list.
                generations = await connection.GetConnectionSupportedGenerations().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                Log.LogWarning(ex, "Cannot open {Address}", address.FriendlyName);
                ConnectionError?.Invoke(this, new ConnectionErrorEventArgs(address, ex));
                return found;
            }

            // Caps the last address at the generation 3 limit when the link carries generation 3
            // drives, and at the generation 1/2 limit otherwise.
            last = Math.Min(last, generations.HasFlag(Generation.Three) ? OptidriveManager.MaxDriveAddress : LegacyOptidriveManager.MaxDriveAddress);
            try
            {
                // Cancellation is checked before each address, so a cancelled search ends without
                // throwing and returns the drives found so far.
                for (var slave = first; slave <= last && !token.IsCancellationRequested; slave++)
                {
                    var drive = await FindDriveAsync(connection, generations, DeviceAddress.AddressDrive((byte)slave), token).ConfigureAwait(false);
                    // Null covers no answer, an unsupported drive and no matching generation; the
                    // search moves on to the next address.
                    if (drive == null)
                    {
                        continue;
                    }
                    found.Add(drive);
                    DriveDiscovered?.Invoke(this, new DriveDiscoveredEventArgs(drive));
                    if (firstOnly)
                    {
                        break;
                    }
                }
            }
            catch (LostConnectionException ex)
            {
                // A lost link ends the loop, and the drives already found are still returned. Any
                // other exception leaves this method once the link has been stopped.
                ConnectionError?.Invoke(this, new ConnectionErrorEventArgs(address, ex));
            }
            finally
            {
                // Stops only the search link; the drives found keep the links that Connect gave
                // them.
                await connection.Stop(false).ConfigureAwait(false);
            }
            return found;
        }

        private async Task<IDrive> FindDriveAsync(CommsConnection connection, Generation generations, DeviceAddress slave, CancellationToken token)
        {
            // Generation 1/2 is tried first, and only when the address is within its limit. On a
            // mixed link, a higher address goes straight to generation 3.
            if ((generations.HasFlag(Generation.Two) || generations.HasFlag(Generation.One)) && slave.SlaveId <= LegacyOptidriveManager.MaxDriveAddress)
            {
                try
                {
                    // No response or a generation mismatch falls through to the generation 3
                    // check; any other exception leaves this method.
                    var info = await new LegacyOptidriveManager(connection).DiscoverDriveAsync(slave, token).ConfigureAwait(false);
                    // Once a drive answers here, its result is final: an unsupported generation
                    // 1/2 drive gives null, with no generation 3 attempt.
                    return CreateLegacy(connection, slave, info);
                }
                catch (Exception ex) when (ex is NoResponseException or GenerationMisMatchException)
                {
                }
            }
            if (generations.HasFlag(Generation.Three))
            {
                var manager = new OptidriveManager(connection);
                try
                {
                    // A ping with no answer, or with the wrong generation, means there is no drive
                    // at this address.
                    await manager.PingAsync(slave, token).ConfigureAwait(false);
                }
                catch (Exception ex) when (ex is NoResponseException or GenerationMisMatchException)
                {
                    return null;
                }
                // Failures while reading the model info are not caught here.
                return CreateGen3(connection, slave, await manager.ReadDriveModelInfoAsync(slave).ConfigureAwait(false));
            }
            return null;
        }

        private IDrive CreateLegacy(CommsConnection connection, DeviceAddress slave, DriveInformation info)
        {
            // The definition is chosen by the drive's id code and its IO firmware version.
            var definition = _repro.GetDefinition((ushort)info.IdCode, new IdlVersion(info.IoFirmwareVersion));
            if (definition == null)
            {
                // The event carries the link's address, not the drive's. Returning null lets the
                // search go on to the next address.
                UnSupportedDriveDiscovered?.Invoke(this, new UnSupportedDriveFoundEventArgs(connection.Settings.Address));
                return null;
            }

            // The last argument is 1 for a Plus drive and 2 for any other; both the rating and the
            // type name come from the rating code.
            var drive = new OptiDriveLegacy(definition, _repro.GetRating(definition, (ushort)info.RatingCode),
                DriveFactory.GetDriveTypeName(definition, (ushort)info.RatingCode), _luaFactory.GetNewService(true), _favourites, DriveSource.Online,
                info.DriveType is OptiDriveType.Plus ? 1 : 2)
            {
                // A null name or serial number read from the drive becomes an empty string.
                Name = info.DriveName ?? string.Empty,
                SerialNumber = info.SerialNumber ?? string.Empty,
                IoVersion = new IdlVersionXml(new IdlVersion(info.IoFirmwareVersion)),
                PowerVersion = new IdlVersionXml(new IdlVersion(info.PsFirmwareVersion)),
                Address = slave.SlaveId,
                DeviceAddress = slave
            };
            return Connect(drive, connection);
        }

        private IDrive CreateGen3(CommsConnection connection, DeviceAddress slave, ModelInfo info)
        {
            // Generation 3 drives are matched by id code and database version instead of by IO
            // firmware.
            var definition = _repro.GetDefinition(info.IdCode, new IdlVersion(info.DatabaseVersion, string.Empty));
            if (definition == null)
            {
                UnSupportedDriveDiscovered?.Invoke(this, new UnSupportedDriveFoundEventArgs(connection.Settings.Address));
                return null;
            }

            // The serial number arrives as a number and is kept as its text.
            var drive = new OptiDrive(definition, _repro.GetRating(definition, info.RatingCode), DriveFactory.GetDriveTypeName(definition, info.RatingCode),
                _luaFactory.GetNewService(true), _favourites, DriveSource.Online)
            {
                SerialNumber = info.SerialNumber.ToString(),
                IoVersion = new IdlVersionXml(new IdlVersion(info.IoVersion, string.Empty)),
                PowerVersion = new IdlVersionXml(new IdlVersion(info.PsVersion, string.Empty)),
                DrivesActualDatabaseVersion = new IdlVersionXml(new IdlVersion(info.DatabaseVersion, string.Empty)),
                Address = slave.SlaveId,
                DeviceAddress = slave
            };
            return Connect(drive, connection);
        }

        /// <summary>
        /// The drive gets a link of its own with the settings of the one it was found on.
        /// </summary>
        private static IDrive Connect(DriveBase drive, CommsConnection connection)
        {
            // Only the address is copied into the new settings.
            drive.UpdateComms(new CommsConnection(new ConnectionSettings { Address = connection.Settings.Address }));
            return drive;
        }
        #endregion

        #region Ethernet and BLE
        public async Task DiscoverEthernetDeviceAsync(CancellationToken token, IEnumerable<string> localEndPoints)
        {
            // Each local address is searched in turn with a new discoverer. Modules are reported
            // one by one through EthernetDeviceDiscovered, and nothing is returned.
            foreach (var localIp in localEndPoints.ToList())
            {
                foreach (var info in await new CommsDeviceDiscoverer().SearchForEthernetDevices(localIp, token).ConfigureAwait(false))
                {
                    EthernetDeviceDiscovered?.Invoke(this, new EthernetModuleDiscoveredEventArgs(new EthernetModule(info, localIp, _repro, _luaFactory.GetNewService(true))));
                }
            }
        }

        public async Task<EthernetModule> GetEthernetDeviceInfoAsync(CancellationToken token, string clientIp, string moduleIp)
        {
            // The search is narrowed to moduleIp. The first answer is used, and the result is null
            // when there is none.
            var info = (await new CommsDeviceDiscoverer().SearchForEthernetDevices(clientIp, token, moduleIp).ConfigureAwait(false)).FirstOrDefault();
            return info == null ? null : new EthernetModule(info, clientIp, _repro, _luaFactory.GetNewService(true));
        }

        public async Task DiscoverBleDeviceAsync(TimeSpan timeout)
        {
            var discoverer = new CommsDeviceDiscoverer();
            discoverer.BleDeviceDiscovered += Discoverer_BleDeviceDiscovered;
            try
            {
                // The timeout is passed in whole milliseconds, so 1.5 s becomes 1500.
                await discoverer.SearchForBleDevicesAsync((int)timeout.TotalMilliseconds).ConfigureAwait(false);
            }
            finally
            {
                // Detached in finally, so the discoverer stops forwarding to this service even
                // when the search throws.
                discoverer.BleDeviceDiscovered -= Discoverer_BleDeviceDiscovered;
            }
        }

        private void Discoverer_BleDeviceDiscovered(object sender, BleDeviceDiscoveredEventArgs e) => BleDeviceDiscovered?.Invoke(this, e);
        #endregion
    }
}

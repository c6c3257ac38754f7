using System;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Option.Generation_2;
using BelsaBex.UserFiles;
using BelsaBex.UserFiles.OTP;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The link a device is reached over, as the project stores it in its files, and the write lock
    /// an Optistick Smart holds over the drives behind it.
    /// </summary>
    public class DriveConnectionManager
    {
        #region Properties
        public CommsConnection Connection { get; private set; }

        public bool IsCommuncationsSetup => Connection != null;
        #endregion

        #region Methods
        /// <summary>
        /// Takes a new link; the old one is released.
        /// </summary>
        public void UpdateConnection(CommsConnection connection)
        {
            var old = Connection;
            Connection = connection;
            if (old != null && !ReferenceEquals(old, connection))
            {
                _ = old.Stop(false);
            }
        }

        /// <summary>
        /// The link as a parameter or scope file stores it; null without a link.
        /// </summary>
        public FileConnection GetFileConnection()
        {
            if (Connection == null)
            {
                return null;
            }

            var address = Connection.Settings.Address;
            if (address.Type == ConnectionType.Ethernet)
            {
                return new EthernetFileConnection { Type = ConnectionTypeXml.Ethernet, ClientIp = address.ClientIpAddress, PeerIp = address.PeerIpAddress };
            }
            return new SerialPortFileConnection
            {
                Type = address.Type == ConnectionType.Serial ? ConnectionTypeXml.Serial : ConnectionTypeXml.Usb,
                SerialPort = address.SerialPort
            };
        }

        /// <summary>
        /// Sets the link a file names; a file without one leaves the link as it is.
        /// </summary>
        public void UpdateConnectionFromFile(FileConnection fileConnection)
        {
            ConnectionAddress address;
            switch (fileConnection)
            {
                case EthernetFileConnection ethernet:
                    address = new ConnectionAddress(ethernet.ClientIp, ethernet.PeerIp);
                    break;
                case SerialPortFileConnection serial when !string.IsNullOrEmpty(serial.SerialPort):
                    address = new ConnectionAddress(serial.SerialPort, serial.Type == ConnectionTypeXml.Serial ? ConnectionType.Serial : ConnectionType.Usb);
                    break;
                default:
                    return;
            }
            UpdateConnection(new CommsConnection(new ConnectionSettings { Address = address }));
        }

        /// <summary>
        /// Only an Optistick Smart locks the drives behind it; every other link is unlocked.
        /// </summary>
        public async Task<LockedStatus> GetWriteLockedState()
        {
            if (Connection == null || !(Connection.Settings.IsBle || Connection.Settings.IsBleDongle))
            {
                return LockedStatus.Unlocked;
            }

            await Connection.Start().ConfigureAwait(false);
            try
            {
                var status = await new OptistickSmart(Connection).GetOptistickSmartStatus(CancellationToken.None).ConfigureAwait(false);
                return status == OptistickSmartStatus.IsLocked ? LockedStatus.LockedByAnotherUser : LockedStatus.Unlocked;
            }
            finally
            {
                await Connection.Stop(false).ConfigureAwait(false);
            }
        }

        public async Task Unlock()
        {
            if (Connection == null || !(Connection.Settings.IsBle || Connection.Settings.IsBleDongle))
            {
                return;
            }
            await Connection.Start().ConfigureAwait(false);
            try
            {
                await new OptistickSmart(Connection).UnlockAsync(CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                await Connection.Stop(false).ConfigureAwait(false);
            }
        }
        #endregion
    }
}

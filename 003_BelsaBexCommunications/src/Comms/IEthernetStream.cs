namespace BelsaBex.Communications.Comms
{
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using BelsaBex.Communications.Discovery;
    using BelsaBex.Communications.Messages.Modbus;
    using BelsaBex.Communications.Messages.OptibusAscii;
    using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

    /// <summary>
    /// The Ethernet wrapper link to a module: discovery, the session, Optibus and Modbus inside
    /// it, and FTP file transfer.
    /// </summary>
    internal interface IEthernetStream
    {
        /// <summary>
        /// Gets or sets the address of this computer's network card.
        /// </summary>
        string ClientIp { get; set; }

        /// <summary>
        /// Gets or sets the address of the module.
        /// </summary>
        string PeerIp { get; set; }

        /// <summary>
        /// Raised for each module that answers a discovery.
        /// </summary>
        event EventHandler<EthernetDeviceDiscoveredEventArgs> DeviceDiscovered;

        /// <summary>
        /// Raised as an FTP transfer goes on.
        /// </summary>
        event FileTransferProgress TransferProgress;

        Task DiscoverEthernetDevicesAsync(CancellationToken externalToken, string targetIpString = null);
        Task SetupCommunications(CancellationToken token);
        Task<IOptibusMessageReceive> SendAndReceiveOptibus(OptibusMessageAscii optibusMessageToSend, CancellationToken token);
        Task<ModbusMessageReceive> SendAndReceiveModbus(ModbusMessageSend modbusMessage, CancellationToken token);
        Task Disconnect();
        void TransferDataFtp(string userName, string password, Stream fileStream, string filePathOnModule);
    }
}

namespace BelsaBex.Communications
{
    using System.Threading;
    using System.Threading.Tasks;
    using BelsaBex.Communications.Messages.Modbus;
    using BelsaBex.Communications.Messages.OptibusAscii;
    using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

    /// <summary>
    /// A transport that the message queue sends through and receives from.
    /// </summary>
    internal interface IConnection
    {
        /// <summary>
        /// Sends an Optibus ASCII message and waits for its reply.
        /// </summary>
        Task<IOptibusMessageReceive> SendAndReceiveAsync(OptibusMessageAscii messageToSend, CancellationToken token, int timeOut = 0);

        /// <summary>
        /// Sends a Modbus message and waits for its reply.
        /// </summary>
        Task<ModbusMessageReceive> SendAndReceiveAsync(ModbusMessageSend messageToSend, CancellationToken token, int timeOut = 0);
    }
}

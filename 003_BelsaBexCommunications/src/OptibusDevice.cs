using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.Messages.OptibusBinary;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace BelsaBex.Communications
{
    /// <summary>
    /// This is the base for devices reached through a CommsConnection. Subclasses override
    /// UpdateComms to react when the connection is replaced.
    /// </summary>
    public abstract class OptibusDevice
    {
        public CommsConnection? CommsConnection { get; set; }

        protected OptibusDevice(CommsConnection connection)
        {
            // This is a virtual call from the constructor. An override runs before the subclass
            // constructor body, so its fields are not yet set.
            UpdateComms(connection);
        }

        public virtual void UpdateComms(CommsConnection connection)
        {
            CommsConnection = connection;
        }

        private void CheckCommsConnection()
        {
            if (CommsConnection == null)
                throw new ArgumentNullException("CommsConnection", "Connection must be setup");

            // This reads IsActive only to trigger whatever that getter does, such as throwing. The
            // value is thrown away.
            _ = CommsConnection.IsActive;
        }

        /// <summary>
        /// Sends a CommsConnection request
        /// </summary>
        /// <typeparam name="T">The type of response to be expected from the GateWay. This must implement IOptibusMessageReceive</typeparam>
        /// <param name="messageToSend">The sending message</param>
        /// <param name="token">Cancellation Token</param>
        internal async Task<T> SendOptibusMessage<T>(OptibusMessageAscii messageToSend, CancellationToken token) where T : IOptibusMessageReceive
        {
            CheckCommsConnection();
            // Passing CheckCommsConnection guarantees CommsConnection was not null at that moment.
            // A concurrent UpdateComms could still replace it.
            return await CommsConnection!.Request<T>(messageToSend, token).ConfigureAwait(false);
        }

        /// <summary>
        /// Sends a CommsConnection request
        /// </summary>
        /// <param name="messageToSend">The sending message</param>
        /// <param name="token">Cancellation Token</param>
        internal async Task<OptibusBinaryReceive> SendOptibusMessage(OptibusBinarySend messageToSend, CancellationToken token)
        {
            CheckCommsConnection();
            return await CommsConnection!.Request(messageToSend, token).ConfigureAwait(false);
        }
    }
}

/*
 * Base class for every transport: subclasses supply connect, disconnect, generation detection and
 * raw send and receive, while this class routes each request through its own MessageQueue. A
 * request becomes a queue item holding a TaskCompletionSource. The queue completes that item with
 * either a reply or an exception, which RequestAsync rethrows on the caller's side. Binary Optibus
 * messages are wrapped by Fc51OptibusWrapper and sent through the Modbus path. Starting and
 * stopping the queue is also done by enqueueing control messages.
 */
using System;
using System.ComponentModel.Design;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.Modbus.Commands;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Queue;

namespace BelsaBex.Communications
{
    internal abstract class Connection : IConnection
    {

        ModbusFactory _modbusFactory = new();
        protected Connection(ConnectionSettings settings)
        {
            Settings = settings;
            // The queue is given this connection in the constructor, before any item can be
            // enqueued.
            _messageQueue.Connection = this;
        }

        protected ConnectionSettings Settings { get; }

        /// <summary>
        /// Public and settable; CommsConnection.Dispose reads it to decide whether to close the
        /// connection.
        /// </summary>
        public int UsageCount { get; set; }

        public Generation SupportedGeneration { get; protected set; }
        #region Common to All Connection Types
        public bool IsForThis(ConnectionSettings settings)
        {
            return Settings.CheckForCompatibleConnection(settings) == ConnectionSettings.ConnectionMatch.Match;
        }
        #endregion

        public abstract Task<Generation> GetDetectedGenerationAsync();

        public abstract Task Connect();
        public abstract Task Disconnect();

        public abstract Task<IOptibusMessageReceive> SendAndReceiveAsync(OptibusMessageAscii messageToSend, CancellationToken token, int timeOut = 0);
        public abstract Task<ModbusMessageReceive> SendAndReceiveAsync(ModbusMessageSend messageToSend, CancellationToken token, int timeOut = 0);

        #region Async/await - Common to All Connection Types

        /// <summary>
        /// Wraps the binary message for its slave id and sends it through the Modbus RequestAsync,
        /// so it shares that overload's TxId check. A Modbus exception reply becomes
        /// ModbusException, a wrapper reply is unwrapped, and any other reply type raises
        /// UnknownResponseException.
        /// </summary>
        public async Task<OptibusBinaryReceive> RequestAsync(OptibusBinarySend messageToSend, CancellationToken token)
        {
            // Encap, Send and Receive Message separately and use at secondary layer
            var cmdToSend = _modbusFactory.Fc51OptibusWrapper(messageToSend.Address.SlaveId, messageToSend);
            var messageReceived = await RequestAsync(cmdToSend, token).ConfigureAwait(false);

            if (messageReceived is ModbusMessageExceptionResponse errorReceived)
            {
                throw new ModbusException((byte)errorReceived.FunctionCode, errorReceived.ExceptionCode);
            }

            if (messageReceived is Fc51OptibusWrapperReceive optibusMsg)
            {
                return optibusMsg.MessageReceived;
            }

            throw new UnknownResponseException("Unknown DIAG response");
        }
        
        public async Task<IOptibusMessageReceive> RequestAsync(OptibusMessageAscii messageToSend, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<OptibusAsciiQueueResponse>();

            var item = new OptibusAsciiQueueMessage(tcs, messageToSend, token);

            // A false return from Enqueue is reported as InvalidOperationException. The caller's
            // token travels inside the item and is not passed to the await below.
            if (!_messageQueue.Enqueue(item))
                throw new InvalidOperationException("Could not enqueue message");

            // Waits until the queue completes the item; a failure is carried in the response and
            // rethrown here.
            var received = await tcs.Task.ConfigureAwait(false);

            if (received.Exception != null)
                throw received.Exception;

            return received.Msg;
        }

        public async Task<ModbusMessageReceive> RequestAsync(ModbusMessageSend messageToSend, CancellationToken token)
        {
            var tcs = new TaskCompletionSource<ModbusQueueResponse>(token);

            var item = new ModbusQueueMessage(tcs, messageToSend, token);

            if (!_messageQueue.Enqueue(item))
                throw new InvalidOperationException("Could not enqueue message");

            var received = await tcs.Task.ConfigureAwait(false);

            if (received.Exception != null)
                throw received.Exception;

            // A wrapped Optibus reply must carry the same TxId as its request. For example, a
            // request with TxId 7 answered with TxId 6 throws TxIdException.
            if (received.Msg is Fc51OptibusWrapperReceive optibusMsg && messageToSend is Fc51OptibusWrapperSend wrappedMessage)
            {
                if(optibusMsg.MessageReceived.TxId != wrappedMessage.TxId)
                    throw new TxIdException(wrappedMessage.TxId, optibusMsg.MessageReceived.TxId);
            }

            return received.Msg;
        }
        
        readonly MessageQueue _messageQueue = new();

        public QueueState State => _messageQueue.State;
        #endregion
        public void StartQueue()
        {
            // Start and stop are requested by enqueueing control messages rather than by acting on
            // the queue directly, so the queue handles them alongside request items.
            _messageQueue.Enqueue(new QueueStartMessage());
        }

        public void StopQueue()
        {
            _messageQueue.Enqueue(new QueueStopMessage());
        }

        public abstract bool IsActive();

        protected abstract OptibusMessageAscii AddStartFlag(OptibusMessageAscii msgToSend);

        /// <summary>
        /// Detects the generation on first use, while SupportedGeneration is still 0, and keeps the
        /// result. A Gen 1 message is accepted only if the One flag is set, and a Gen 2 message
        /// only if Two is set; any other message type returns false. For example, a detected value
        /// of Two alone rejects a Gen 1 message.
        /// </summary>
        internal async Task<bool> IsGenerationSupportedAsync(OptibusMessageAscii messageToSend)
        {
            if (SupportedGeneration == 0)
            {
                SupportedGeneration = await GetDetectedGenerationAsync();
            }
            var isCompatibleGeneration = true;

            switch (messageToSend)
            {
                case OptibusMessageGen1 when SupportedGeneration.HasFlag(Generation.One):
                case OptibusMessageGen2 when SupportedGeneration.HasFlag(Generation.Two):
                    break;
                default:
                    isCompatibleGeneration = false;
                    break;
            }

            return isCompatibleGeneration;
        }

        /// <summary>
        /// Calls Disconnect without awaiting its task and marks the connection disposed, so later
        /// calls return early.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                Disconnect().ConfigureAwait(false);
                IsDisposed = true;
            }
        }

        public event EventHandler ConnectionLost;
        /// <summary>
        /// Lets subclasses raise ConnectionLost, which CommsConnection re-raises to its own
        /// subscribers.
        /// </summary>
        protected virtual void InvokeConnectionLost()
        {
            ConnectionLost?.Invoke(this, EventArgs.Empty);
        }

        protected bool IsDisposed { get; set; } = false;
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}

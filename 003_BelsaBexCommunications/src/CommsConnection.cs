/*
 * Gives callers one handle on a device link: Start borrows a shared Connection for these settings
 * from ConnectionManager and starts its message queue, and Stop hands the connection back. The
 * three Request overloads send binary Optibus, ASCII Optibus or Modbus messages through that
 * Connection. Each retries failed exchanges up to CommunicationRetries times, and the Optibus
 * overloads turn error replies into typed exceptions through HandleErrorMessageReceived.
 * Lost-connection and Bluetooth status events from the underlying Connection are re-raised with
 * this object as sender. Start must run before any Request, since the requests use Connection
 * without a null check.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.Modbus.Commands;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Queue;

namespace BelsaBex.Communications
{
    public class CommsConnection : IDisposable
    {
        public CommsConnection(ConnectionSettings settings)
        {
            Settings = settings;
        }

        Connection _connection;
        /// <summary>
        /// Setting the property moves the ConnectionLost subscription from the previous connection
        /// to the new one, so only the current connection raises this object's ConnectionLost.
        /// Assigning the same connection again returns early and keeps a single subscription.
        /// </summary>
        internal Connection Connection
        {
            get => _connection;
            private set
            {
                if(value.Equals(_connection))
                    return;

                if (_connection != null)
                {
                    _connection.ConnectionLost -= Connection_ConnectionLost;
                }

                _connection = value;

                if (_connection != null)
                {
                    _connection.ConnectionLost += Connection_ConnectionLost;
                }
            }
        }

        /// <summary>
        /// Reports how many users share the underlying connection, or 0 before Start has run.
        /// </summary>
        public int UsageCount => Connection?.UsageCount ?? 0;

        /// <summary>
        /// Forwards the underlying event with this object as sender and empty arguments.
        /// </summary>
        void Connection_ConnectionLost(object? sender, EventArgs e) => ConnectionLost?.Invoke(this, EventArgs.Empty);

        public event EventHandler? ConnectionLost;

        /// <summary>
        /// Starts the connection and asks it which generations it detected. On any failure it
        /// releases the connection, including a Bluetooth link, before rethrowing.
        /// Generation.Invalid is returned only when Start left no connection.
        /// </summary>
        public async Task<Generation> GetConnectionSupportedGenerations()
        {
            try
            {
                await Start().ConfigureAwait(false);
                if (Connection != null)
                {
                    return await Connection.GetDetectedGenerationAsync().ConfigureAwait(false);
                }
            }
            catch
            {
                await Stop(true).ConfigureAwait(false);
                throw;
            }

            return Generation.Invalid;
        }

        public static double ModbusInterFrameDelay { get; set; } = 1.75;
        /// <summary>
        /// Static, so the value is shared by every instance. With the default of 5, a binary or
        /// ASCII request whose exchanges keep throwing is tried five times before the last
        /// exception is thrown (see Request).
        /// </summary>
        public static byte CommunicationRetries { get; set; } = 5;

        /// <summary>
        /// When true, Optibus error replies are returned to the caller as ordinary messages instead
        /// of being turned into exceptions.
        /// </summary>
        internal static bool AllowErrorMessagePassThrough { get;  set; } = false;

        public ConnectionSettings Settings { get; }

        public bool IsActive => Connection?.IsActive() ?? false;

        private bool IsDisposed { get; set; }
        public static SerialPortInformation[]? AvailableSerialPorts => SerialConnection.AvailableSerialPorts;

        /// <summary>
        /// Disposes only when this object holds a connection that at most one user shares. With two
        /// or more users, or before Start, the call does nothing, so the shared connection stays
        /// open for the others.
        /// </summary>
        public void Dispose()
        {
            var c = Connection;

            if (c == null || c.UsageCount > 1)
                return;

            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Each call fetches the connection again from ConnectionManager. Assigning it through the
        /// property also moves the ConnectionLost subscription, and the queue is then started so
        /// requests can be processed.
        /// </summary>
        public async Task Start()
        {
            Connection = await ConnectionManager.GetConnectionFor(Settings).ConfigureAwait(false);

            if(Connection is BluetoothLowEnergyConnection bleConnection)
                bleConnection.OptistickSmartStatusChanged += BleConnection_OptistickSmartStatusChanged;

            Connection.StartQueue();
        }

        public event EventHandler<OptistickSmartStatusChangedEventArgs>? OptistickSmartStatusChanged;

        /// <summary>
        /// Holds the last status reported over Bluetooth Low Energy; it is updated before
        /// subscribers are notified.
        /// </summary>
        public OptistickSmartStatus OptistickStatus { get; private set; }

        void BleConnection_OptistickSmartStatusChanged(object? sender, OptistickSmartStatusChangedEventArgs e)
        {
            OptistickStatus = e.NewStatus;

            OptistickSmartStatusChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Hands the connection back to ConnectionManager. The Bluetooth status handler is detached
        /// only when disconnectBle is true, so an ordinary stop keeps receiving status changes.
        /// </summary>
        public Task Stop(bool disconnectBle = false)
        {
            if (Connection == null)
                return Task.CompletedTask;

            if(disconnectBle)
            {
                // Unsubscribe from SmartStatus if the user is manually disconnecting
                if (Connection is BluetoothLowEnergyConnection bleConnection)
                    bleConnection.OptistickSmartStatusChanged -= BleConnection_OptistickSmartStatusChanged;
            }

            return ConnectionManager.ReleaseConnection(Connection, disconnectBle);
        }

        /// <summary>
        /// Only a ping that sets RetryOnNoResponse to false gets no retries; every other message
        /// starts with CommunicationRetries. Example with 5: transport failures take the counter
        /// from 5 down to 0, so five attempts run and the fifth exception is thrown after the loop.
        /// With a counter of 0, the first failure is rethrown at once.
        /// </summary>
        internal async Task<OptibusBinaryReceive> Request(OptibusBinarySend msg, CancellationToken token)
        {
            var retryOnNoResponse = msg.Data is not IPing ping|| ping.RetryOnNoResponse;
            var retryCounter = retryOnNoResponse ?CommunicationRetries : 0;
            Exception? eToReturn = null;

            do
            {
                try
                {
                    var messageReceived = await Connection.RequestAsync(msg, token);

                    // An error reply either passes straight through or goes to
                    // HandleErrorMessageReceived. That method throws for most codes; for busy
                    // replies it uses up one retry and returns the exception to throw if retries
                    // run out.
                    if (messageReceived.Data is IOptibusErrorMessage errorMessage)
                    {
                        if (AllowErrorMessagePassThrough)
                        {
                            return messageReceived;
                        }

                        eToReturn = HandleErrorMessageReceived(errorMessage, ref retryCounter);
                    }
                    else
                    {
                        return messageReceived;
                    }
                }
                catch (Gen3ErrorException)
                {
                    // Protocol-level errors are final and are rethrown without retrying.
                    throw;
                }
                catch (ModbusException)
                {
                    throw;
                }
                catch (GenerationMisMatchException)
                {
                    throw;
                }
                catch (LostConnectionException e)
                {
                    // The original exception becomes the inner exception of a new
                    // LostConnectionException with a fixed message.
                    throw new LostConnectionException("Lost connection", e);
                }
                catch (Exception e)
                {
                    //not very nice - do not retry when these happen - just throw

                    if (Connection.State is QueueState.Cancelled or QueueState.Stopped)
                        throw;

                    // Like a stopped or cancelled queue, an exhausted counter ends the loop at
                    // once and keeps the original stack trace.
                    if (retryCounter == 0)
                        throw;

                    retryCounter--;

                    eToReturn = e;
                }
            } while (retryCounter > 0);  

            // Every pass that reaches the end of the loop has set eToReturn, so
            // NoResponseException is only a fallback.
            throw eToReturn ?? throw new NoResponseException();
        }

        /// <summary>
        /// Uses the same retry scheme as the binary overload, with three differences. Messages to
        /// drive address 0x47 never retry. A reply of the wrong type uses up a retry without
        /// recording an error. A transport exception with the counter at 0 is not rethrown at once;
        /// the counter drops to -1, which ends the loop and throws that exception below.
        /// </summary>
        internal async Task<T> Request<T>(OptibusMessageAscii msg, CancellationToken token) where T : IOptibusMessageReceive
        {
            var retryOnNoResponse = msg is not IPing ping || ping.RetryOnNoResponse;
            var retryCounter = retryOnNoResponse ? CommunicationRetries : 0;
            Exception? eToReturn = null;

            if(msg.DriveAddress == 0x47)
            {
                retryCounter = 0;
            }

            do
            {
                try
                {
                    var messageReceived = await Connection.RequestAsync(msg, token);

                    if (messageReceived is IOptibusErrorMessage errorMessage)
                    {
                        // Pass-through applies only when the caller asked for the base
                        // IOptibusMessageReceive type, so the cast to T cannot fail.
                        if (AllowErrorMessagePassThrough && typeof(T) == typeof(IOptibusMessageReceive))
                        {
                            return (T) messageReceived;
                        }

                        eToReturn = HandleErrorMessageReceived(errorMessage, ref retryCounter);
                    }
                    else if (messageReceived is T expectedMsgReceived)
                    {
                        return expectedMsgReceived;
                    }
                    else
                    {
                        retryCounter--;
                    }
                }
                catch (Gen1ErrorException)
                {
                    throw;
                }
                catch (Gen2ErrorException)
                {
                    throw;
                }
                catch (Gen3ErrorException)
                {
                    throw;
                }
                catch (GenerationMisMatchException)
                {
                    throw;
                }
                catch (LostConnectionException e)
                {
                    throw new LostConnectionException("Lost connection", e);
                }
                catch (Exception e)
                {
                    //not very nice - do not retry when these happen - just throw

                    if (Connection.State is QueueState.Cancelled or QueueState.Stopped)
                        throw;

                    retryCounter--;

                    eToReturn = e;
                }

            } while (retryCounter > 0); 

            // If every reply had the wrong type, no exception was recorded and NoResponseException
            // is thrown instead.
            throw eToReturn ?? throw new NoResponseException();
        }
        
        /// <summary>
        /// Decides whether an error reply is worth retrying. Only busy replies, drive busy for Gen
        /// 1 and drive or Optistick busy for Gen 2, consume one retry and return their exception;
        /// every other reply throws here. Example: a Gen 2 busy reply with retryCounter 1 leaves 0,
        /// so the caller's loop ends and throws the returned Gen2ErrorException.
        /// </summary>
        static Exception HandleErrorMessageReceived(IOptibusErrorMessage error, ref int retryCounter)
        {
            Exception? eToReturn;
            if (error is Gen1CmdEErrorReceive gen1Error)
            {
                var eWithError = new Gen1ErrorException(error.ErrorCode);
                eToReturn = eWithError;

                if (gen1Error.Error == OptibusGen1ErrorCode.DriveIsBusy)
                {
                    retryCounter--;
                }
                else
                {
                    throw eWithError;
                }
            }
            else if (error is Gen2CmdFFErrorReceive gen2Error)
            {
                // The Gen 2 exception carries the reported MaximumSpeed along with the error code.
                var eWithError = new Gen2ErrorException(error.ErrorCode, gen2Error.MaximumSpeed);
                eToReturn = eWithError;

                if (gen2Error.Error == OptibusGen2ErrorCode.DriveIsBusy
                    || gen2Error.Error == OptibusGen2ErrorCode.OptistickIsBusy)
                {
                    retryCounter--;
                }
                else if (error.ErrorCode == 0xFC)
                {
                    // Error code 0xFC is reported as a NoResponseException with the same
                    // gateway-timeout message as the Gen 3 case.
                    throw new NoResponseException("Gateway Response Timeout. Gateway did not get response from target");
                }
                else
                {
                    throw eWithError;
                }
            }
            else if (error is CmdFeExceptionReceive gen3Error)
            {
                if (gen3Error.OptibusGen3Error == OptibusGen3ErrorCode.GatewayResponseTimeout)
                {
                    throw new NoResponseException("Gateway Response Timeout. Gateway did not get response from target");
                }
                throw new Gen3ErrorException(gen3Error.OptibusGen3Error);
            }
            else
            {
                throw new UnknownResponseException("Unknown error message received");
            }

            return eToReturn;
        }

        /// <summary>
        /// Modbus retries ignore pings and error replies; only ModbusException ends the loop at
        /// once. With 5 retries, failures count 5 down to 0 over five attempts, and then a
        /// NoResponseException is thrown rather than the last failure. Only a counter set to 0
        /// before the first attempt rethrows the original exception.
        /// </summary>
        internal async Task<ModbusMessageReceive> Request(ModbusMessageSend msg, CancellationToken token)
        {
            byte retryCounter = CommunicationRetries;

            do
            {
                try
                {
                    return await Connection.RequestAsync(msg, token);
                }
                catch (ModbusException)
                {
                    throw;
                }
                catch
                {
                    if (Connection.State is QueueState.Cancelled or QueueState.Stopped)
                        throw;

                    if(retryCounter == 0)
                        throw;

                    retryCounter--;
                }
            } while (retryCounter > 0);

            throw new NoResponseException();
        }

        /// <summary>
        /// Disposes the shared connection and marks this object disposed, so a second call does
        /// nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (IsDisposed)
                return;

            if (disposing)
            {
                Connection?.Dispose();
                IsDisposed = true;
            }
        }
    }
}

/*
 * Drives a serial or Bluetooth Classic port as a Connection, sending Optibus ASCII and Modbus
 * messages through one ISerialStream that both protocol objects share. The constructor configures
 * the port and points both protocols at it, and Connect opens the port and repeats that wiring.
 * Messages can only be sent once the port is open. The Optibus send path checks the message's
 * generation, dispatches by message type and records in ConnectionActive whether a reply came
 * back, which IsActive reports. Generation detection relies on the connection type, the baud rate
 * and an Optibus sync probe.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BelsaBex.Communications.Comms;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Helpers;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.OptibusAscii;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_1;
using BelsaBex.Communications.Messages.OptibusAscii.Generation_2;
using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

namespace BelsaBex.Communications
{
    internal class SerialConnection : Connection
    {
        private readonly ModbusProtocol _modbusProtocol = new ModbusProtocol();
        private readonly OptibusProtocol _optibusProtocol = new OptibusProtocol();
        /// <summary>
        /// Reported by IsActive. It starts true in the constructor, before the port is opened, and
        /// turns false on a null Optibus reply or a failed Optibus send.
        /// </summary>
        private protected bool ConnectionActive;

        /// <summary>
        /// The single port instance given to both protocols below, so they read and write the same
        /// stream.
        /// </summary>
        private ISerialStream _mySerialPort = new SerialPortAdapter();

        public SerialConnection(ConnectionSettings settings)
            : base(settings)
        {
            this.SupportedGeneration = Enums.Generation.One | Enums.Generation.Two | Enums.Generation.Three;
            this.ConnectionActive = true;

            // A BluetoothClassicConnection opens its Bluetooth port address; every other instance
            // uses the serial port address.
            this._mySerialPort.PortName = this is BluetoothClassicConnection
                ? settings.Address.BluetoothPort
                : this.Settings.Address.SerialPort;
            this._mySerialPort.BaudRate = this.Settings.Address.BaudRate;
            // Fixed 8N1 framing, one-second read and write timeouts, ASCII text and a carriage
            // return as line terminator.
            this._mySerialPort.Parity = Parity.None;
            this._mySerialPort.StopBits = StopBits.One;
            this._mySerialPort.DataBits = 8;
            this._mySerialPort.ReadTimeout = 1000;
            this._mySerialPort.WriteTimeout = 1000;
            this._mySerialPort.Encoding = Encoding.ASCII;
            this._mySerialPort.NewLine = "\r";
            this._mySerialPort.IsUsb = settings.IsUsb;

            this._modbusProtocol.UpdateStream(this._mySerialPort);
            this._optibusProtocol.UpdateStream(this._mySerialPort);

            this.ConfigureOptibusProtocol();
        }

        /// <summary>
        /// Selects the Optibus settings for Bluetooth Classic or plain serial; called from the
        /// constructor and again from each Connect.
        /// </summary>
        private void ConfigureOptibusProtocol()
        {
            if (this is BluetoothClassicConnection)
            {
                this._optibusProtocol.ConfigureForBtClassic();
            }
            else
            {
                this._optibusProtocol.ConfigureForSerial();
            }
        }

        /// <summary>
        /// The the connected serial port name (e.g. COM1)
        /// </summary>
        public string ConnectedSerialPortName => this.Settings.Address.SerialPort;

        /// <summary>
        /// Probes the serial port to determine the drive generation
        /// </summary>
        public override async Task<Enums.Generation> GetDetectedGenerationAsync()
        {
            var foundGeneration = Enums.Generation.All;
            try
            {
                // Bluetooth Classic is taken as Generation Two without probing the port.
                if (this is BluetoothClassicConnection) return Enums.Generation.Two;

                // Any baud rate but 115200, for example 9600, classifies the drive as Generation
                // Three without sending anything.
                if (this._mySerialPort.BaudRate != 115200)
                {
                    return Enums.Generation.Three;
                }
                var syncInfo = await this._optibusProtocol.DiscoverExternalSync().ConfigureAwait(false);
                if (syncInfo.IsSyncDetected)
                {
                    // Sync generation 1 gives One, 2 gives Two and any other value gives All. With
                    // no sync detected, or if the probe throws, the method returns All.
                    foundGeneration = syncInfo.SyncGeneration switch
                    {
                        1 => Enums.Generation.One,
                        2 => Enums.Generation.Two,
                        _ => Enums.Generation.All,
                    };
                }
            }
            catch
            {
            }

            return foundGeneration;
        }

        /// <summary>
        /// Opens the serial connection
        /// </summary>
        public sealed override async Task Connect()
        {
            try
            {
                // Opening is skipped when the port is already open, so repeated Connect calls are
                // allowed.
                if (!this._mySerialPort.IsOpen)
                {
                    await this._mySerialPort.Open().ConfigureAwait(false);
                }
            }
            catch (System.IO.FileNotFoundException)
            {
                // Both file-not-found and other I/O errors on open surface as
                // LostConnectionException.
                throw new LostConnectionException();
            }
            catch (System.IO.IOException)
            {
                throw new LostConnectionException();
            }

            this.ConnectionActive = true;

            // Rewires both protocols to the port and reapplies the Optibus configuration after
            // every open, as the constructor did.
            this._modbusProtocol.UpdateStream(this._mySerialPort);
            this._optibusProtocol.UpdateStream(this._mySerialPort);

            this.ConfigureOptibusProtocol();
        }

        /// <summary>
        /// Closes the serial connection
        /// </summary>
        public sealed override Task Disconnect()
        {
            return this._mySerialPort.Close();
        }

        /// <summary>
        /// Writes and reads an Optibus ASCII message on the serial port
        /// </summary>
        /// <param name="timeOut">The timeout in milliseconds to wait for a response</param>
        /// <returns>The message response, null if there was not response</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="InvalidOperationException"/>
        /// <exception cref="LostConnectionException"/>
        public override async Task<IOptibusMessageReceive> SendAndReceiveAsync(OptibusMessageAscii messageToSend, CancellationToken token, int timeOut = 0)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException(nameof(messageToSend));
            }

            // Runs before the try block, so an unsupported generation throws without changing
            // ConnectionActive.
            if (!await this.IsGenerationSupportedAsync(messageToSend))
            {
                throw new DeviceNotSupportedOnCommsLinkException();
            }

            messageToSend = this.AddStartFlag(messageToSend);

            try
            {
                // This exception, like the one for an unknown message type, is caught by the final
                // catch, which sets ConnectionActive to false before rethrowing.
                if (!this._mySerialPort.IsOpen)
                {
                    throw new InvalidOperationException("Serial port not open");
                }

                IOptibusMessageReceive msgResponse;

                // Gen1 and Gen2 send messages need separate SendMessage overloads, so the pattern
                // match selects the typed call.
                switch (messageToSend)
                {
                    case OptibusMessageGen1Send msg:
                        msgResponse = await this._optibusProtocol.SendMessage(msg, timeOut).ConfigureAwait(false);
                        break;
                    case OptibusMessageGen2Send msg2:
                        msgResponse = await this._optibusProtocol.SendMessage(msg2, timeOut).ConfigureAwait(false);
                        break;
                    default:
                        throw new InvalidOperationException("Unsupported message type");
                }

                // A null reply counts as a dead link. IsActive then returns false until a later
                // send gets a reply or Connect runs again.
                this.ConnectionActive = msgResponse != null;

                return msgResponse;
            }
            catch (LostConnectionException)
            {
                // A lost connection also calls InvokeConnectionLost before the exception is
                // rethrown.
                this.ConnectionActive = false;
                this.InvokeConnectionLost();
                throw;
            }
            catch (GenerationMisMatchException)
            {
                // A generation mismatch is rethrown without touching ConnectionActive.
                throw;
            }
            catch
            {
                this.ConnectionActive = false;
                throw;
            }
        }

        /// <summary>
        /// Writes and reads a Modbus message on the serial port
        /// </summary>
        /// <param name="timeOut">The timeout in milliseconds to wait for a response</param>
        /// <returns>The message response, null if there was not response</returns>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="InvalidOperationException"/>
        public override Task<ModbusMessageReceive> SendAndReceiveAsync(ModbusMessageSend messageToSend, CancellationToken token, int timeOut = 0)
        {
            if (messageToSend == null)
            {
                throw new ArgumentNullException(nameof(messageToSend));
            }

            // Unlike the Optibus overload, this path does no generation check and never updates
            // ConnectionActive. Failures from SendMessage reach the caller directly.
            if (!this._mySerialPort.IsOpen)
            {
                throw new InvalidOperationException("Serial port not open");
            }

            return this._modbusProtocol.SendMessage(messageToSend);
        }

        /// <summary>
        /// Provides an indication of whether the connection is established
        /// </summary>
        public override bool IsActive()
        {
            return this.ConnectionActive;
        }

        /// <summary>
        /// Here the message is returned unchanged, so the serial path sends it as given.
        /// </summary>
        protected override OptibusMessageAscii AddStartFlag(OptibusMessageAscii msgToSend)
        {
            return msgToSend;
        }

        /// <summary>
        /// Gets an array of the available serial ports on the device
        /// </summary>
        public static SerialPortInformation[] AvailableSerialPorts => new SerialPortAdapter().GetPortNames();
    }
}

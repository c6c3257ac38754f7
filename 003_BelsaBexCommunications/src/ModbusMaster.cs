using System;
using System.Threading;
using System.Threading.Tasks;
using Nito.AsyncEx;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.Modbus;
using BelsaBex.Communications.Messages.Modbus.Commands;

namespace BelsaBex.Communications
{
    /// <summary>
    /// Manages communication with modbus slave devices
    /// </summary>
    public class ModbusMaster
    {
        /// <summary>
        /// The factory builds each request frame. One instance is shared by every call on this
        /// master.
        /// </summary>
        private readonly ModbusFactory _modbusFactory = new ModbusFactory();

        public ModbusMaster(CommsConnection commsConnection)
        {
            CommsConnection = commsConnection;
        }
        /// <summary>
        /// This leaves CommsConnection null. Every request and Start/Stop throws
        /// InvalidOperationException until UpdateComms or an UpdateComms* method is called.
        /// </summary>
        public ModbusMaster()
        {

        }

        /// <summary>
        /// Configuration for current Connection
        /// </summary>
        public CommsConnection CommsConnection { get; set; }

        public void StopComms()
        {
            // The null check comes first, so a master that was never given a connection fails fast
            // instead of with a NullReferenceException.
            if (CommsConnection == null)
                throw new InvalidOperationException("Connection has not been setup");

            // AsyncContext.Run blocks the caller until Stop finishes. It runs the async work on
            // its own single-threaded context, so calling it from a UI thread waits rather than
            // returning early.
            AsyncContext.Run(() => CommsConnection.Stop(false));
        }

        public void StartComms()
        {
            if (CommsConnection == null)
                throw new InvalidOperationException("Connection has not been setup");

            // This blocks in the same way until the connection has started.
            AsyncContext.Run(() => CommsConnection.Start());
        }

        /// <summary>
        /// Replaces the current connection
        /// </summary>
        /// <param name="connection">Connection to use</param>
        public void UpdateComms(CommsConnection connection)
        {
            // The old connection is replaced without being stopped. Call StopComms first if it is
            // still running.
            CommsConnection = connection;
        }

        /// <summary>
        /// Creates a new connection from the given settings
        /// </summary>
        /// <param name="settings">Settings of the new connection</param>
        public void UpdateCommsSettings(ConnectionSettings settings)
        {
            // The new connection is created but not started, and the previous one is not stopped.
            CommsConnection = new CommsConnection(settings);
        }

        /// <summary>
        /// Creates a new serial connection on the given RS485 port
        /// </summary>
        /// <param name="rs485SerialPort">Serial port name</param>
        /// <param name="baudRate">Baud rate of the serial port</param>
        public void UpdateCommsToRs485(string rs485SerialPort, int baudRate = 115200)
        {
            // Only the address is set here; every other setting keeps its ConnectionSettings
            // default. The baud rate defaults to 115200.
            CommsConnection = new CommsConnection(new ConnectionSettings
            {
                Address = new ConnectionAddress(rs485SerialPort, ConnectionType.Serial, baudRate)
            });
        }

        /// <summary>
        /// Sends a request to read a number of coils
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="startingAddress">Addresss of first coil to be read</param>
        /// <param name="numberOfCoils">Number of coils to read</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>An array of coil values <see cref="bool[]"/></returns>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task<bool[]> ReadCoils(byte slaveAddress, ushort startingAddress, ushort numberOfCoils, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc01ReadCoils(slaveAddress, startingAddress, numberOfCoils);

            // Any reply of another type, including null, is treated as no response. Modbus
            // exception replies are already thrown as ModbusException inside SendModbusMsg.
            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc01ReadCoilsMessageReceive response)
                return response.Coils;

            throw new NoResponseException();
        }

        /// <summary>
        /// Sends a request to read a number of discrete inputs
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="startingAddress">Addresss of first discrete input to be read</param>
        /// <param name="numberOfInputs">Number of discrete inputs to read</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>An array of discrete input values <see cref="bool[]"/></returns>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task<bool[]> ReadDiscreteInputs(byte slaveAddress, ushort startingAddress, ushort numberOfInputs, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc02ReadDiscreteInputs(slaveAddress, startingAddress, numberOfInputs);

            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc02ReadDiscreteInputsMessageReceive response)
                return response.InputStatus;

            throw new NoResponseException();
        }

        /// <summary>
        /// Sends a request to read a given amount of holding registers
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="startingAddress">Addresss of holding register to be read</param>
        /// <param name="numberOfPoints">Number of holding registers to read</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>An array of holding register values <see cref="ushort[]"/></returns>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task<ushort[]> ReadHoldingRegisters(byte slaveAddress, ushort startingAddress, ushort numberOfPoints, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc03ReadHoldingRegisters(slaveAddress, startingAddress, numberOfPoints);

            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc03ReadHoldingRegistersResponse response)
                return response.Values;

            throw new NoResponseException();
        }

        /// <summary>
        /// Sends a request to read a number of input registers
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="startingAddress">Addresss of first register to be read from</param>
        /// <param name="numberOfRegisters">Number of input registers to read</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>An array of input register values <see cref="ushort[]"/></returns>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task<ushort[]> ReadInputRegisters(byte slaveAddress, ushort startingAddress, ushort numberOfRegisters, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc04ReadInputRegister(slaveAddress, startingAddress, numberOfRegisters);

            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc04ReadInputRegisterMessageReceive response)
                return response.Values;

            throw new NoResponseException();
        }

        /// <summary>
        /// Writes a single coil (1 bit)
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="outputAddress">Address of the coil to set</param>
        /// <param name="coilOn">Value to set the coil to, true = on, false = off</param>
        /// <param name="token">Cancellation token</param>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task WriteSingleCoil(byte slaveAddress, ushort outputAddress, bool coilOn, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc05WriteSingleCoil(slaveAddress, outputAddress, coilOn);

            // Only the reply type is checked. The echoed address and value are not compared with
            // what was sent.
            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc05WriteSingleCoilReceive)
                return;

            throw new NoResponseException();
        }

        /// <summary>
        /// Sends a request to write a value to a holding register
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="registerAddress">Address of slave holding register</param>
        /// <param name="registerValue">Value to set the register to</param>
        /// <param name="token">Cancellation token</param>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort registerValue, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc06WriteSingleRegister(slaveAddress, registerAddress, registerValue);

            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc06WriteSingleRegisterReceive)
                return;

            throw new NoResponseException();
        }

        /// <summary>
        /// Sends a request to write values to a number of holding registers
        /// </summary>
        /// <param name="slaveAddress">Address of slave device being addressed</param>
        /// <param name="startingAddress">Addresss of first register to be written to</param>
        /// <param name="values">Array of values to be written <see cref="ushort[]"/></param>
        /// <param name="token">Cancellation token</param>
        /// <exception cref="NoResponseException"> Thrown if the device has not responded</exception>
        public async Task WriteMultipleRegisters(byte slaveAddress, ushort startingAddress, ushort[] values, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc10WriteMultipleRegisters(slaveAddress, startingAddress, values);

            // As with the single writes, a reply of the right type counts as success. The register
            // count in the reply is not checked.
            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc10WriteMultipleRegistersReceive)
                return;

            throw new NoResponseException();
        }

        /// <summary>
        /// Send a request to read device identification
        /// </summary>
        /// <param name="slaveAddress">Address of device being addressed</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>An instance of <see cref="ModbusIdentity"/></returns>
        /// <exception cref="NoResponseException">Thrown when no response is received from device</exception>
        public async Task<ModbusIdentity> ReadDeviceIdentification(byte slaveAddress, CancellationToken token = default)
        {
            var request = _modbusFactory.Fc2B0EReadDeviceIdentification(slaveAddress);

            if (await SendModbusMsg(request, token).ConfigureAwait(false) is Fc2BReadDeviceIdentificationReceive response)
                return response.Identity;

            throw new NoResponseException();
        }

        /// <summary>
        /// Requests a transmit message to be sent via communications connection
        /// </summary>
        /// <param name="msg">Message to send</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>A response message of type <see cref="ModbusMessageReceive"/></returns>
        /// <exception cref="InvalidOperationException">Thrown when connection has not been set up</exception>
        private async Task<ModbusMessageReceive> SendModbusMsg(ModbusMessageSend msg, CancellationToken token)
        {
            if (CommsConnection == null)
                throw new InvalidOperationException("Connection has not been setup");

            var response = await CommsConnection.Request(msg, token).ConfigureAwait(false);

            // A device-side Modbus error arrives as a normal reply, so it is turned into a
            // ModbusException here. The callers then only need to handle a missing or wrong-typed
            // reply.
            if (response is ModbusMessageExceptionResponse exceptionResponse)
                throw new ModbusException((byte)exceptionResponse.FunctionCode, exceptionResponse.ExceptionCode);

            return response;
        }
    }
}

namespace BelsaBex.Communications.Comms
{
    using System;
    using System.Collections.Generic;
    using System.IO.Ports;
    using System.Linq;
    using System.Runtime.Versioning;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.Win32;

    /// <summary>
    /// A serial port of this computer, through System.IO.Ports.
    /// </summary>
    internal sealed class SerialPortAdapter : ISerialStream
    {
        #region Fields

        private readonly SerialPort _port = new();

        #endregion

        #region Properties

        public string PortName { get => _port.PortName; set => _port.PortName = value; }
        public int BaudRate { get => _port.BaudRate; set => _port.BaudRate = value; }
        public Parity Parity { get => _port.Parity; set => _port.Parity = value; }
        public StopBits StopBits { get => _port.StopBits; set => _port.StopBits = value; }
        public int DataBits { get => _port.DataBits; set => _port.DataBits = value; }
        public int ReadTimeout { get => _port.ReadTimeout; set => _port.ReadTimeout = value; }
        public int WriteTimeout { get => _port.WriteTimeout; set => _port.WriteTimeout = value; }
        public Encoding Encoding { get => _port.Encoding; set => _port.Encoding = value; }
        public string NewLine { get => _port.NewLine; set => _port.NewLine = value; }

        /// <inheritdoc/>
        public bool IsUsb { get; set; }

        public bool IsOpen => _port.IsOpen;
        public int BytesToRead => _port.BytesToRead;

        #endregion

        #region Methods

        public Task Open()
        {
            _port.Open();
            return Task.CompletedTask;
        }

        public Task Close()
        {
            // Once the device has gone, the stream keeps the writes that timed out queued for good and
            // SerialPort.Close would wait for them forever; closing the stream first drops them.
            if (_port.IsOpen)
            {
                _port.BaseStream.Dispose();
            }
            _port.Close();
            return Task.CompletedTask;
        }

        public void DiscardInBuffer()
        {
            if (_port.IsOpen)
            {
                _port.DiscardInBuffer();
            }
        }

        public void DiscardOutBuffer()
        {
            if (_port.IsOpen)
            {
                _port.DiscardOutBuffer();
            }
        }

        /// <inheritdoc/>
        /// <exception cref="TimeoutException">No byte came within ReadTimeout.</exception>
        public Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token = default)
            => WithTimeout(ReadTimeout, token, t => _port.BaseStream.ReadAsync(buffer, offset, count, t));

        /// <inheritdoc/>
        /// <exception cref="TimeoutException">The bytes could not be written within WriteTimeout.</exception>
        public Task WriteAsync(byte[] buffer, int offset, int count, CancellationToken token = default)
            => WithTimeout(WriteTimeout, token, async t =>
            {
                await _port.BaseStream.WriteAsync(buffer, offset, count, t).ConfigureAwait(false);
                return count;
            });

        private static async Task<int> WithTimeout(int timeout, CancellationToken token, Func<CancellationToken, Task<int>> operation)
        {
            using var timeoutSource = CancellationTokenSource.CreateLinkedTokenSource(token);
            if (timeout > 0)
            {
                timeoutSource.CancelAfter(timeout);
            }

            try
            {
                return await operation(timeoutSource.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException) when (!token.IsCancellationRequested)
            {
                throw new TimeoutException("The serial port operation has timed out.");
            }
        }

        /// <summary>
        /// Lists the serial ports of this computer; a USB serial port (ttyUSB, ttyACM) is a USB
        /// link and a Bluetooth serial port (rfcomm) an outgoing Bluetooth Classic link. On Windows
        /// a COM port's kind is the bus of the device that owns it (see <see cref="GetWindowsPortTypes"/>).
        /// </summary>
        public SerialPortInformation[] GetPortNames()
        {
            var windowsPortTypes = OperatingSystem.IsWindows() ? GetWindowsPortTypes() : new Dictionary<string, SerialPortType>();
            return SerialPort.GetPortNames().OrderBy(p => p).Select(p => new SerialPortInformation(p, p,
                p.Contains("ttyUSB") || p.Contains("ttyACM") ? SerialPortType.Usb :
                p.Contains("rfcomm") ? SerialPortType.BtClassicOutGoing :
                windowsPortTypes.TryGetValue(p, out var type) ? type :
                SerialPortType.Unknown)).ToArray();
        }

        /// <summary>
        /// The COM ports of devices on the USB and FTDI buses (USB links) and on the Bluetooth bus
        /// (Bluetooth Classic links), by the PortName each device instance keeps under
        /// HKLM\SYSTEM\CurrentControlSet\Enum\&lt;bus&gt;\&lt;device&gt;\&lt;instance&gt;\Device Parameters.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private static Dictionary<string, SerialPortType> GetWindowsPortTypes()
        {
            var types = new Dictionary<string, SerialPortType>(StringComparer.OrdinalIgnoreCase);
            foreach (var (bus, type) in new[] { ("USB", SerialPortType.Usb), ("FTDIBUS", SerialPortType.Usb), ("BTHENUM", SerialPortType.BtClassicOutGoing) })
            {
                using var busKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Enum\" + bus);
                foreach (var device in busKey?.GetSubKeyNames() ?? Array.Empty<string>())
                {
                    using var deviceKey = busKey.OpenSubKey(device);
                    foreach (var instance in deviceKey?.GetSubKeyNames() ?? Array.Empty<string>())
                    {
                        using var parameters = deviceKey.OpenSubKey(instance + @"\Device Parameters");
                        if (parameters?.GetValue("PortName") is string port)
                        {
                            types[port] = type;
                        }
                    }
                }
            }
            return types;
        }

        #endregion
    }
}

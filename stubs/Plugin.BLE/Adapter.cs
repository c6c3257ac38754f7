// Stand-in for Plugin.BLE's adapter: with no Bluetooth radio, a scan finds nothing and a connection fails.
using Plugin.BLE.Abstractions;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions.Exceptions;

namespace Plugin.BLE
{
    /// <summary>
    /// The adapter of a computer that has no Bluetooth radio.
    /// </summary>
    internal sealed class Adapter : IAdapter
    {
        private readonly List<IDevice> _connectedDevices = new();

        public event EventHandler<DeviceEventArgs> DeviceDiscovered { add { } remove { } }
        public event EventHandler ScanTimeoutElapsed { add { } remove { } }
        public event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost { add { } remove { } }

        public bool IsScanning { get; private set; }
        public int ScanTimeout { get; set; } = 10000;
        public ScanMode ScanMode { get; set; }
        public IReadOnlyList<IDevice> ConnectedDevices => _connectedDevices;

        /// <summary>
        /// Ends at once: there is no radio to scan with, so no device is found.
        /// </summary>
        public Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task StopScanningForDevicesAsync()
        {
            IsScanning = false;
            return Task.CompletedTask;
        }

        public Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default)
            => Task.FromException(new DeviceConnectionException("No Bluetooth adapter is present"));

        public Task DisconnectDeviceAsync(IDevice device)
        {
            _connectedDevices.Remove(device);
            return Task.CompletedTask;
        }
    }
}

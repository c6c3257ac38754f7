// Stand-in for Plugin.BLE's contracts (IBluetoothLE, IAdapter, IDevice, IService, ICharacteristic, BluetoothState): the members 003 calls.
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE.Abstractions.Contracts
{
    /// <summary>
    /// State of the computer's Bluetooth radio.
    /// </summary>
    public enum BluetoothState
    {
        Unknown,
        Unavailable,
        Unauthorized,
        TurningOn,
        On,
        TurningOff,
        Off
    }

    /// <summary>
    /// The computer's Bluetooth Low Energy stack.
    /// </summary>
    public interface IBluetoothLE
    {
        event EventHandler<BluetoothStateChangedArgs> StateChanged;
        BluetoothState State { get; }
        bool IsAvailable { get; }
        bool IsOn { get; }
        IAdapter Adapter { get; }
    }

    /// <summary>
    /// The radio: scans for devices and connects to them.
    /// </summary>
    public interface IAdapter
    {
        event EventHandler<DeviceEventArgs> DeviceDiscovered;
        event EventHandler ScanTimeoutElapsed;
        event EventHandler<DeviceErrorEventArgs> DeviceConnectionLost;
        bool IsScanning { get; }
        int ScanTimeout { get; set; }
        ScanMode ScanMode { get; set; }
        IReadOnlyList<IDevice> ConnectedDevices { get; }
        Task StartScanningForDevicesAsync(CancellationToken cancellationToken = default);
        Task StopScanningForDevicesAsync();
        Task ConnectToDeviceAsync(IDevice device, ConnectParameters connectParameters = default, CancellationToken cancellationToken = default);
        Task DisconnectDeviceAsync(IDevice device);
    }

    /// <summary>
    /// A device found by a scan.
    /// </summary>
    public interface IDevice : IDisposable
    {
        Guid Id { get; }
        string Name { get; }
        int Rssi { get; }
        DeviceState State { get; }
        DeviceBondState BondState { get; }
        IReadOnlyList<AdvertisementRecord> AdvertisementRecords { get; }
        Task<bool> UpdateRssiAsync();
        Task<int> RequestMtuAsync(int requestValue);
        Task<IService> GetServiceAsync(Guid id, CancellationToken cancellationToken = default);
    }

    /// <summary>
    /// A GATT service of a device.
    /// </summary>
    public interface IService : IDisposable
    {
        Task<ICharacteristic> GetCharacteristicAsync(Guid id);
    }

    /// <summary>
    /// A GATT characteristic of a service.
    /// </summary>
    public interface ICharacteristic
    {
        event EventHandler<CharacteristicUpdatedEventArgs> ValueUpdated;
        byte[] Value { get; }
        CharacteristicWriteType WriteType { get; set; }
        bool CanWrite { get; }
        bool CanUpdate { get; }
        Task<int> WriteAsync(byte[] data, CancellationToken cancellationToken = default);
        Task StartUpdatesAsync(CancellationToken cancellationToken = default);
        Task StopUpdatesAsync(CancellationToken cancellationToken = default);
    }
}

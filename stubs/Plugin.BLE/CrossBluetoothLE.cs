// Stand-in for Plugin.BLE's CrossBluetoothLE and its Bluetooth manager: a machine with no Bluetooth adapter.
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;

namespace Plugin.BLE
{
    /// <summary>
    /// Entry point to the computer's Bluetooth Low Energy stack.
    /// </summary>
    public static class CrossBluetoothLE
    {
        private static readonly Lazy<IBluetoothLE> Instance = new(() => new BluetoothLE());

        /// <summary>
        /// Gets the Bluetooth manager of this computer.
        /// </summary>
        public static IBluetoothLE Current => Instance.Value;
    }

    /// <summary>
    /// The Bluetooth manager of a computer that has no Bluetooth adapter.
    /// </summary>
    internal sealed class BluetoothLE : IBluetoothLE
    {
        public event EventHandler<BluetoothStateChangedArgs> StateChanged { add { } remove { } }

        public BluetoothState State => BluetoothState.Unavailable;

        public bool IsAvailable => State != BluetoothState.Unavailable;

        public bool IsOn => State == BluetoothState.On;

        public IAdapter Adapter { get; } = new Adapter();
    }
}

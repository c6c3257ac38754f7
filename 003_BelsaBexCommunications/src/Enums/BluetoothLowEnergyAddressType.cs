namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Bluetooth device address types.
    /// </summary>
    public enum BluetoothLowEnergyAddressType
    {
        Public = 0,
        Random = 1,
    }
}

namespace BelsaBex.Communications.Comms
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
        Off,
    }
}

namespace BelsaBex.Communications.Comms
{
    using System;

    /// <summary>
    /// Carries a new signal strength of the connected Bluetooth device.
    /// </summary>
    public class RssiChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the signal strength in dBm.
        /// </summary>
        public int Rssi { get; set; }
    }
}

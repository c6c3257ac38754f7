namespace BelsaBex.Communications.Comms
{
    using System;
    using System.Threading.Tasks;
    using BelsaBex.Communications.Messages.Modbus;
    using BelsaBex.Communications.Messages.OptibusAscii;
    using BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

    /// <summary>
    /// A Bluetooth Low Energy link to one device, through the computer's own radio or a dongle.
    /// </summary>
    internal interface IBluetoothLowEnergy
    {
        /// <summary>
        /// Raised when the device drops the link.
        /// </summary>
        event EventHandler ConnectionLost;

        /// <summary>
        /// Gets or sets the last status byte an Optistick Smart sent.
        /// </summary>
        int OptistickSmartStatus { get; set; }

        /// <summary>
        /// Gets or sets whether OptistickSmartStatus holds a received value.
        /// </summary>
        bool IsOptistickSmartStatusValid { get; set; }

        /// <summary>
        /// Gets the firmware version of the device's Bluetooth chip.
        /// </summary>
        decimal BleChipVersion { get; }

        /// <summary>
        /// Sends an Optibus message; the reply comes with the time it took in milliseconds.
        /// </summary>
        Task<Tuple<IOptibusMessageReceive, long>> SendAndReceiveMessageAsync(OptibusMessageAscii messageToSend);

        /// <summary>
        /// Sends a Modbus message; the reply comes with the time it took in milliseconds.
        /// </summary>
        Task<Tuple<ModbusMessageReceive, long>> SendAndReceiveMessageAsync(ModbusMessageSend msgBytes);
    }
}

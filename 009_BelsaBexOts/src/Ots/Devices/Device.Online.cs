using BelsaBex.Communications;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// The link of a device: its connection manager, and its address on the link.
    /// </summary>
    public abstract partial class Device
    {
        /// <summary>
        /// The device's link; empty until the device is discovered or its link is set.
        /// </summary>
        public DriveConnectionManager ConnectionManager { get; } = new DriveConnectionManager();

        public ConnectionAddress? ConnectionAddress => ConnectionManager.Connection?.Settings.Address;

        public DeviceAddress DeviceAddress { get; set; } = DeviceAddress.AddressDrive(1);
    }
}

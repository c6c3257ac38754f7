using BelsaBex.Communications;

namespace BelsaBex.Ots.Devices
{
    /// <summary>
    /// Where a device is reached: its link and its address on that link.
    /// </summary>
    public partial interface IDevice
    {
        ConnectionAddress? ConnectionAddress { get; }

        DeviceAddress DeviceAddress { get; set; }
    }
}

namespace BelsaBex.Communications.Discovery
{
    /// <summary>
    /// Kinds of device found on a network.
    /// </summary>
    public enum DeviceType
    {
        Drive = 0,
        Option = 1,
        Unknown = 2,
    }
}

namespace BelsaBex.Communications
{
    /// <summary>
    /// Address schemes of an Optibus binary address.
    /// </summary>
    public enum AddressingScheme : byte
    {
        Self = 0,
        Slot = 1,
        OptiFlow = 2,
        IpRouting = 3,
        InternalRoutingData = 4,
    }
}

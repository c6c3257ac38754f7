namespace FieldBus
{
    /// <summary>
    /// Classifies an address as usable, a broadcast address or a reserved one.
    /// </summary>
    public enum ReservedStatus
    {
        Ok,
        BroadCast,
        Reserved,
        /// <summary>
        /// The first octet is 0, an address on "this network" that no host may take.
        /// </summary>
        IsNetwork,
    }
}

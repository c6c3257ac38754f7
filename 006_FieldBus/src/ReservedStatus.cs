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
    }
}

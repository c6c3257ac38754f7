namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Status bits of the primary protocol.
    /// </summary>
    [Flags]
    internal enum PrimaryProtocolStatus : ushort
    {
        None = 0,
        SessionActive = 1,
    }
}

namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Primary protocol of a module's drive data session.
    /// </summary>
    internal enum PrimaryProtocol : byte
    {
        None = 0,
    }
}

namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Secondary protocol of a module's drive data session.
    /// </summary>
    internal enum SecondaryProtocol : byte
    {
        None = 0,
    }
}

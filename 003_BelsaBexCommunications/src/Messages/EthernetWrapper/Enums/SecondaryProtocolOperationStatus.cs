namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Operation status of the secondary protocol (two bits).
    /// </summary>
    internal enum SecondaryProtocolOperationStatus : byte
    {
        Idle = 0,
    }
}

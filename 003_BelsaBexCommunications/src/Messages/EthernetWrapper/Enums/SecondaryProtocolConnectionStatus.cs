namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Connection status of the secondary protocol (two bits).
    /// </summary>
    internal enum SecondaryProtocolConnectionStatus : byte
    {
        NotConnected = 0,
    }
}

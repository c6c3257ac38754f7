namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Sync modes of a drive data session.
    /// </summary>
    internal enum EthernetSync : byte
    {
        DetectSync = 0,
    }
}

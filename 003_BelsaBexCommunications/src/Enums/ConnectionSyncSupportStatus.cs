namespace BelsaBex.Communications.Enums
{
    /// <summary>
    /// Whether and how a serial link is synchronised.
    /// </summary>
    public enum ConnectionSyncSupportStatus
    {
        Unknown,
        ConnectionDoesNotSupportSync,
        NoSync,
        ExternalSync,
        SelfSync,
    }
}

namespace BelsaBex.Communications.Helpers;

/// <summary>
/// Standard Operand to initialise the Discovery Sync.
/// </summary>
/// <remarks>
/// This objects exists so it can be passed around the processes which are involved in front end
/// syncing and mode switching between NR and MO/OFS.
/// The lead up to sending the first Sync frame.
/// Other Operand classes are used for other APIs.
/// </remarks>
internal record DiscoverSyncInfo
{
    /// <summary>
    /// Shared flags passed between the discovery sync steps. A record is used so that copies
    /// compare by value.
    /// </summary>
    public bool IsSyncDetected { get; set; }

    public int SyncGeneration { get; set; }
}

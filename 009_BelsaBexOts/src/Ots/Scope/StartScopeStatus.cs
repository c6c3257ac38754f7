namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// Whether a continuous capture may start.
    /// </summary>
    public enum StartScopeStatus
    {
        Ok,
        /// <summary>
        /// The scope already runs.
        /// </summary>
        AlreadyOnline,
        /// <summary>
        /// The drive is not online.
        /// </summary>
        InvalidOperation
    }
}

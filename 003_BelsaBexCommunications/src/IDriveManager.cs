namespace BelsaBex.Communications
{
    /// <summary>
    /// A drive manager: the entry point to the drives of one generation family on one link.
    /// </summary>
    public interface IDriveManager
    {
        /// <summary>
        /// Gets the link this manager talks through.
        /// </summary>
        CommsConnection CommsConnection { get; }
    }
}

namespace BelsaBex.Communications.Messages
{
    /// <summary>
    /// A message sent to find out whether a device answers.
    /// </summary>
    internal interface IPing
    {
        /// <summary>
        /// Gets whether the message is sent again when no reply comes.
        /// </summary>
        bool RetryOnNoResponse { get; }
    }
}

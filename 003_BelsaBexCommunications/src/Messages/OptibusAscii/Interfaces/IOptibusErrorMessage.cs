namespace BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

/// <summary>
///     Interface used to report the error code returned from Optibus slave.
/// </summary>
internal interface IOptibusErrorMessage
{
    /// <summary>
    ///     If the message was an error response, then this property reveals the error.
    ///     The caller can cast the general error code to a more definitive error that apply to a particular device. 
    /// </summary>
    int ErrorCode { get; }
}

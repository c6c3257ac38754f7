namespace BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

/// <summary>
///     Extended interface from IOptibusMessageSend - has methods that allow it to be passed to
///     the SendMessageWithReply and GetReply methods, which need to know how many bytes to wait for.
/// </summary>
internal interface IGen2IoMessage
{
    /// <summary>
    ///     Used to indicate how many bytes are expected in reply.
    /// </summary>
    int ExpectedReceiveLength();
}

namespace BelsaBex.Communications.Messages.OptibusAscii.Interfaces;

/// <summary>
///     Interface for classes that are to be used to send messages in the specific protocol usually over serial/modbus.
/// </summary>
internal interface IOptibusMessageSend
{
    /// <summary>
    /// The start flag is supplied by the caller and placed at the front of the built frame.
    /// </summary>
    void Build(byte startFlag);
}

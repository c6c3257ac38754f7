namespace BelsaBex.Communications.Messages.OptibusAscii.Interfaces
{
    /// <summary>
    /// A reply that echoes the checksum of the message it answers, so its own checksum is not
    /// checked.
    /// </summary>
    internal interface IResponseWithSendersChecksum
    {
    }
}

namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Message types of the Ethernet wrapper.
    /// </summary>
    internal enum MessageType : byte
    {
        Standard = 0,
        Request = 1,
        RequestRequiresAcknowledgement = 2,
        Response = 3,
        Acknowledgement = 4,
        DataTransfer = 5,
        DataTransferRequiresAcknowledgment = 6,
    }
}

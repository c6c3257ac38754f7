namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// State of the Ethernet message builder after it has taken bytes.
    /// </summary>
    internal enum EthernetBuilderStatus
    {
        NoValidMessage,
        MessageNotFinished,
        OneValidMessage,
        OneValidMessageNeedToDecodeAgain,
        AckError,
    }
}

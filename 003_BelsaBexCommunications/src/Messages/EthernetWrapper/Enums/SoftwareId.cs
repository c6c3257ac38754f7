namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Identifies the software that opens a session.
    /// </summary>
    internal enum SoftwareId : ushort
    {
        IxviVelPro = 1,
    }
}

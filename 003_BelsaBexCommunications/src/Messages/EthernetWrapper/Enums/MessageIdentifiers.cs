/*
 * Gives the 16-bit identifiers of Ethernet wrapper messages.
 */
namespace BelsaBex.Communications.Messages.EthernetWrapper.Enums
{
    /// <summary>
    /// Message identifiers of the Ethernet wrapper.
    /// </summary>
    internal enum MessageIdentifiers : ushort
    {
        Discovery = 1,
        KeepAlive = 2,
        OpenSession = 3,
        Connect = 4,
        Disconnect = 5,
        ExtendedDiscovery = 6,
        /// <summary>
        /// Drive data identifiers start at 257 (0x0101), apart from the low range 1 to 6.
        /// </summary>
        ConfigureDriveDataSession = 257,
        DrivePacketData = 258,
        DriveDataSessionStatus = 259,
        DrivePacketDataModbus = 260,
        /// <summary>
        /// 0xFFFF is the largest ushort value, outside both ranges.
        /// </summary>
        Invalid = 0xFFFF,
    }
}

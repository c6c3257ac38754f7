/*
 * Pairs the raw Optibus message bytes of one received packet with its sequence number.
 */
namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands.DataClasses;

internal readonly struct DriveDataPacket(byte[] optibusMessageBytes, int sequenceNumber)
{
    public readonly byte[] OptibusMessageBytes = optibusMessageBytes;
    public readonly int SequenceNumber = sequenceNumber;
}

using BelsaBex.Communications.Exceptions;
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Provides information about the Optibus module and connected fieldbus/drive (if applicable) to identify
    /// itself on the network
    /// </summary>
    class Cmd0006ExtendedDiscoveryReceive : OptibusEthernetReceive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0006ExtendedDiscoveryReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0006ExtendedDiscoveryReceive(IEnumerable<byte> messageBytes)
                : base(messageBytes)
        {
            if (MessageId != MessageIdentifiers.ExtendedDiscovery)
            {
                throw new NoResponseException();
            }

            if (MessageType != MessageType.Response)
            {
                throw new NoResponseException();
            }
            // The container length is read only to move the reader past it. Unlike discovery, the
            // frame size is not checked against it.
            DataLength();

            // discard constainer length - not needed
            var index = Reader.Position;

            // The body is a count followed by that many length-prefixed objects, kept as raw
            // bytes. Count 2 with lengths 3 and 5 yields a 3-byte array and a 5-byte array; count
            // 0 yields an empty list.
            var numberOfObjects = GetPayloadLength();
            Objects = new List<byte[]>();
            for (var index1 = 0; index1 < numberOfObjects; index1++)
            {
                var objectLength = GetPayloadLength();
                var bytes = Reader.ReadBytes(objectLength);
                Objects.Add(bytes);
            }
        }

        public List<byte[]> Objects { get; }
    }
}

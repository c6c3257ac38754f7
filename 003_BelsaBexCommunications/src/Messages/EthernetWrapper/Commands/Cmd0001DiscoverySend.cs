using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// This message provides about the Optibus module to identify itself on the network
    /// </summary>
    sealed class Cmd0001DiscoverySend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0001DiscoverySend"/> class
        /// </summary>
        /// <param name="ipAddress">The IP address for the reply message to be sent to</param>
        /// <param name="replyPort">The port number for the reply message to be sent to</param>
        public Cmd0001DiscoverySend(string ipAddress, ushort replyPort) : base(0, MessageType.Request, MessageIdentifiers.Discovery)
        {
            // The body is built separately so its size is known before the size field is written.
            // The frame is header, variable-length size, then body, with the port written as two
            // big-endian bytes.
            using var writer = new BigEndianBinaryWriter();
            writer.WriteStringWithVariableLength(ipAddress);
            writer.Write(replyPort);
            var messageBytes = writer.Serialise();
            Writer.WriteVariableLength(messageBytes.Length);
            Writer.Write(messageBytes);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

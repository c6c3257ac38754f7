using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using BelsaBex.Communications.Messages.OptibusBinary;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// This message provides about the Optibus module to identify itself on the network
    /// </summary>
    internal class Cmd0006ExtendedDiscoverySend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0006ExtendedDiscoverySend"/> class
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session</param>
        /// <param name="ipAddress">The IP address for the reply message to be sent to</param>
        /// <param name="replyPort">The port number for the reply message to be sent to</param>
        public Cmd0006ExtendedDiscoverySend(uint sessionHandle, string ipAddress, int replyPort) : base(sessionHandle, MessageType.Request, MessageIdentifiers.ExtendedDiscovery)
        {
            // This overload sends the request inside an open session. The other overload uses
            // handle 0, as plain discovery does.
            SetPayload(ipAddress, replyPort);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0006ExtendedDiscoverySend"/> class
        /// </summary>
        /// <param name="ipAddress">The IP address for the reply message to be sent to</param>
        /// <param name="replyPort">The port number for the reply message to be sent to</param>
        public Cmd0006ExtendedDiscoverySend(string ipAddress, int replyPort) : base(0, MessageType.Request, MessageIdentifiers.ExtendedDiscovery)
        {
            SetPayload(ipAddress, replyPort);
        }

        /// <summary>
        /// Sets the Opitbus Message Payload
        /// </summary>
        /// <param name="ipAddress">The IP address for the message to be sent to</param>
        /// <param name="replyPort">The port number for the message to be sent to</param>
        private void SetPayload(string ipAddress, int replyPort)
        {
            // Body and size prefix are built as in discovery: address string, then port.
            using var writer = new BigEndianBinaryWriter();
            writer.WriteStringWithVariableLength(ipAddress);
            // The port is cut to 16 bits, so values above 65535 wrap; 65537 is sent as 1.
            writer.Write((ushort)replyPort);
            var messageBytes = writer.Serialise();
            Writer.WriteVariableLength(messageBytes.Length);
            Writer.Write(messageBytes);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

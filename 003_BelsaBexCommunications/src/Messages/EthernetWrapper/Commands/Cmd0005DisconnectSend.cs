using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Indicates that the Optibus layer operations (Layer 2 and 3) are being closed.
    /// Once this operating has been performed it is no longer possible to use the Optibus session to exchange
    /// parameters and the Optibus/Drive data exchange session.
    /// </summary>
    sealed class Cmd0005DisconnectSend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0005DisconnectSend"/> class
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle is obtained
        /// from the Optibus Session Opened message.</param>
        public Cmd0005DisconnectSend(uint sessionHandle)
            : base(sessionHandle, MessageType.RequestRequiresAcknowledgement, MessageIdentifiers.Disconnect)
        {
            // Disconnect has no body; the single zero byte is the size field declaring zero
            // payload bytes. The request requires acknowledgement, so the reply is parsed as an
            // AckReceive.
            Writer.WriteByte(0);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// This message is used for keeping the Optibus session alive during periods where no other Optibus messages are
    /// being sent using the Optibus Session. The Keep Alive message must be sent by the side of the Optibus session
    /// that initiated the Open Session command
    /// </summary>
    sealed class Cmd0002KeepAliveSend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0002KeepAliveSend"/> class
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle
        /// is obtained from the Optibus Session Opened message.</param>
        public Cmd0002KeepAliveSend(uint sessionHandle)
            : base(sessionHandle, MessageType.RequestRequiresAcknowledgement, MessageIdentifiers.KeepAlive)
        {
            // Keep-alive has no body; the single zero byte is the size field declaring zero
            // payload bytes. The request requires acknowledgement, so the reply is parsed as an
            // AckReceive.
            Writer.WriteByte(0);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

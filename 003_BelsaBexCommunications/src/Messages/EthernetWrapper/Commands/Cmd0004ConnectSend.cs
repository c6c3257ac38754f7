using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Indicates that an Optibus Open Session message has completed processing and a communications link at Layer 2
    /// (e.g Ethernet) and Layer 3 (e.g. TCP/IP) has been established. No other parameter exchange is allowed at this
    /// point; drive parameters cannot be accessed using Optibus messages in this state.
    /// </summary>
    sealed class Cmd0004ConnectSend : OptibusEthernetSend
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0004ConnectSend"/> class
        /// </summary>
        /// <param name="sessionHandle">The OPTIbus session handle used to identify the session. The handle is obtained
        /// from the Optibus Session Opened message.</param>
        public Cmd0004ConnectSend(uint sessionHandle) : base(sessionHandle, MessageType.RequestRequiresAcknowledgement, MessageIdentifiers.Connect)
        {
            // Connect has no body; the single zero byte is the size field declaring zero payload
            // bytes. The request requires acknowledgement, so the reply is parsed as an
            // AckReceive.
            Writer.WriteByte(0);
            PayLoad.AddRange(Writer.Serialise());
        }
    }
}

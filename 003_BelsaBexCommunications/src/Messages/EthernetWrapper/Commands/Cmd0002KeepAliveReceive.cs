using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// This message is used for keeping the Optibus session alive during periods where no other
    /// Optibus messages are being sent using the Optibus Session. The Keep Alive message must be
    /// sent by the side of the Optibus session that initiated the Open Session command
    /// </summary>
    sealed class Cmd0002KeepAliveReceive : AckReceive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0002KeepAliveReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0002KeepAliveReceive(IEnumerable<byte> messageBytes)
            : base(messageBytes)
        {
        }
    }
}

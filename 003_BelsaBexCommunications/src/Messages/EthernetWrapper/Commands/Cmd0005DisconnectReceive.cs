using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Indicates that the Optibus layer operations (Layer 2 and 3) are being closed.
    /// Once this operating has been performed it is no longer possible to use the Optibus session to exchange
    /// parameters and the Optibus/Drive data exchange session.
    /// </summary>
    sealed class Cmd0005DisconnectReceive : AckReceive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0005DisconnectReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0005DisconnectReceive(IEnumerable<byte> messageBytes)
            : base(messageBytes)
        {
        }
    }
}

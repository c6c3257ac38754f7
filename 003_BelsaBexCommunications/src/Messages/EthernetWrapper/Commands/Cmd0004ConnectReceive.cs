using System.Collections.Generic;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Indicates that an Optibus Open Session message has completed processing and a communications link at Layer 2
    /// (e.g Ethernet) and Layer 3 (e.g. TCP/IP) has been established. No other parameter exchange is allowed at this
    /// point; drive parameters cannot be accessed using Optibus messages in this state.
    /// </summary>
    sealed class Cmd0004ConnectReceive : AckReceive
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0004ConnectReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0004ConnectReceive(IEnumerable<byte> messageBytes)
            : base(messageBytes)
        {
        }
    }
}

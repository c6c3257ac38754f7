using BelsaBex.Communications.Messages.EthernetWrapper.Enums;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// All Acks sent has this format
    /// </summary>
    class AckReceive : OptibusEthernetReceive
    {
        /// <summary>
        /// Status of the command
        /// </summary>
        public AckStatus Status { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AckReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public AckReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
        {
            // Only acknowledgements carry a status word. For any other type, Status keeps its
            // default of zero, which the builder treats as no error.
            if (MessageType != MessageType.Acknowledgement)
            {
                return;
            }

            // Read right after the 15-byte header, as a 16-bit big-endian value.
            Status = Reader.ReadEnumUInt16<AckStatus>();
        }
    }
}

/*
 * Parses the module's session-opened response, reading message timeout, session timeout, session
 * IP text, port and unique identifier in that order after the base header. Unlike discovery, a
 * wrong message id, type or length returns without an exception. Those properties then keep their
 * defaults: zero, null or an empty string.
 */
using BelsaBex.Communications.Messages.EthernetWrapper.Enums;
using System.Net;

namespace BelsaBex.Communications.Messages.EthernetWrapper.Commands
{
    /// <summary>
    /// Session opened message from module
    /// </summary>
    internal sealed class Cmd0003OpenSessionReceive : OptibusEthernetReceive
    {
        public string CurrentUniqueIdentifier { get; set; } = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="Cmd0003OpenSessionReceive"/> class
        /// </summary>
        /// <param name="messageBytes">A byte array containing the message to process</param>
        public Cmd0003OpenSessionReceive(IEnumerable<byte> messageBytes) : base(messageBytes)
        {
            if (MessageId != Enums.MessageIdentifiers.OpenSession)
            {
                return;
            }

            if (MessageType != MessageType.Response)
            {
                return;
            }

            // The length prefix is consumed first, so Position already counts it; the payload must
            // equal header, prefix and body exactly.
            var expectedLength = DataLength() + Reader.Position;

            if (PayLoad.Count != expectedLength)
            {
                return;
            }

            MessageTimeout = Reader.ReadUInt16();
            SessionTimeout = Reader.ReadUInt16();

            // An unparseable address leaves SessionIpAddress null.
            if (IPAddress.TryParse(Reader.ReadStringWithVariableLength(), out var address))
            {
                SessionIpAddress = address;
            }

            Port = Reader.ReadUInt16();
            CurrentUniqueIdentifier = Reader.ReadStringWithVariableLength();
        }

        /// <summary>
        /// Both timeouts are read as unsigned 16-bit values, so they range 0 to 65535.
        /// </summary>
        public int MessageTimeout { get; }
        public int SessionTimeout { get; }
        public IPAddress SessionIpAddress { get; set; }
        public int Port { get; }
    }
}

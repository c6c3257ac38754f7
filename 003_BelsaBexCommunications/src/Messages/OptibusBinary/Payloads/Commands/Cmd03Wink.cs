/*
 * The wink request writes no payload bytes of its own; the reply is one status byte read as a
 * WinkStatus.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd03WinkSend : PayloadSend
    {
        public Cmd03WinkSend() : base(CommandId.Wink) { }
    }

    internal class Cmd03WinkReceived : PayloadReceive
    {
        public Cmd03WinkReceived(byte[] payloadBytes) : base(payloadBytes)
        {
            Status = Reader.ReadEnumByte<WinkStatus>();
        }

        public WinkStatus Status { get; }
    }
}

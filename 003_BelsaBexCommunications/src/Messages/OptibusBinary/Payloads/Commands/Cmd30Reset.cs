/*
 * Sends a reset request and reads back a signed status byte. Zero or positive counts as success;
 * for example, 0xFF reads as -1, which gives IsOk false.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd30ResetSend : PayloadSend
    {
        public Cmd30ResetSend(ResetRequest request) : base(CommandId.Reset) 
        { 
            Writer.WriteEnum(request);
        }
    }

    internal class Cmd30ResetReceive : PayloadReceive
    {
        public bool IsOk { get; }
        public int Status { get; }

        public Cmd30ResetReceive(byte[] payloadBytes) : base(payloadBytes) 
        { 
            Status = Reader.ReadSByte();
            IsOk = Status >= 0;
        }
    }
}

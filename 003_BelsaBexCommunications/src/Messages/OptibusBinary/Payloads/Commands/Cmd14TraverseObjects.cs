/*
 * Walks the device's object tree one step at a time. The request writes the starting identifier's
 * Id, the traverse mode, the option and then the full identifier. By default it asks for the next
 * parameter and continues. The reply gives a status and, only when the status is Ok, the
 * identifier that was reached.
 */
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd14TraverseObjectsSend : PayloadSend
    {
        public Cmd14TraverseObjectsSend(ObjectIdentifier id, TraverseMode mode = TraverseMode.NextParameter, TraverseOption option = TraverseOption.Continue) : base(CommandId.TraverseObjects) 
        {
            Writer.WriteEnum(id.Id);
            Writer.WriteEnum(mode);
            Writer.WriteEnum(option);
            id.Serialise(Writer);
        }
    }

    internal class Cmd14TraverseObjectsReceive : PayloadReceive
    {
        public ValueStatus Status { get; }
        public ObjectIdentifier? ObjectIdentifier { get; }

        public Cmd14TraverseObjectsReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            Status = (ValueStatus)Reader.ReadByte();
            
            if(Status == ValueStatus.Ok) 
            {
                // For a non-Ok status ObjectIdentifier stays null, so callers must check Status
                // before using it.
                ObjectIdentifier = ObjectIdentifier.Deserialise(Reader);
            }
        }
    }
}

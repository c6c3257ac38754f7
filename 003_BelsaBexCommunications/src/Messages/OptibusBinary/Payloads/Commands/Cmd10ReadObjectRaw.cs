/*
 * Reads raw values for one or more objects that share the same object Id. The request is the
 * shared Id, a count byte and then each identifier's serialised form. The reply starts with a
 * count. A positive count is followed by one status-and-value entry per object; a zero count is
 * followed by a single status byte.
 */
using System;
using System.Linq;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd10ReadObjectRawSend : PayloadSend
    {
        public int NumberOfObjectsRequested { get; }
        public Cmd10ReadObjectRawSend(params ObjectIdentifier[] objectIds) : base(CommandId.ReadObjectRaw) 
        {
            NumberOfObjectsRequested = objectIds.Length;
            if (NumberOfObjectsRequested < 1)
            {
                throw new ArgumentException("Cannot request to read no objects!");
            }

            var objIdCurrent = objectIds[0].Id;
            // Only the Id part is compared. Two identifiers with the same Id but other differing
            // fields are allowed, while one mismatched Id anywhere rejects the whole request.
            if (objectIds.Any(oIds => objIdCurrent != oIds.Id))
            {
                throw new ArgumentException("Object IDs must all be the same");
            }

            // The shared Id is written once. Each identifier serialised below still carries its
            // own fields after it.
            Writer.WriteEnum(objIdCurrent);

            Writer.WriteByte(NumberOfObjectsRequested);

            foreach(var id in objectIds) 
            {
                id.Serialise(Writer);
            }

        }
    }

    internal class Cmd10ReadObjectRawReceive : PayloadReceive
    {
        public ValueWithStatus[] Values { get; }
        public bool IsAllOk { get; }

        public Cmd10ReadObjectRawReceive(byte[] payloadBytes) : base(payloadBytes)
        {
            byte numberReceived = Reader.ReadByte();
            if (numberReceived > 0)
            {
                // Values are read back in the order the device lists them, which is expected to
                // follow the order of the request.
                Values = new ValueWithStatus[numberReceived];
                for (byte i = 0; i < numberReceived; i++)
                {
                    Values[i] = ValueWithStatus.DeserialiseStatusAndValue(Reader);
                }
            }
            else
            {
                // No values received, so the next byte holds the status
                Values = [new ValueWithStatus(Reader.ReadEnumByte<ValueStatus>())];
            }

            // With a zero count, the array holds only the lone status, so IsAllOk is true only if
            // that status is Ok.
            IsAllOk = Values.All(o => o.Status == ValueStatus.Ok);
        }
    }
}

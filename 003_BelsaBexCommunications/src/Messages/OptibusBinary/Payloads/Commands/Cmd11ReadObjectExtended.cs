/*
 * Reads extended value information for objects that share one object Id. The request layout
 * matches the raw read: shared Id, count byte, identifiers. Each reply entry is decoded with
 * DeserialiseValueAndInfo. IsAllOk is tracked while the entries are read. A zero count instead
 * yields one status entry and forces IsAllOk to false, even if that status byte is Ok.
 */
using System;
using System.Linq;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd11ReadObjectExtendedSend : PayloadSend
    {
        public int NumberOfObjectsRequested { get; }
        public Cmd11ReadObjectExtendedSend(params ObjectIdentifier[] objectIds) : base(CommandId.ReadObjectExtended) 
        {
            NumberOfObjectsRequested = objectIds.Length;
            if (NumberOfObjectsRequested < 1)
            {
                throw new ArgumentException("Cannot request to read no objects!");
            }

            // All identifiers must share the Id of the first one, because the Id is written only
            // once, ahead of the list.
            var objIdCurrent = objectIds[0].Id;
            if (objectIds.Any(oIds => objIdCurrent != oIds.Id))
            {
                throw new ArgumentException("Object IDs must all be the same");
            }

            Writer.WriteEnum(objIdCurrent);


            Writer.WriteByte(NumberOfObjectsRequested);


            foreach(var id in objectIds) 
            {
                id.Serialise(Writer);
            }
        }
    }

    internal class Cmd11ReadObjectExtendedReceive: PayloadReceive
    {
        public ValueWithStatus[] Values { get; }
        public bool IsAllOk { get; }

        public Cmd11ReadObjectExtendedReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            byte numberReceived = Reader.ReadByte();
            // This array is sized from the count and is replaced below when the count is zero.
            var values = new ValueWithStatus[numberReceived];
            bool allStatusStillOk = true;

            if (numberReceived > 0)
            {
                for (byte i = 0; i < numberReceived; i++)
                {
                    var valueStatus = ValueWithStatus.DeserialiseValueAndInfo(Reader);
                    values[i] = valueStatus;
                    // After the first entry that is not Ok, the flag stays false. For statuses Ok,
                    // Error, Ok the result is false, but all three entries are still read so the
                    // reader stays aligned.
                    if (allStatusStillOk)
                    {
                        allStatusStillOk = valueStatus.IsStatusOk;
                    }
                }
            }
            else
            {

                values = [new ValueWithStatus(Reader.ReadEnumByte<ValueStatus>())];
                allStatusStillOk = false; // Received with zero number.. Status can never be OK in this case
            }
            
            Values = values;
            IsAllOk = allStatusStillOk;
        }
    }
}

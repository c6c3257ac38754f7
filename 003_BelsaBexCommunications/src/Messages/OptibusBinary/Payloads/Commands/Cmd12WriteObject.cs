/*
 * Writes values to one or more objects that share one object Id. The request writes the shared Id
 * and a count byte, then for each object its identifier followed by its value. The reply is a
 * count byte and one status byte per object. Statuses are stored in reply order without being
 * checked against the request count.
 */
using System;
using System.Linq;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd12WriteObjectSend : PayloadSend
    {
        public int NumberOfObjectsRequested { get; }
        public Cmd12WriteObjectSend(params ObjectIdWithValue[] objects) : base(CommandId.WriteObject) 
        {
            NumberOfObjectsRequested = objects.Length;
            if (NumberOfObjectsRequested < 1)
            {
                throw new ArgumentException("Cannot request to read no objects!");
            }

            var objIdCurrent = objects[0].Obj.Id;
            // The Id of each object's identifier is compared with the first one; any mismatch
            // throws before anything is written.
            if (objects.Any(oIds => objIdCurrent != oIds.Obj.Id))
            {
                throw new ArgumentException("Object IDs must all be the same");
            }

            Writer.WriteEnum(objIdCurrent);

            Writer.WriteByte(NumberOfObjectsRequested);

            foreach(var obj in objects) 
            {
                obj.Obj.Serialise(Writer);
                // Each value follows directly after its own identifier, so identifiers and values
                // alternate in the payload.
                obj.Value.SerialiseValueAndDp(Writer);
            }

        }
    }

    internal class Cmd12WriteObjectReceive : PayloadReceive
    {
        public ValueStatus[] Statuses { get; }

        public Cmd12WriteObjectReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            var numberOfValues = Reader.ReadByte();
            Statuses = new ValueStatus[numberOfValues];

            for (int i = 0; i < numberOfValues; i++)
            {
                // The byte is cast straight to ValueStatus, so a value the enum does not define is
                // kept as its raw number.
                Statuses[i] = (ValueStatus)Reader.ReadByte();
            }
        }
    }
}

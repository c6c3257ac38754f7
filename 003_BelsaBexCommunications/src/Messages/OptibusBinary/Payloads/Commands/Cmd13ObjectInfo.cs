/*
 * Requests metadata for objects sharing one object Id and parses one descriptive record. The
 * request writes the shared Id, the requested item and then the identifiers, with no count byte,
 * unlike the read and write commands. The reply begins with an overall status. Only when that
 * status is Ok does it carry a record: a fixed header, a data type byte, and then minimum,
 * maximum, factory default, user default and current values. These values are decoded using that
 * data type and precision.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd13ObjectInfoSend : PayloadSend
    {
        public int NumberOfObjectsRequested { get; }
        /// <summary>
        /// requestedItem is written once for the whole request, between the shared Id and the
        /// identifier list.
        /// </summary>
        public Cmd13ObjectInfoSend(RequestedItem requestedItem, params ObjectIdentifier[] objectIds) : base(CommandId.ObjectInfo)
        {
            NumberOfObjectsRequested = objectIds.Length;
            if (NumberOfObjectsRequested < 1)
            {
                throw new ArgumentException("Cannot request to read no objects!");
            }

            var objIdCurrent = objectIds[0].Id;
            if (objectIds.Any(oIds => objIdCurrent != oIds.Id))
            {
                throw new ArgumentException("Object IDs must all be the same");
            }

            Writer.WriteEnum(objIdCurrent);

            Writer.WriteEnum(requestedItem);

            foreach (var id in objectIds)
            {
                id.Serialise(Writer);
            }
        }
    }

    internal class Cmd13ObjectInfoReceive : PayloadReceive
    {
        public List<ObjectInfo> Info { get; private set; } = [];
        public ValueStatus OverallStatus { get; private set; }

        public Cmd13ObjectInfoReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            // The count is fixed at one, so the loop parses exactly one record however many
            // identifiers were requested.
            int numberOfValues = 1;
            OverallStatus = (ValueStatus)Reader.ReadByte();

            // Any status other than Ok leaves Info empty, and no further bytes are read.
            if(OverallStatus == ValueStatus.Ok) 
            {
                for (int i = 0; i < numberOfValues; i++)
                {
                    // The header takes 8 bytes in order: 2 for Id, 2 for Flags, and 1 each for
                    // precision, display format, units id and the number of sub-parameters.
                    ObjectInfo data = new()
                    {
                        Id = Reader.ReadUInt16(),
                        Flags = (ParameterFlags)Reader.ReadUInt16(),
                        Precision = Reader.ReadByte(),
                        DisplayFormat = (ParameterDisplayFormat)Reader.ReadByte(),
                        UnitsId = Reader.ReadByte(),
                        NumberOfSubParameters = Reader.ReadByte(),
                    };

                    data.DataType = (DataType)Reader.ReadByte();

                    // Only the limits get the fixed UInt16 format. Defaults and the current value
                    // still use the record's own data type and precision.
                    if(data.DataType is DataType.UnsignedIntegerBitMapped or DataType.UnsignedIntegerEnumerated)
                    {
                        // Formating is always 16bit unsigned with 0 decimal places.
                        data.Minimum = Reader.GetValue(DataType.UInt16, 0, ValueStatus.Ok);
                        data.Maximum = Reader.GetValue(DataType.UInt16, 0, ValueStatus.Ok);
                    }
                    else
                    {
                        data.Minimum = Reader.GetValue(data.DataType, data.Precision, ValueStatus.Ok);
                        data.Maximum = Reader.GetValue(data.DataType, data.Precision, ValueStatus.Ok);
                    }
                    // These three values share the data type and precision read above, so their
                    // byte widths depend on data.DataType.
                    data.FactoryDefault = Reader.GetValue(data.DataType, data.Precision, ValueStatus.Ok);
                    data.UserDefault = Reader.GetValue(data.DataType, data.Precision, ValueStatus.Ok);
                    data.Current = Reader.GetValue(data.DataType, data.Precision, ValueStatus.Ok);


                    Info.Add(data);
                }
            }
        }
    }
}

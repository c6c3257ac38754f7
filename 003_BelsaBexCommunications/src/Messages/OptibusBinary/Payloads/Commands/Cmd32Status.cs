/*
 * Requests one or more status attributes and parses the replies into a read-only dictionary. The
 * request writes a count byte and then one byte per requested attribute. The reply has a count and
 * then one attribute id per entry, followed by that attribute's data. Only the firmware update
 * status can be decoded: a signed response byte followed by a percentage byte.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using BelsaBex.Communications.Enums;
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd32StatusSend : PayloadSend
    {
        public Cmd32StatusSend(IReadOnlyCollection<StatusRequest> statusRequests) : base(CommandId.Status) 
        { 
            // The count comes from the collection, and each request is then written in the
            // collection's own enumeration order.
            Writer.WriteByte(statusRequests.Count);
            foreach (var request in statusRequests) 
            { 
                Writer.WriteEnum(request);
            }
        }
    }

    internal class Cmd32StatusReceive : PayloadReceive
    {
        public IReadOnlyDictionary<StatusRequest, IStatusResponse> AttributeData { get; }
        
        public Cmd32StatusReceive(byte[] payloadBytes) : base(payloadBytes) 
        {
            var numberOfStatusesReceived = Reader.ReadByte();

            var statusDictionary = new Dictionary<StatusRequest, IStatusResponse>();
            for (byte i = 0; i < numberOfStatusesReceived; i++)
            {
                // The attribute id is cast without being checked, so an undefined id reaches the
                // switch and lands in its default branch.
                var statusType = (StatusRequest)Reader.ReadByte();
                // Any attribute other than FirmwareUpdateStatus throws NotSupportedException,
                // which discards the whole reply, including entries already parsed.
                IStatusResponse dataReceived = statusType switch
                {
                    StatusRequest.FirmwareUpdateStatus => new FirmwareUpdateStatus
                    {
                        Status = Reader.ReadEnumSByte<FirmwareUpdateResponse>(),
                        PercentageDone = Reader.ReadByte(),
                    },
                    _ => throw new NotSupportedException($"Attribute ID {statusType} is not supported.")
                };

                // Add throws if the reply lists the same attribute twice.
                statusDictionary.Add(statusType, dataReceived);
            }
            AttributeData = new System.Collections.ObjectModel.ReadOnlyDictionary<StatusRequest, IStatusResponse>(statusDictionary);
        }
    }


    internal class FirmwareUpdateStatus : IStatusResponse
    {
        /// <summary>
        /// The response is read as a signed byte, so negative values such as -1 mean failure and 0
        /// or more means success.
        /// </summary>
        public bool IsOk => (sbyte)Status >= 0;
        public FirmwareUpdateResponse Status { get; set; }
        public byte PercentageDone { get; set; }
    }
}

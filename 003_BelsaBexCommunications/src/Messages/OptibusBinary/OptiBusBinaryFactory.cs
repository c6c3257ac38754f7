/*
 * Translates between raw payload bytes and command objects for the binary message layer.
 * BuildPayload takes the bytes that follow a received frame's header, classifies the first byte
 * through PayloadReceive.GetCommandId, and hands the whole array to the matching receive type. The
 * CmdNN methods go the other way: each one wraps a single send payload in an OptibusBinarySend
 * through CreateMessage, which stamps the caller's transaction counter onto the message and
 * advances it. None of the builders attach meta data, so the only meta data in the messages they
 * create is the terminator that OptibusBinarySend.Build appends. The class keeps no state, and
 * OptibusBinaryReceive holds one shared static instance.
 */
using System;
using BelsaBex.Communications.Discovery;
using BelsaBex.Communications.Messages.OptibusBinary.MetaData;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.Enums;
using BelsaBex.Communications.Parameters;

namespace BelsaBex.Communications.Messages.OptibusBinary
{
    internal class OptiBusBinaryFactory
    {
        /// <summary>
        /// Chooses the receive type from the command byte and passes it the full array, command
        /// byte included, because each PayloadReceive constructor reads that byte again itself. An
        /// empty array fails on the index before any length check can run, and a null array fails
        /// on the dereference. GetCommandId masks off the top bit, so a first byte of 0x8C builds
        /// the same type as 0x0C.
        /// </summary>
        public PayloadReceive BuildPayload(byte[] payloadBytes)
        {
            // GetCommandId throws OptibusInvalidCmdException when the masked id is not a CommandId
            // member, so the switch only ever sees defined values.
            var cmdId = PayloadReceive.GetCommandId(payloadBytes[0]);

            switch (cmdId)
            {
                case CommandId.Ping:                return new Cmd00PingReceive(payloadBytes);
                case CommandId.Identity:            return new Cmd01IdentityReceive(payloadBytes);
                case CommandId.ProtocolInfo:        return new Cmd02ProtocolInfoReceive(payloadBytes);
                case CommandId.Wink:                return new Cmd03WinkReceived(payloadBytes);
                case CommandId.ReadObjectRaw:       return new Cmd10ReadObjectRawReceive(payloadBytes);
                case CommandId.ReadObjectExtended:  return new Cmd11ReadObjectExtendedReceive(payloadBytes);
                case CommandId.WriteObject:         return new Cmd12WriteObjectReceive(payloadBytes);
                case CommandId.ObjectInfo:          return new Cmd13ObjectInfoReceive(payloadBytes);
                case CommandId.TraverseObjects:     return new Cmd14TraverseObjectsReceive(payloadBytes);
                case CommandId.FileOpen:            return new Cmd20FileOpenReceive(payloadBytes);
                case CommandId.FileClose:           return new Cmd21FileCloseReceive(payloadBytes);
                case CommandId.FileRead:            return new Cmd22FileReadReceive(payloadBytes);
                case CommandId.FileWrite:           return new Cmd23FileWriteReceive(payloadBytes);
                // FileInfo, FileSeek and FileList have no receive type in this switch. They break
                // out just like the default branch and reach the ArgumentException below.
                case CommandId.FileInfo:            break;
                case CommandId.FileSeek:            break;
                case CommandId.FileDelete:          return new Cmd26FileDeleteReceive(payloadBytes);
                case CommandId.FileList:            break;
                case CommandId.Reset:               return new Cmd30ResetReceive(payloadBytes);
                case CommandId.Action:              return new Cmd31ActionReceive(payloadBytes);
                case CommandId.Status:              return new Cmd32StatusReceive(payloadBytes);
                case CommandId.Error:               return new CmdFeExceptionReceive(payloadBytes);
                default:
                    break;
            }

            // Only defined ids that no case returns for get this far. The message formats the id
            // as two hex digits.
            throw new ArgumentException($"Unknown id 0x{cmdId:X2}");
        }

        /// <summary>
        /// With data, the ping payload carries it as a length-prefixed block and marks itself for
        /// retry when no response comes; with null it sends only a zero length. maxResponseSize is
        /// copied onto the message header unchanged, as in every builder here.
        /// </summary>
        public OptibusBinarySend Cmd00Ping(DeviceAddress address, 
                                           ref byte txId, 
                                           ushort maxResponseSize, 
                                           byte[] data = null)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd00PingSend(data));
        }

        /// <summary>
        /// The identity argument goes to Cmd01IdentitySend unchanged; this method adds only the
        /// header fields.
        /// </summary>
        public OptibusBinarySend Cmd01IdentityInfo(DeviceAddress address, 
                                                   ref byte txId, 
                                                   ushort maxResponseSize, 
                                                   IdentityAttributes identity)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd01IdentitySend(identity));
        }

        /// <summary>
        /// Uses the byte overload of Cmd02ProtocolInfoSend, passing the raw commandId byte without
        /// checking it against CommandId.
        /// </summary>
        public OptibusBinarySend Cmd02ProtocolInfoIsCmdSupported(DeviceAddress address, 
                                                                ref byte txId, 
                                                                ushort maxResponseSize, 
                                                                byte commandId)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd02ProtocolInfoSend(commandId));
        }

        public OptibusBinarySend Cmd02ProtocolInfoPortInfo(DeviceAddress address, 
                                                           ref byte txId, 
                                                           ushort maxResponseSize)
        {
            // Passing default(PortInfoType), the enum's zero value, makes overload resolution pick
            // the PortInfoType constructor instead of the byte one.
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd02ProtocolInfoSend(default(PortInfoType)));
        }

        public OptibusBinarySend Cmd03Wink(DeviceAddress address, 
                                           ref byte txId, 
                                           ushort maxResponseSize)
        {
            // Wink takes no payload arguments; only the address, transaction id and response limit
            // vary between calls.
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd03WinkSend());
        }

        /// <summary>
        /// Because the parameter is params, a call with no identifiers passes an empty array rather
        /// than null, and that empty array reaches Cmd10ReadObjectRawSend as it is.
        /// </summary>
        public OptibusBinarySend Cmd10ReadObjectRaw(DeviceAddress address, 
                                                    ref byte txId, 
                                                    ushort maxResponseSize, 
                                                    params ObjectIdentifier[] objects)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd10ReadObjectRawSend(objects));
        }

        /// <summary>
        /// Follows the same calling pattern as Cmd10ReadObjectRaw but builds the extended read
        /// payload, with one identifier array for all requested objects.
        /// </summary>
        public OptibusBinarySend Cmd11ReadObjectExtended(DeviceAddress address, 
                                                         ref byte txId, 
                                                         ushort maxResponseSize, 
                                                         params ObjectIdentifier[] objectIdentifier)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd11ReadObjectExtendedSend(objectIdentifier));
        }

        /// <summary>
        /// Every ObjectIdWithValue pair goes into a single write payload, so one message carries
        /// all the writes passed in.
        /// </summary>
        public OptibusBinarySend Cmd12WriteObject(DeviceAddress address, 
                                                  ref byte txId, 
                                                  ushort maxResponseSize, 
                                                  params ObjectIdWithValue[] parameters)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd12WriteObjectSend(parameters));
        }

        /// <summary>
        /// One RequestedItem is passed alongside the whole identifier array to a single
        /// Cmd13ObjectInfoSend.
        /// </summary>
        public OptibusBinarySend Cmd13ReadObjectInfo(DeviceAddress address, 
                                                     ref byte txId, 
                                                     ushort maxResponseSize,  
                                                     RequestedItem item, 
                                                     params ObjectIdentifier[] objects)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd13ObjectInfoSend(item, objects));
        }

        /// <summary>
        /// When the mode and option are left out, the request uses TraverseMode.NextParameter and
        /// TraverseOption.Continue. The last parameter is named OperationStatus but holds a
        /// TraverseOption.
        /// </summary>
        public OptibusBinarySend Cmd14TraverseObjects(DeviceAddress address, 
                                                      ref byte txId, 
                                                      ushort maxResponseSize, 
                                                      ObjectIdentifier objectIdentifier,
                                                      TraverseMode mode = TraverseMode.NextParameter,
                                                      TraverseOption OperationStatus = TraverseOption.Continue)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd14TraverseObjectsSend(objectIdentifier, mode, OperationStatus));
        }

        /// <summary>
        /// The path and FileOperation go to Cmd20FileOpenSend. The read, write and close builders
        /// below take a ushort handle instead of a path.
        /// </summary>
        public OptibusBinarySend Cmd20FileOpen(DeviceAddress address, 
                                               ref byte txId, 
                                               ushort maxResponseSize,  
                                               string openFilePath, 
                                               FileOperation operation)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd20FileOpenSend(openFilePath, operation));
        }

        /// <summary>
        /// The caller supplies the crc value; this method only forwards it with the handle and does
        /// not compute it.
        /// </summary>
        public OptibusBinarySend Cmd21FileClose(DeviceAddress address, 
                                                ref byte txId, 
                                                ushort maxResponseSize, 
                                                ushort handle,
                                                uint crc)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd21FileCloseSend(handle, crc));
        }

        /// <summary>
        /// numberOfBytesToRead is a ushort, so one request asks for at most 65535 bytes.
        /// maxResponseSize is set on the header independently of that count.
        /// </summary>
        public OptibusBinarySend Cmd22FileRead(DeviceAddress address, 
                                               ref byte txId, 
                                               ushort maxResponseSize, 
                                               ushort handle,
                                               ushort numberOfBytesToRead)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd22FileReadSend(handle, numberOfBytesToRead));
        }

        /// <summary>
        /// fileData is handed to Cmd23FileWriteSend whole; this method does not split it across
        /// several messages.
        /// </summary>
        public OptibusBinarySend Cmd23FileWrite(DeviceAddress address, 
                                                ref byte txId, 
                                                ushort maxResponseSize, 
                                                ushort handle,
                                                byte[] fileData)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd23FileWriteSend( handle, fileData));
        }

        /// <summary>
        /// Deletes by path, unlike the read, write and close builders, which work on a handle.
        /// </summary>
        public OptibusBinarySend Cmd26FileDelete(DeviceAddress address, 
                                                 ref byte txId, 
                                                 ushort maxResponseSize,  
                                                 string filePath)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd26FileDeleteSend(filePath));
        }

        /// <summary>
        /// ResetRequest.Normal is used when no request kind is given.
        /// </summary>
        public OptibusBinarySend Cmd30Reset(DeviceAddress address, 
                                            ref byte txId, 
                                            ushort maxResponseSize, 
                                            ResetRequest request = ResetRequest.Normal)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd30ResetSend(request));
        }

        /// <summary>
        /// Each Cmd31 builder passes through to a static factory method on Cmd31ActionSend. Those
        /// taking parameterSet, includeFieldbusSettings or device forward that value unchanged, and
        /// the rest take no payload arguments.
        /// </summary>
        public OptibusBinarySend Cmd31ActionDefault(DeviceAddress address, 
                                                    ref byte txId, 
                                                    ushort maxResponseSize, 
                                                    int parameterSet)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.Default(parameterSet));
        }

        public OptibusBinarySend Cmd31ActionFactoryDefault(DeviceAddress address, 
                                                          ref byte txId, 
                                                          ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.FactoryDefault());
        }

        public OptibusBinarySend Cmd31ActionUserDefault(DeviceAddress address, 
                                                        ref byte txId, 
                                                        ushort maxResponseSize, 
                                                        bool includeFieldbusSettings)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.UserDefault(includeFieldbusSettings));
        }

        public OptibusBinarySend Cmd31ActionSave(DeviceAddress address, 
                                                 ref byte txId, 
                                                 ushort maxResponseSize, 
                                                 int parameterSet)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.Save(parameterSet));
        }

        public OptibusBinarySend Cmd31ActionSaveUserDefault(DeviceAddress address, 
                                                            ref byte txId, 
                                                            ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.SaveUserDefault());
        }

        public OptibusBinarySend Cmd31ActionSaveCurrentParameters(DeviceAddress address, 
                                                                  ref byte txId, 
                                                                  ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.SaveCurrentParameters());
        }

        public OptibusBinarySend Cmd31ActionClear(DeviceAddress address, 
                                                  ref byte txId, 
                                                  ushort maxResponseSize, 
                                                  int parameterSet)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.Clear(parameterSet));
        }

        public OptibusBinarySend Cmd31ActionClearUserDefault(DeviceAddress address, 
                                                             ref byte txId, 
                                                             ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.ClearUserDefault());
        }

        public OptibusBinarySend Cmd31ActionResetStatistics(DeviceAddress address, 
                                                            ref byte txId, 
                                                            ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.ResetStatistics());
        }

        /// <summary>
        /// Program forwards a device number, while ProgramDevice, ProgramPowerstage and
        /// ProgramBootLoader below take none.
        /// </summary>
        public OptibusBinarySend Cmd31ActionProgram(DeviceAddress address, 
                                                    ref byte txId, 
                                                    ushort maxResponseSize, 
                                                    int device)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.Program(device));
        }

        public OptibusBinarySend Cmd31ActionProgramDevice(DeviceAddress address, 
                                                          ref byte txId, 
                                                          ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.ProgramDevice());
        }

        public OptibusBinarySend Cmd31ActionProgramPowerstage(DeviceAddress address, 
                                                              ref byte txId, 
                                                              ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.ProgramPowerstage());
        }

        public OptibusBinarySend Cmd31ActionProgramBootLoader(DeviceAddress address, 
                                                              ref byte txId, 
                                                              ushort maxResponseSize)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, Cmd31ActionSend.ProgramBootLoader());
        }
        /// <summary>
        /// Wraps the single StatusRequest in a one-element array, because Cmd32StatusSend takes an
        /// array.
        /// </summary>
        public OptibusBinarySend Cmd32StatusRequest(DeviceAddress address, 
                                                    ref byte txId, 
                                                    ushort maxResponseSize, 
                                                    StatusRequest statuses)
        {
            return CreateMessage(address, ref txId, maxResponseSize, null, new Cmd32StatusSend(new[] { statuses }));
        }

        /// <summary>
        /// Every builder ends here. Constructing OptibusBinarySend consumes the caller's txId: the
        /// message takes the current value, with 0 treated as 1, and the caller's variable is
        /// advanced. Successive calls with the same variable therefore get successive ids, for
        /// example 5 and then 6.
        /// </summary>
        private OptibusBinarySend CreateMessage(DeviceAddress address, 
                                                ref byte txId, 
                                                ushort maxResponseSize, 
                                                MetaDataSend[] metaData, 
                                                IPayload payload)
        {
            IMetaData[] metaDatas;
            // A MetaDataSend array passes the pattern test as IMetaData[]. Null fails the test and
            // leaves metaDatas null, which the MetaData setter stores as no extra meta data.
            if (metaData is IMetaData[] baseMetaData)
            {
                metaDatas = baseMetaData;
            }
            else
            {
                metaDatas = metaData != null ? throw new ArgumentException("Wrong meta data type", nameof(metaData)) : null;
            }

            // The MetaData and Data setters validate their values, so a payload that is not a
            // PayloadSend throws here rather than later in Build.
            var message = new OptibusBinarySend(ref txId)
            {
                Address = address,
                MaxResponseSize = maxResponseSize,
                MetaData = metaDatas,
                Data = payload
            };

            return message;
        }
    }
}

/*
 * Asks the device for protocol details and parses the answer. A request always starts with an
 * info-type byte. A command-support query adds the id of the command being asked about, which is
 * why the second constructor refuses CommandSupport. The reply repeats the info type and then
 * passes the same Reader to PortInfo or CommandSupport, which read the rest.
 */
using System;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.DataClasses;
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.Enums;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands
{
    internal class Cmd02ProtocolInfoSend : PayloadSend
    {
        public Cmd02ProtocolInfoSend(byte commandId) : base(CommandId.ProtocolInfo)
        {
            Writer.WriteByte((byte) PortInfoType.CommandSupport);
            Writer.WriteByte(commandId);
        }
        
        public Cmd02ProtocolInfoSend(PortInfoType infoType) : base(CommandId.ProtocolInfo)
        {
            if(infoType == PortInfoType.CommandSupport){
                throw new ArgumentException("Use other constructor!");
            }
            Writer.WriteByte((byte) infoType);
        }
    }

    internal class Cmd02ProtocolInfoReceive : PayloadReceive
    {
        public PortInfoType InfoType { get; }
        public IProtocolInfo? ProtocolInfo { get; }
        public Cmd02ProtocolInfoReceive(byte[] payloadBytes) : base(payloadBytes)
        {
            InfoType = Reader.ReadEnumByte<PortInfoType>();
            // Info types other than PortInfo and CommandSupport leave ProtocolInfo null, and no
            // further bytes are read.
            ProtocolInfo = InfoType switch
            {
                PortInfoType.PortInfo => new PortInfo(Reader),
                PortInfoType.CommandSupport => new CommandSupport(Reader),
                _ => null
            };
        }
    }
}

/*
 * Parses the port-info form of a protocol-info reply from the shared reader. It reads 8 bytes in
 * field order: a port type byte, a port number byte, and three big-endian 16-bit values for the
 * receive buffer size and the two recommended timeouts.
 */
using BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.Enums;

namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.DataClasses
{
    internal class PortInfo : IProtocolInfo
    {
        public PortType PortType { get; }
        public byte PortNumber { get; }
        public ushort RxBufferSize { get; }
        public ushort RecommendedTimeOut { get; }
        public ushort RecommendedFirmwareTimeOut { get; }

        public PortInfo(BigEndianBinaryReader br)
        {
            PortType = br.ReadEnumByte<PortType>();
            PortNumber = br.ReadByte();
            RxBufferSize = br.ReadUInt16();
            RecommendedTimeOut = br.ReadUInt16();
            RecommendedFirmwareTimeOut = br.ReadUInt16();
        }
    }
}

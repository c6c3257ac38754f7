/*
 * Byte code selecting which port details to request: port information or command support.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.Enums;

internal enum PortInfoType : byte
{
    PortInfo = 0x00,
    CommandSupport = 0x01,
}

/*
 * Byte code selecting which status to request; only firmware update status, 0x08, is defined.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands;

internal enum StatusRequest : byte
{
    FirmwareUpdateStatus = 0x08,
}

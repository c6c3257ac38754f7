/*
 * Byte code for a port's physical kind: RS-485 is 0, USB is 1.
 */
namespace BelsaBex.Communications.Messages.OptibusBinary.Payloads.Commands.DataClasses;

internal enum PortType : byte
{
    Rs485 = 0x00,
    Usb = 0x01
}

/*
 * Byte code choosing whether information is requested for a parameter or for its group.
 */
namespace BelsaBex.Communications.Parameters;

internal enum RequestedItem : byte
{
    ParameterInformation = 0x00,
    ParameterGroupInformation = 0x01
}

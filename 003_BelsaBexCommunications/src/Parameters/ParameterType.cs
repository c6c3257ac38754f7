/*
 * Kinds of parameter: none, normal value, single bit or enumerated choice.
 */
namespace BelsaBex.Communications.Parameters;

public enum ParameterType
{
    None = 0x00,
    Normal = 0x01,
    Bit = 0x02,
    Enum = 0x03
}

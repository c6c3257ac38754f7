/*
 * Byte codes for object kinds; Invalid is zero, the default value.
 */
namespace BelsaBex.Communications.Parameters;

public enum ObjectId : byte
{
    Invalid,
    IdlParameter,
    IdlParameterWithSub,
    IdlParameterUid,
    IdlParameterUidWithSub
}

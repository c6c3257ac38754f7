/*
 * Byte result codes for accessing a parameter value; Ok is 0x00, the other outcomes run from 0x01
 * to 0x0F, and Unknown is 0xFF, outside that range.
 */
namespace BelsaBex.Communications.Parameters;

public enum ValueStatus : byte
{
    Unknown = 0xFF,
    Ok = 0x00,
    DoesNotExist = 0x01,
    OutOfRange = 0x02,
    ReadOnly = 0x03,
    WriteOnly = 0x04,
    AccessDenied = 0x05,
    TooManyItems = 0x06,
    SchemeNotSupported = 0x07,
    DataTypeNotSupported = 0x08,
    InvalidPrecision = 0x09,
    Timeout = 0x0A,
    CorruptRequest = 0x0B,
    Locked = 0x0C,
    DataTypeIncompatible = 0x0D,
    InvalidValue = 0x0E,
    TriggerFunctionErrored = 0x0F
}

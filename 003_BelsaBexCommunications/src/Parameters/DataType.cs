namespace BelsaBex.Communications.Parameters;

public enum DataType : byte
{
    /// <summary>
    /// Unknown is 0xFF so it cannot collide with the codes 0x00 to 0x0E sent by devices.
    /// </summary>
    Unknown = 0xFF,
    Bool = 0x00,
    Int8 = 0x01,
    UInt8 = 0x02,
    Int16 = 0x03,
    UInt16 = 0x04,
    Int32 = 0x05,
    Integer32 = Int32,
    UInt32 = 0x06,
    Int64 = 0x07,
    UInt64 = 0x08,
    Int128 = 0x09,
    UInt128 = 0x0A,
    Float = 0x0B,
    Double = 0x0C,
    String = 0x0D,
    ByteArray = 0x0E,
    /// <summary>
    /// A 16-bit unsigned value whose bits each have a meaning.
    /// </summary>
    UnsignedIntegerBitMapped = 0x0F,
    /// <summary>
    /// A 16-bit unsigned value that picks one of a list of meanings.
    /// </summary>
    UnsignedIntegerEnumerated = 0x10,
    /// <summary>
    /// A time of day held in a 16-bit unsigned value.
    /// </summary>
    TimeOfDay = 0x11,
    /// <summary>
    /// A day of the year held in a 16-bit unsigned value.
    /// </summary>
    TimeOfYear = 0x12
}

/*
 * Decodes typed values from a BigEndianBinaryReader according to a DataType the caller supplies.
 * GetValue reads a bare value and attaches a precision and status given by the caller.
 * GetValueAndPrecision expects each value to be followed by one byte, which is used as the
 * precision for integer types and read and discarded otherwise. GetIntValue reads a value as a
 * BigInteger for arithmetic. All three catch EndOfStreamException and turn a truncated stream into
 * ValueWithStatus.Unknown or zero, and the two ValueWithStatus readers map NaN floats to
 * ValueWithStatus.Timeout.
 */
using System;
using System.IO;
using System.Numerics;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Parameters;

#nullable enable

namespace BelsaBex.Communications.Extensions;

/// <summary>
/// Internal, so these helpers are usable only inside this assembly.
/// </summary>
internal static class BigEndianBinaryReaderExtension
{
    /// <summary>
    /// Precision reaches only the integer constructors. Bool, String and ByteArray are wrapped with
    /// the status alone, and Float and Double pass the status but no precision.
    /// </summary>
    public static ValueWithStatus GetValue(this BigEndianBinaryReader reader, DataType dataType, int precision = 0, ValueStatus status = ValueStatus.Ok)
    {
        try
        {
            // Bit-mapped, enumerated, time-of-day and time-of-year types are read with ReadUInt16,
            // exactly like UInt16. Unknown and any unlisted type return an Unknown value without
            // reading, so the stream position does not move. Convert.ToDecimal throws
            // OverflowException for infinite or out-of-range floats, and that exception passes to
            // the caller because only EndOfStreamException is caught.
            return dataType switch
            {
                DataType.Bool => new ValueWithStatus(reader.ReadBoolean(), status),
                DataType.Int8 => new ValueWithStatus(reader.ReadSByte(), precision, dataType, status),
                DataType.UInt8 => new ValueWithStatus(reader.ReadByte(), precision, dataType, status),
                DataType.Int16 => new ValueWithStatus(reader.ReadInt16(), precision, dataType, status),
                DataType.UInt16 => new ValueWithStatus(reader.ReadUInt16(), precision, dataType, status),
                DataType.UnsignedIntegerBitMapped or DataType.UnsignedIntegerEnumerated or DataType.TimeOfDay or DataType.TimeOfYear
                    => new ValueWithStatus(reader.ReadUInt16(), precision, dataType, status),
                DataType.Int32 => new ValueWithStatus(reader.ReadInt32(), precision, dataType, status),
                DataType.UInt32 => new ValueWithStatus(reader.ReadUInt32(), precision, dataType, status),
                DataType.Int64 => new ValueWithStatus(reader.ReadInt64(), precision, dataType, status),
                DataType.UInt64 => new ValueWithStatus(reader.ReadUInt64(), precision, dataType, status),
                DataType.Int128 => new ValueWithStatus(reader.ReadInt128(), precision, dataType, status),
                DataType.UInt128 => new ValueWithStatus(reader.ReadUInt128(), precision, dataType, status),
                DataType.Float => reader.ReadSingle() switch
                {
                    var single when float.IsNaN(single) => ValueWithStatus.Timeout,
                    var single => new ValueWithStatus(Convert.ToDecimal(single), dataType, status)
                },
                DataType.Double => reader.ReadDouble() switch
                {
                    var dbl when double.IsNaN(dbl) => ValueWithStatus.Timeout,
                    var dbl => new ValueWithStatus(Convert.ToDecimal(dbl), dataType, status)
                },
                DataType.String => new ValueWithStatus(reader.ReadStringWithLength16(), status),
                DataType.ByteArray => new ValueWithStatus(reader.ReadBytesWithLength16(), status),
                DataType.Unknown => new ValueWithStatus(ValueStatus.Unknown),
                _ => new ValueWithStatus(ValueStatus.Unknown)
            };
        }
        catch (EndOfStreamException)
        {
            // A value cut short by the end of the stream becomes Unknown instead of throwing.
            return ValueWithStatus.Unknown;
        }
    }

    /// <summary>
    /// To be used to read values often where we don't know the types but reads a value and precision	etc from the stream
    /// </summary>
    /// <param name="reader"></param>
    /// <returns></returns>
    public static ValueWithStatus GetValueAndPrecision(this BigEndianBinaryReader reader, DataType dataType)
    {
        // Each listed type is read as its value bytes followed by one trailing byte. For Int16,
        // that means the ReadInt16 bytes and then the precision byte, so the next call starts
        // after both.
        try
        {
            ValueWithStatus value;
            switch (dataType)
            {
                // Bool has no precision, but its trailing byte is still read and dropped to keep
                // the stream aligned for the next value.
                case DataType.Bool:
                    value = new ValueWithStatus(reader.ReadBoolean(), ValueStatus.Ok);
                    reader.ReadByte();
                    break;
                case DataType.Int8:
                    // Arguments are evaluated left to right, so the value is read before its
                    // precision byte; reordering the arguments would swap the two.
                    value = new ValueWithStatus(reader.ReadSByte(), reader.ReadByte(), dataType);
                    break;
                case DataType.UInt8:
                    value = new ValueWithStatus(reader.ReadByte(), reader.ReadByte(), dataType);
                    break;
                case DataType.Int16:
                    value = new ValueWithStatus(reader.ReadInt16(), reader.ReadByte(), dataType);
                    break;
                case DataType.UInt16:
                    value = new ValueWithStatus(reader.ReadUInt16(), reader.ReadByte(), dataType);
                    break;
                case DataType.Int32:
                    value = new ValueWithStatus(reader.ReadInt32(), reader.ReadByte(), dataType);
                    break;
                case DataType.UInt32:
                    value = new ValueWithStatus(reader.ReadUInt32(), reader.ReadByte(), dataType);
                    break;
                case DataType.Int64:
                    value = new ValueWithStatus(reader.ReadInt64(), reader.ReadByte(), dataType);
                    break;
                case DataType.UInt64:
                    value = new ValueWithStatus(reader.ReadUInt64(), reader.ReadByte(), dataType);
                    break;
                case DataType.Int128:
                    value = new ValueWithStatus(reader.ReadInt128(), reader.ReadByte(), dataType);
                    break;
                case DataType.UInt128:
                    value = new ValueWithStatus(reader.ReadUInt128(), reader.ReadByte(), dataType);
                    break;
                // A NaN becomes Timeout, yet the trailing byte below is still consumed, so
                // alignment holds.
                case DataType.Float:
                    var singleValue = reader.ReadSingle();
                    value = float.IsNaN(singleValue)
                        ? ValueWithStatus.Timeout
                        : new ValueWithStatus(Convert.ToDecimal(singleValue), dataType);
                    reader.ReadByte();
                    break;
                case DataType.Double:
                    var doubleValue = reader.ReadDouble();
                    value = double.IsNaN(doubleValue)
                        ? ValueWithStatus.Timeout
                        : new ValueWithStatus(Convert.ToDecimal(doubleValue), dataType);
                    reader.ReadByte();
                    break;
                // Strings and byte arrays carry no precision, and their trailing byte is skipped
                // after the content.
                case DataType.String:
                    value = new ValueWithStatus(reader.ReadStringWithLength16());
                    reader.ReadByte();
                    break;
                case DataType.ByteArray:
                    value = new ValueWithStatus(reader.ReadBytesWithLength16());
                    reader.ReadByte();
                    break;
                // Unknown and any type without a case read only the single trailing byte.
                case DataType.Unknown:
                default:
                    value = new ValueWithStatus(ValueStatus.Unknown);
                    reader.ReadByte();
                    break;
            }

            return value;
        }
        catch (EndOfStreamException)
        {
            // As in GetValue, a short stream yields Unknown instead of an exception.
            return ValueWithStatus.Unknown;
        }
    }

    /// <summary>
    /// Reads an integer type from the stream. Other types are converted to mathematical equivalent.
    /// </summary>
    /// <remarks>Should not be used for string/bytearrays and similar.</remarks>
    /// <param name="reader"></param>
    /// <param name="dataType"></param>
    /// <returns>zero in exception scenarios</returns>
    public static BigInteger GetIntValue(this BigEndianBinaryReader reader, DataType dataType)
    {
        // Float and Double are truncated toward zero; NaN and infinity return zero.
        try
        {
            // Bool gives 1 or 0, integer types widen to BigInteger, and Float or Double go through
            // BigInteger's constructor, so -3.7 becomes -3. String, ByteArray, Unknown and other
            // types return zero without reading.
            return dataType switch
            {
                DataType.Bool => reader.ReadBoolean() ? 1 : 0,
                DataType.Int8 => reader.ReadSByte(),
                DataType.UInt8 => reader.ReadByte(),
                DataType.Int16 => reader.ReadInt16(),
                DataType.UInt16 => reader.ReadUInt16(),
                DataType.Int32 => reader.ReadInt32(),
                DataType.UInt32 => reader.ReadUInt32(),
                DataType.Int64 => reader.ReadInt64(),
                DataType.UInt64 => reader.ReadUInt64(),
                DataType.Int128 => reader.ReadInt128(),
                DataType.UInt128 => reader.ReadUInt128(),
                DataType.Float => new BigInteger(reader.ReadSingle()),
                DataType.Double => new BigInteger(reader.ReadDouble()),
                _ => BigInteger.Zero
            };
        }
        catch (Exception e) when (e is EndOfStreamException or OverflowException)
        {
            // A short stream also returns zero here, so a zero result cannot be told apart from a
            // stored zero.
            return BigInteger.Zero;
        }
    }
}

/*
 * Holds one reading or setting as a fixed-point decimal, text or byte array, together with a
 * status code, a data-type tag and a units id. The constructors turn raw integers into a decimal
 * whose scale is the precision, pick a DataType, and reject any precision outside 0 to
 * MaximumPrecision. SerialiseValueAndDp writes a type tag, a precision byte and a payload to a
 * big-endian writer; the two Deserialise methods read a status byte first and pass the value bytes
 * to the reader's GetValue helpers. Equality looks at value, status, text and array reference,
 * while the ordering operators compare only the decimal.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Numerics;
using BelsaBex.Communications.Extensions;
using BelsaBex.Communications.Messages.OptibusBinary;
using BelsaBex.Communications.Utils;

namespace BelsaBex.Communications.Parameters
{
    /// <summary>
    /// Only one payload is meaningful at a time: for text and byte-array values, Value is set to
    /// zero.
    /// </summary>
    [TypeConverter(typeof(ValueWithStatusTypeConverter))]
    public struct ValueWithStatus : IEquatable<ValueWithStatus>
    {
        private decimal _value;
        private string _stringValue;
        private byte[] _byteArrayValue;
        private ValueStatus _status;
        private DataType _dataType;
        /// <summary>
        /// This is the only field with a public setter; DeserialiseValueAndInfo fills it from the
        /// byte that follows the value.
        /// </summary>
        int _unitsId;

        /// <summary>
        /// The largest decimal scale the constructors accept; a value with precision 2 carries two
        /// decimal places.
        /// </summary>
        public const int MaximumPrecision = 8;
        public decimal Value
        {
            get => _value;
            private set => _value = value;
        }

        public string StringValue
        {
            get => _stringValue;
            private set => _stringValue = value;
        }

        public byte[] ByteArrayValue
        {
            get => _byteArrayValue;
            private set => _byteArrayValue = value;
        }

        public ValueStatus Status
        {
            get => _status;
            private set => _status = value;
        }

        public DataType DataType
        {
            get => _dataType;
            private set => _dataType = value;
        }

        public int UnitsId
        {
            get => _unitsId;
            set => _unitsId = value;
        }

        public Boolean IsStatusOk => Status == ValueStatus.Ok;

        /// <summary>
        /// Only the status changes and Value is kept. Because this is a struct, calling it on a
        /// copy, such as one returned by a property, leaves the original unchanged.
        /// </summary>
        public void SetTimeout()
        {
            Status = ValueStatus.Timeout;
        }

        public void SetDoesNotExist()
        {
            Status = ValueStatus.DoesNotExist;
        }
    
        /// <summary>
        /// The literal 0 selects the int overload, so the result has Value 0 and DataType Int32.
        /// </summary>
        public ValueWithStatus(ValueStatus status)
            : this(0, status)
        {
        }

        public ValueWithStatus(Boolean value, ValueStatus status = ValueStatus.Ok)
        {
            Status = status;
            // Stored as 1 or 0. The Bool tag is not kept on the wire, because the serialiser works
            // out the tag again from Value.
            Value = value ? 1 : 0;
            DataType = DataType.Bool;
        }

        public ValueWithStatus(decimal value, ValueStatus status = ValueStatus.Ok)
        {
            Status = status;
            Value = value;

            // The cases are tested in order. 3000000000 gives UInt32, -5 gives Int32 and
            // 5000000000 gives Int64; anything outside every range, such as values below
            // int.MinValue, also falls to Int64. SerialiseValueAndDp repeats these same ranges.
            switch (Value)
            {
                case var _ when Value > int.MaxValue && Value <= uint.MaxValue:
                    DataType = DataType.UInt32;
                    break;
                case var _ when Value <= int.MaxValue && Value >= int.MinValue:
                    DataType = DataType.Int32;
                    break;
                case var _ when Value > long.MaxValue && Value <= ulong.MaxValue:
                    DataType = DataType.UInt64;
                    break;
                default:
                    DataType = DataType.Int64;
                    break;

            }
        }

        public ValueWithStatus(int value, ValueStatus status = ValueStatus.Ok)
            : this(value, 0, status)
        {
        }

        public ValueWithStatus(int value, int precision, ValueStatus status = ValueStatus.Ok)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            // The decimal constructor takes an unsigned magnitude and a separate sign flag, so the
            // sign is removed here. Its scale is the precision: 12345 with precision 2 becomes
            // 123.45.
            if (value < 0)
                Value = new decimal(-value, 0, 0, true, (byte)precision);
            else
                Value = new decimal(value, 0, 0, false, (byte)precision);

            Status = status;
            DataType = DataType.Int32;
        }

        public ValueWithStatus(uint value, int precision, ValueStatus status = ValueStatus.Ok)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            // The cast keeps the bit pattern, and the decimal constructor reads the low word as
            // unsigned, so 3000000000 stays 3000000000.
            Value = new decimal((int)value, 0, 0, false, (byte)precision);
            DataType = DataType.UInt32;

            Status = status;
        }

        public ValueWithStatus(long value, int precision = 0, DataType dt = DataType.Int64, ValueStatus status = ValueStatus.Ok)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            var negative = value < 0;
            if (negative)
                value = -value;

            // The 64-bit magnitude is split into the decimal's low and middle 32-bit words, and
            // the high word is left at zero.
            Value = new decimal((int)(value & uint.MaxValue), (int)(value >> 32), 0, negative, (byte)precision);
            Status = status;
            DataType = dt;
        }

        public ValueWithStatus(ulong value, int precision = 0, DataType dt = DataType.UInt64, ValueStatus status = ValueStatus.Ok)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            Value = new decimal((int)(value & uint.MaxValue), (int)(value >> 32), 0, false, (byte)precision);

            Status = status;
            DataType = dt;
        }

        /// <summary>
        /// Takes the decimal as it is, only checking that its Precision() lies within 0 to
        /// MaximumPrecision, and uses the tag the caller gives.
        /// </summary>
        public ValueWithStatus(decimal value, DataType dt, ValueStatus status = ValueStatus.Ok)
        {
            var precision = value.Precision();
            if (precision >= 0 && precision <= MaximumPrecision)
            {
                Value = value;
                Status = status;
                DataType = dt;
            }
            else
                throw new ArgumentOutOfRangeException(nameof(value));
        }


        public ValueWithStatus(BigInteger value, int precision = 0, DataType dt = DataType.Int64, ValueStatus status = ValueStatus.Ok)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            var negative = value < 0;
            if (negative)
                value = -value;

            // The magnitude is masked into three 32-bit words, and any bits above 96 are dropped.
            // The double cast reinterprets each word as a signed int for the decimal constructor.
            var lo = (int)(uint)(value & uint.MaxValue);
            var mid = (int)(uint)(value >> 32 & uint.MaxValue);
            var hi = (int)(uint)(value >> 64 & uint.MaxValue);

            Value = new decimal(lo, mid, hi, negative, (byte)precision);
            Status = status;
            DataType = dt;
        }

        /// <summary>
        /// Rescales another value to a new number of decimal places and keeps its tag and status.
        /// If the precision already matches, the value is copied unchanged.
        /// </summary>
        public ValueWithStatus(ValueWithStatus other, int precision)
        {
            if (precision < 0 || precision > MaximumPrecision)
                throw new ArgumentOutOfRangeException(nameof(precision));

            DataType = other.DataType;
            Status = other.Status;
            Value = other.Value;

            var p = other.Precision;
            if (precision != other.Precision)
            {
                // Going from precision 2 to 4 multiplies the magnitude by 10 twice. Going from 4
                // to 1 divides it by 10 three times, and each integer division truncates.
                var d = Math.Abs(other.FixedPointLong);
                if (p < precision)
                {
                    for (var px = p; px < precision; px++)
                        d *= 10;
                }
                else if (p > precision)
                {
                    for (var px = p; px > precision; px--)
                        d /= 10;
                }

                // The sign comes from comparing the original value with zero, because d holds only
                // the magnitude.
                Value = new decimal((int)d, (int)(d >> 32), 0, other < 0, (byte)precision);
            }
        }
        public ValueWithStatus(string value, ValueStatus status = ValueStatus.Ok)
        {
            Status = status;
            StringValue = value;
            Value = 0;
            DataType = DataType.String;
        }


        public ValueWithStatus(byte[] value, ValueStatus status = ValueStatus.Ok)
        {
            Status = status;
            // StringValue is set to empty so that the serialiser's text check fails and the
            // byte-array branch is used.
            ByteArrayValue = value;

            StringValue = string.Empty;
            Value = 0;
            DataType = DataType.ByteArray;
        }

        public static implicit operator ValueWithStatus(BigInteger v)
            => new ValueWithStatus(v);

        public static implicit operator ValueWithStatus(int v)
            => new ValueWithStatus(v);

        public static implicit operator ValueWithStatus(decimal v)
            => new ValueWithStatus(v);

        /// <summary>
        /// The decimal cast throws OverflowException for NaN, infinities and doubles outside
        /// decimal's range.
        /// </summary>
        public static implicit operator ValueWithStatus(double v)
            => new ValueWithStatus((decimal)v);

        public static implicit operator ValueWithStatus(string v)
            => new ValueWithStatus(v);

        public static implicit operator decimal(ValueWithStatus v)
            => v.Value;

        public static implicit operator double(ValueWithStatus v)
            => v.AsDouble;

        public static implicit operator long(ValueWithStatus v)
            => v.AsLong;

        /// <summary>
        /// Truncates toward zero, so 12.9 gives 12 and -12.9 gives -12. It throws OverflowException
        /// when the value is outside int's range.
        /// </summary>
        public static implicit operator int(ValueWithStatus v)
            => v.AsInt;

        /// <summary>
        /// A null text gives "" rather than null.
        /// </summary>
        public static implicit operator string(ValueWithStatus v)
            => v.StringValue ?? "";

        public long FixedPointLong => Value.AsFixedPointLong();
        public ulong FixedPointULong => Value.AsFixedPointULong();
        public int FixedPointInt => Value.AsFixedPointInt();
        public uint FixedPointUInt => Value.AsFixedPointUInt();
        public int Precision => Value.Precision();
        public decimal Fraction => Value.Fraction();
        public int FractionAsInt => Value.FractionAsInt();

        public decimal AsDecimal => Value;
        public int AsInt => (int)decimal.Truncate(Value);
        public uint AsUInt => (uint)decimal.Truncate(Value);

        /// <summary>
        /// The decimal-to-long conversion also truncates toward zero.
        /// </summary>
        public long AsLong => (long)Value;
        public ulong AsULong => (ulong)Value;

        public bool AsBool => Value != 0;

        public double AsDouble => (double)Value;

        /// <summary>
        /// These shared instances are built through the status and int paths, so each has DataType
        /// Int32 and Value 0.
        /// </summary>
        public static ValueWithStatus Timeout { get; } = new ValueWithStatus(ValueStatus.Timeout);
        public static ValueWithStatus Unknown { get; } = new ValueWithStatus(ValueStatus.Unknown);
        public static ValueWithStatus Zero { get; } = new ValueWithStatus(0, ValueStatus.Ok);
        public static ValueWithStatus False { get; } = new ValueWithStatus(false, ValueStatus.Ok);

        internal void SerialiseValueAndDp(BigEndianBinaryWriter w)
        {
            // Non-empty text wins over DataType. A String-tagged value with null or empty text
            // goes on to the numeric path and is written as Int32 zero.
            if (!string.IsNullOrEmpty(StringValue))
            {
                w.WriteEnum(DataType.String);
                w.WriteByte(0);
                w.WriteStringWithLength16(StringValue);
                return;
            }

            if (DataType == DataType.ByteArray)
            {
                w.WriteEnum(DataType.ByteArray);
                w.WriteByte(0);
                // The byte count is written as a 16-bit length ahead of the bytes. The precision
                // byte for text and byte arrays is always 0.
                w.Write((ushort)ByteArrayValue.Length);
                w.Write(ByteArrayValue);
                return;
            }

            // The wire tag comes again from the size of Value, not from the DataType field. For
            // example, a value built as Int64 with Value 7 is written as Int32, and 3000000000.5
            // is written as UInt32 with its precision byte.
            switch (Value)
            {
                case var _ when Value > int.MaxValue && Value <= uint.MaxValue:
                    w.WriteEnum(DataType.UInt32);
                    w.WriteByte(Precision);
                    w.Write(Value.AsFixedPointUInt());
                    break;

                case var _ when Value <= int.MaxValue && Value >= int.MinValue:
                    w.WriteEnum(DataType.Int32);
                    w.WriteByte(Precision);
                    w.Write(Value.AsFixedPointInt());
                    break;

                case var _ when Value > long.MaxValue && Value <= ulong.MaxValue:
                    w.WriteEnum(DataType.UInt64);
                    w.WriteByte(Precision);
                    w.Write(Value.AsFixedPointULong());
                    break;

                default:
                    w.WriteEnum(DataType.Int64);
                    w.WriteByte(Precision);
                    w.Write(Value.AsFixedPointLong());
                    break;
            }
        }

        internal static ValueWithStatus DeserialiseStatusAndValue(BigEndianBinaryReader r)
        {
            var status = (ValueStatus)r.ReadByte();
            // Status codes the enum does not define become Unknown. Any status other than Ok
            // returns at once, so no type byte is read after it.
            status = Enum.IsDefined(typeof(ValueStatus), (byte)status) ? status : ValueStatus.Unknown;
            if (status != ValueStatus.Ok)
                return new ValueWithStatus(status);

            var typeEnum = r.ReadByte();
            var type = DataType.Unknown;

            // Undefined type codes become DataType.Unknown, and the choice of how to read the
            // payload is left to GetValue.
            if (Enum.IsDefined(typeof(DataType), typeEnum))
                type = (DataType)typeEnum;

            return r.GetValue(type, 0, ValueStatus.Ok);
        }

        internal static ValueWithStatus DeserialiseValueAndInfo(BigEndianBinaryReader r)
        {
            ValueWithStatus result;
            var status = (ValueStatus)r.ReadByte();
            // Unlike DeserialiseStatusAndValue, this method does not check the status or type
            // codes against their enums. The units byte is read only after an Ok value.
            if (status == ValueStatus.Ok)
            {
                var t = (DataType)r.ReadByte();
                result = r.GetValueAndPrecision(t);
                result.UnitsId = r.ReadByte();
            }
            else
                result = new ValueWithStatus(status);

            return result;
        }

        public static bool operator ==(ValueWithStatus a, ValueWithStatus b) => a.Equals(b);
        public static bool operator !=(ValueWithStatus a, ValueWithStatus b) => !a.Equals(b);

        /// <summary>
        /// These operators compare only the decimal and ignore status. All text and byte-array
        /// values have Value 0, so they compare as equal here.
        /// </summary>
        public static bool operator <=(ValueWithStatus a, ValueWithStatus b) => a.AsDecimal <= b.AsDecimal;
        public static bool operator >=(ValueWithStatus a, ValueWithStatus b) => a.AsDecimal >= b.AsDecimal;
        public static bool operator <(ValueWithStatus a, ValueWithStatus b) => a.AsDecimal < b.AsDecimal;
        public static bool operator >(ValueWithStatus a, ValueWithStatus b) => a.AsDecimal > b.AsDecimal;

        public override bool Equals(object obj)
        {
            return obj is ValueWithStatus other && Equals(other);
        }

        /// <summary>
        /// DataType and UnitsId are ignored here. Decimal equality ignores scale, so 1.0 equals
        /// 1.00, and byte arrays match only when they are the same reference.
        /// </summary>
        public bool Equals(ValueWithStatus other)
        {
            return other.Value == Value &&
                   other.Status == Status &&
                   other.StringValue == StringValue &&
                   other.ByteArrayValue == ByteArrayValue;
        }

        public override int GetHashCode()
        {
            return Hasher.Combine(Value, StringValue, ByteArrayValue, (int)Status);
        }

        /// <summary>
        /// Allows comparing the other object *exactly* memberwise (ideal for unit tests)
        /// </summary>
        public bool ExactEquals(ValueWithStatus? obj)
        {
            if (obj == null)
                return false;

            var other = obj.Value;
            // Precision separates 1.0 from 1.00. Arrays match by reference or by content, and a
            // null array on this side is treated as empty.
            return other.Value == Value &&
                   other.StringValue == StringValue &&
                   (other.ByteArrayValue == ByteArrayValue || (other.ByteArrayValue?.SequenceEqual(ByteArrayValue ?? Array.Empty<byte>()) ?? false)) &&
                   other.Precision == Precision &&
                   other.Status == Status &&
                   other.UnitsId == UnitsId;
        }

        public override string ToString()
        {
            if (DataType == DataType.String)
                return StringValue ?? "";

            if (DataType == DataType.ByteArray)
            {
                // The bytes 0x0A and 0xFF give "0AFF", in uppercase hex with the dashes removed.
                return BitConverter.ToString(ByteArrayValue ?? Array.Empty<byte>()).Replace("-", "");
            }

            // The output uses the current culture's decimal separator and keeps trailing zeros
            // from the scale, so 1.50 prints as "1.50" under an invariant-style culture.
            return Value.ToString(CultureInfo.CurrentCulture);
        }

        public int CompareTo(ValueWithStatus other)
        {
            // Orders first by the status enum's values, then by the decimal, and then by ordinal
            // text.
            var statusComparison = Status.CompareTo(other.Status);
            if (statusComparison != 0)
                return statusComparison;

            var valueComparison = Value.CompareTo(other.Value);
            if (valueComparison != 0)
                return valueComparison;

            return string.Compare(StringValue, other.StringValue, StringComparison.Ordinal);
        }
    }
}

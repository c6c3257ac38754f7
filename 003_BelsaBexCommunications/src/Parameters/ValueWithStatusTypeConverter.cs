/*
 * Lets TypeDescriptor-based code convert between ValueWithStatus and primitive numbers, booleans
 * and strings. Incoming values pick a ValueWithStatus constructor by their runtime type; strings
 * are parsed as decimals where possible, and NaN floats or doubles become the Timeout value.
 * Outgoing conversions read the matching As* property of the ValueWithStatus. Anything not handled
 * here falls through to the base TypeConverter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace BelsaBex.Communications.Parameters;

internal class ValueWithStatusTypeConverter : TypeConverter
{
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        // Source types not listed here get the base converter's answer instead.
        var validTypes = new HashSet<Type>
            { typeof(string), typeof(int), typeof(uint), typeof(short), typeof(ushort),
                typeof(decimal), typeof(double), typeof(long), typeof(ulong),
                typeof(byte), typeof(sbyte), typeof(bool) };

        if (validTypes.Contains(sourceType))
            return true;

        return base.CanConvertFrom(context, sourceType);
    }

    public override bool CanConvertTo(ITypeDescriptorContext? context, Type? destinationType)
    {
        // A null destination type throws here rather than being passed to the base converter.
        if (destinationType == null)
            throw new ArgumentNullException(nameof(destinationType));

        var validTypes = new HashSet<Type>
            { typeof(string), typeof(int), typeof(decimal), typeof(double), typeof(long), typeof(bool) };

        if (validTypes.Contains(destinationType))
            return true;

        return base.CanConvertTo(context, destinationType);
    }

    public override object? ConvertTo(ITypeDescriptorContext? context, CultureInfo? culture, object? value, Type? destinationType)
    {
        // Only a ValueWithStatus source is handled here; any other value, or a destination type
        // with no branch below, goes to the base ConvertTo.
        if (value is ValueWithStatus vws)
        {
            // Uses the ValueWithStatus ToString override, so the culture argument has no effect on
            // this branch.
            if (destinationType == typeof(string))
                return value.ToString();

            if (destinationType == typeof(int))
                return vws.AsInt;

            if (destinationType == typeof(decimal))
                return vws.AsDecimal;

            if (destinationType == typeof(double))
                return vws.AsDouble;

            if (destinationType == typeof(long))
                return vws.AsLong;

            if (destinationType == typeof(ulong))
                return vws.AsULong;

            if (destinationType == typeof(bool))
                return vws.AsBool;
        }

        return base.ConvertTo(context, culture, value, destinationType);
    }

    public override object ConvertFrom(ITypeDescriptorContext? context, CultureInfo? culture, object value)
    {
        // uint, long and ulong values go to constructors that take 0 as a second argument. For
        // strings, NumberStyles.Number allows thousands separators, so "1,234.5" under an en-US
        // culture becomes the number 1234.5m, while text that fails to parse, such as "abc", is
        // kept as a string value. A null value or any other type reaches the last arm and throws
        // ArgumentException.
        return value switch
        {
            int intValue => new ValueWithStatus(intValue),
            uint uintValue => new ValueWithStatus(uintValue, 0),
            short shortValue => new ValueWithStatus(shortValue),
            ushort ushortValue => new ValueWithStatus(ushortValue),
            decimal decimalValue => new ValueWithStatus(decimalValue),
            long longValue => new ValueWithStatus(longValue, 0),
            ulong ulongValue => new ValueWithStatus(ulongValue, 0),
            bool boolValue => new ValueWithStatus(boolValue),
            byte byteValue => new ValueWithStatus(byteValue),
            sbyte sbyteValue => new ValueWithStatus(sbyteValue),
            string stringValue => decimal.TryParse(stringValue, NumberStyles.Number, culture ?? CultureInfo.CurrentCulture, out var number)
                ? new ValueWithStatus(number)
                : new ValueWithStatus(stringValue),
            float floatValue => HandleFloat(floatValue),
            double doubleValue => HandleDouble(doubleValue),
            _ => throw new ArgumentException("Cannot convert value to ValueWithStatus type.")
        };
    }

    /// <summary>
    /// Convert.ToDecimal keeps at most 7 significant digits of a float, so 0.1f becomes 0.1m, and
    /// it throws OverflowException for infinities or values beyond the decimal range.
    /// </summary>
    private static ValueWithStatus HandleFloat(float f)
    {
        // NaN should be converted to Timeout ValueWithStatus, as the calculation will be invalid otherwise.
        return float.IsNaN(f) ? ValueWithStatus.Timeout : new ValueWithStatus(Convert.ToDecimal(f));
    }
    /// <summary>
    /// Convert.ToDecimal keeps at most 15 significant digits of a double, and it throws
    /// OverflowException for infinities or values beyond the decimal range.
    /// </summary>
    private static ValueWithStatus HandleDouble(double d)
    {
        // NaN should be converted to Timeout ValueWithStatus, as the calculation will be invalid otherwise.
        return double.IsNaN(d) ? ValueWithStatus.Timeout : new ValueWithStatus(Convert.ToDecimal(d));
    }
}

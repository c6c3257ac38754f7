/*
 * Splits decimals into whole and fractional parts and converts them to ints, Version objects or
 * raw fixed-point integers. The AsFixedPoint methods read the unscaled 96-bit mantissa from
 * decimal.GetBits and ignore the scale, so 12.34m gives 1234. Each one throws OverflowException
 * when the mantissa words or the value fall outside the target type.
 */
using System;

#nullable enable

namespace BelsaBex.Communications.Extensions;

public static class DecimalExtensions
{
    /// <summary>
    /// Returns the stored scale, so trailing zeros count: 1.50m gives 2, while 1.5m gives 1.
    /// </summary>
    public static int Precision(this decimal d)
    {
        return d.Scale;
    }

    /// <summary>
    /// Truncates toward zero: 2.7 gives 2 and -2.7 gives -2.
    /// </summary>
    public static decimal WholePart(this decimal d)
    {
        return decimal.Truncate(d);
    }

    /// <summary>
    /// Keeps the sign of d: 2.7 gives 0.7 and -2.7 gives -0.7.
    /// </summary>
    public static decimal Fraction(this decimal d)
    {
        return d - d.WholePart();
    }

    /// <summary>
    /// Takes two fraction digits as the minor number and truncates the rest. 1.05 gives 1.5, 1.5
    /// gives 1.50, and 1.056 gives 1.5. Negative input yields negative components, which the
    /// Version constructor rejects with ArgumentOutOfRangeException.
    /// </summary>
    public static Version AsVersion(this decimal d)
    {
        var whole = (int) d.WholePart();
        var dec = (int) (d.Fraction() * 100); // Don't abs because the fraction operation creates a residual minus for negative
        return new Version(whole, dec);
    }

    /// <summary>
    /// Mathematical conversion of non negative value
    /// </summary>
    /// <param name="d"></param>
    /// <returns></returns>
    public static int AsInt(this decimal d)
    {
        // The explicit cast truncates and throws OverflowException when the whole part is outside
        // the int range.
        return (int) d.WholePart();
    }

    /// <summary>
    /// Turns the fraction digits of |d| into an int by multiplying by 10 to the power of the scale.
    /// 12.345m gives 345, and -1.50m gives 50 rather than 5. Scales above nine can exceed int and
    /// make the cast throw.
    /// </summary>
    public static int FractionAsInt(this decimal d)
    {
        decimal fractionPart = 1;
        var abs = Math.Abs(d); // Abs to avoid residual minus from taking fractions
        for (var _ = 0; _ < d.Precision(); _++)
        {
            fractionPart *= 10;
        }

        return (int) ((abs - abs.WholePart()) * fractionPart);
    }

    /// <summary>
    /// The low word bits[0] and the middle word bits[1] form the unsigned magnitude. A nonzero high
    /// word bits[2] needs more than 64 bits, so it is rejected first.
    /// </summary>
    public static long AsFixedPointLong(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 64-bit signed");

        if (v < new decimal(long.MinValue) || v > new decimal(long.MaxValue))
            throw new OverflowException("Value can't fit in 64-bit signed");
        var ret = ((long) (uint) bits[1] << 32) + (uint) bits[0];
        // The mantissa is stored without a sign, so the sign is reapplied from v: -12.34m gives
        // -1234.
        return v < decimal.Zero ? -ret : ret;
    }
    
    public static ulong AsFixedPointULong(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 64-bit unsigned");

        if (v < decimal.Zero || v > new decimal(ulong.MaxValue))
            throw new OverflowException("Value can't fit in 64-bit unsigned");

        return ((ulong) bits[1] << 32) + (uint) bits[0];
    }

    /// <summary>
    /// Both upper mantissa words must be zero. The sign comes from bit 31 of the flags word
    /// bits[3], so -2.5m, with mantissa 25, returns -25.
    /// </summary>
    public static int AsFixedPointInt(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 32-bit signed");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 32-bit signed");

        if (v < new decimal(int.MinValue) || v > new decimal(int.MaxValue))
            throw new OverflowException("Value can't fit in 32-bit signed");

        return (bits[3] & 0x80000000) == 0 ? bits[0] : -bits[0];
    }

    public static uint AsFixedPointUInt(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 32-bit unsigned");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 32-bit unsigned");

        if (v < decimal.Zero || v > new decimal(uint.MaxValue))
            throw new OverflowException("Value can't fit in 32-bit unsigned");

        return (uint) bits[0];
    }

    public static ushort AsFixedPointUShort(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 16-bit unsigned");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 16-bit unsigned");

        if (v < decimal.Zero || v > new decimal(ushort.MaxValue))
            throw new OverflowException("Value can't fit in 16-bit unsigned");

        return (ushort) bits[0];
    }

    public static short AsFixedPointShort(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 16-bit signed");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 16-bit signed");

        if (v < new decimal(short.MinValue) || v > new decimal(short.MaxValue))
            throw new OverflowException("Value can't fit in 16-bit signed");

        return ((bits[3] & 0x80000000) == 0) ? (short) bits[0] : (short) -bits[0];
    }

    /// <summary>
    /// The unsigned variants reject negatives by value and return the low mantissa word, so 2.55m
    /// gives 255.
    /// </summary>
    public static byte AsFixedPointByte(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 8-bit unsigned");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 8-bit unsigned");

        if (v < decimal.Zero || v > new decimal(byte.MaxValue))
            throw new OverflowException("Value can't fit in 8-bit unsigned");

        return (byte) bits[0];
    }

    public static sbyte AsFixedPointSByte(this decimal v)
    {
        var bits = decimal.GetBits(v);
        if (bits[2] != 0)
            throw new OverflowException("Value can't fit in 8-bit signed");
        if (bits[1] != 0)
            throw new OverflowException("Value can't fit in 8-bit signed");

        if (v < new decimal(sbyte.MinValue) || v > new decimal(sbyte.MaxValue))
            throw new OverflowException("Value can't fit in 8-bit signed");

        return ((bits[3] & 0x80000000) == 0) ? (sbyte) bits[0] : (sbyte) -bits[0];
    }
}

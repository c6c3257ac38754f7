#nullable enable

namespace BelsaBex.Communications.Extensions;

public static class IntExtensions
{
    /// <summary>
    /// Switches Big Endian to Little Endian or the reverse order for a 32bit number
    /// </summary>
    /// <remarks>Can also convert a little Endian unsigned integer to big Endian format</remarks>
    /// <param name="value"></param>
    /// <returns></returns>
    public static uint ReverseEndianness(this uint value)
    {
        // Moves each byte to the mirror position, so 0x11223344 becomes 0x44332211. Applying it
        // twice gives back the input.
        return ((value & 0x000000FF) << 24) |
               ((value & 0x0000FF00) << 8) |
               ((value & 0x00FF0000) >> 8) |
               ((value & 0xFF000000) >> 24);
    }

    /// <summary>
    /// A quick helper to swap between Big Endian and Little Endian. This method actually
    /// converts the <paramref name="value">value</paramref> to the other type. For example,
    /// if <paramref name="value">value</paramref> is in Big Endian format, this method will
    /// convert it to Little Endian format and vice-versa.
    /// </summary>
    /// <param name="value">The integer to represent in a different Endian format.</param>
    public static ushort ReverseEndianness(this ushort value)
    {
        // Swaps the two bytes, so 0x1234 becomes 0x3412.
        return (ushort) (((value & 0xFF) << 8) |
                         ((value & 0xFF00) >> 8));
    }
}

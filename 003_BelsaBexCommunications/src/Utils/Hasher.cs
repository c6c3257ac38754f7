using System;
using System.Diagnostics.CodeAnalysis;

namespace BelsaBex.Communications.Utils;

/// <summary>
/// Builds a combined hash code from several values in one call, for use inside GetHashCode
/// overrides.
/// </summary>
public static class Hasher
{
    /// <summary>
    /// Automatic hasher for any number of objects.
    /// Created to reduce the amount of boilerplate code to create a hash
    /// </summary>
    /// <param name="objs">The objects to combine</param>
    [SuppressMessage("Design", "RCS1191:Declare enum value as combination of names", Justification =
        "Keep the value more explicit for better portability")]
    public static int Combine(params object[]? objs)
    {
        // Passing null for the params array itself throws. A null element inside the array is
        // allowed and counts as zero.
        if (objs == null)
        {
            throw new ArgumentNullException(nameof(objs));
        }

        // Fixed seed and multiplier. The result therefore depends on the order of the values, so
        // Combine(a, b) usually differs from Combine(b, a).
        int hash = 1430287;
        // ReSharper disable once LoopCanBePartlyConvertedToQuery
        foreach (var obj in objs)
        {
            var curHash = obj?.GetHashCode() ?? 0;
            // Overflow wraps around here instead of throwing, even when the project is built with
            // checked arithmetic.
            hash = unchecked(hash * 7302013 + curHash);
        }

        return hash;
    }
}

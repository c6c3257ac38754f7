/*
 * Formats a TimeSpan in hours, minutes, seconds or milliseconds, with at most three decimals in
 * the current culture.
 */
using System;
using System.Globalization;

namespace BelsaBex.Ots.Extensions
{
    public static class TimeSpanExtension
    {
        /// <summary>
        /// The time in the largest unit it fills, e.g. "500 ms", "1.5 s", "2 min", "1 h".
        /// </summary>
        public static string GetTimeString(this TimeSpan time)
        {
            // The unit is chosen by magnitude, but the signed Total value is printed, so -90
            // seconds gives "-1.5 min".
            TimeSpan length = time.Duration();
            if (length >= TimeSpan.FromHours(1))
            {
                return Format(time.TotalHours, "h");
            }
            if (length >= TimeSpan.FromMinutes(1))
            {
                return Format(time.TotalMinutes, "min");
            }
            if (length >= TimeSpan.FromSeconds(1))
            {
                return Format(time.TotalSeconds, "s");
            }
            return Format(time.TotalMilliseconds, "ms");
        }

        /// <summary>
        /// "0.###" drops trailing zeros, so 2.50 hours shows as "2.5 h".
        /// </summary>
        private static string Format(double value, string unit)
            => value.ToString("0.###", CultureInfo.CurrentCulture) + " " + unit;
    }
}

/*
 * Converts a hexadecimal string, with an optional trailing h or leading 0x, to an int.
 */
using System;

namespace BelsaBex.Antlr.Parsers
{
   static class TalleVex
   {
      internal static int ParseHexValue(string hex)
      {
         if (string.IsNullOrEmpty(hex))
            throw new ArgumentNullException(nameof(hex), "Input string cannot be null or empty.");

         // The suffix goes first, so "0x1Fh" becomes "0x1F", then "1F", which gives 31.
         if (hex.EndsWith("h"))
            hex = hex.Remove(hex.Length - 1);

         if (hex.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            hex = hex.Substring(2);

         return Convert.ToInt32(hex, 16);
      }
   }
}

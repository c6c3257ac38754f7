using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelsaBex.Communications.Utils
{
    /// <summary>
    /// A drive uses an unusual character encoding scheme when displaying numeric values on the drive itself.  It has a 7 segment display (8, including decimal point) and the numeric values 0-7 are thus encoded as 
    /// the same character as the ASCII character they most resemble (e.g. '1', '2', '7').  Rather than have 9 unused character codes (eight 0-7 and one for the decimal point), the drive uses these for positional values of the
    /// decimal point. The characters are shifted by one so that what one might think of as a value of one (zero not being entirely representable in ASCII) is instead handled by the highest order bits. Data is thus stored in a utf-64
    /// value that is encoded LSB first, decimal point mask, then the shifted value. This class performs translation between the two formats.
    /// </summary>
    public static class DriveStringDecoder
    {
        /// <summary>
        /// Low seven bits hold the character; code 0x7F stands for the digit '8'.
        /// </summary>
        const byte AsciiMask = 0x7F;
        /// <summary>
        /// High bit marks a decimal point shown after that character.
        /// </summary>
        const byte DecimalPointFlag = 0x80;
        /// <summary>
        /// Translates the ulong (utf-64) value passed back from the drive into a string representation for human consumption
        /// </summary>
        /// <param name="value">The unsigned long value containing an 8 byte string representation from the drive.</param>
        public static string GetString(ulong value)
        {
            byte[] values;
            // Bytes are handled least significant first, so on big-endian hosts the order is
            // reversed to match.
            if (BitConverter.IsLittleEndian)
            {
                values = BitConverter.GetBytes(value);
            }
            else
            {
                values = BitConverter.GetBytes(value).Reverse().ToArray();
            }

            StringBuilder stringBuilder = new StringBuilder();
            foreach (byte val in values)
            {
                AddToString(val, stringBuilder);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Translates a string into a numerica ulong value suitable for sending to the drive
        /// </summary>
        /// <param name="stringValue">a string representation of the value we want to send to the drive</param>
        /// <returns>a ulong (utf-64) numeric representation of the passed value that can be sent to the drive</returns>
        public static ulong GetNumeric(string stringValue)
        {
            if (stringValue == null)
            {
                return 0;
            }

            List<byte> values = new List<byte>();
            for (int i = 0; i < stringValue.Length; i++)
            {
                char c = stringValue[i];
                byte b = (byte)c;
                switch (c)
                {
                    case '.':
                        // A point after a character sets the high bit on the previous byte, e.g.
                        // "1.5" packs '1'|0x80 then '5'; a leading point or one following a lone
                        // point is stored as its own 0x80 byte.
                        if (i != 0)
                        {
                            int last = values.Count - 1;
                            if (values[last] != DecimalPointFlag)
                            {
                                values[values.Count - 1] |= 0x80;
                                continue;
                            }
                        }

                        b = 0x80;
                        break;
                    case '8':
                        b = AsciiMask;
                        break;
                }

                // At most eight bytes fit in the ulong; later characters are dropped.
                if (values.Count >= 8)
                {
                    break;
                }

                values.Add(b);
            }

            if (!BitConverter.IsLittleEndian)
            {
                values.Reverse();
            }

            // Short strings are padded with zero bytes, which GetString skips, e.g. "12" gives
            // 0x3231.
            while (values.Count < 8)
            {
                values.Add(0);
            }

            return BitConverter.ToUInt64(values.ToArray(), 0);
        }

        private static void AddToString(byte b, StringBuilder sb)
        {
            char newChar = (char)(b & AsciiMask);
            if (newChar == AsciiMask)
            {
                newChar = '8';
            }
            if (newChar == 0)
            {
                // Zero bytes are padding and add nothing to the text, though a set point bit on
                // them still appends '.'.
                sb.Append(string.Empty);
            }
            else
            {
                sb.Append(newChar);
            }

            if ((b & DecimalPointFlag) > 0)
            {
                sb.Append('.');
            }
        }
    }
}

using System;
using System.Text;
using System.Text.RegularExpressions;

namespace BelsaBex.Communications.Messages.OptibusAscii;

internal static class OptibusUtilities
{
  /// <summary>
  /// Converts an integer value into its ascii equivalent.  NB - this isn't just int to string as
  /// the optibus message has each nibble sent as an individual ascii value, so 37 in hex ends up as two 
  /// separate ascii values which take up 2 bytes - '3' then '7' with no termination or delimination.  The
  /// client is then expected to know that the bytes represent nibbles that should therefore be combined into
  /// a set of 2 nibbles which would be say a byte - so 37 would be expected to be hex, whereas if it were 
  /// base 10 the message wouldn't convert to a byte, as 37 is greater than the value an unsigned byte can hold.
  /// </summary>
  /// <param name="value">integer value to covert to ascii</param>
  /// <param name="asciiByteArrayLength">Optibus messages are of fixed length.  E.g. 2 ascii chars for an unsigned byte,
  /// so in that case the client would supply 2 here.  If the number represented by the int value is greater 
  /// than the size being converted to (i.e. requires more ascii characters, which normally alter the entire 
  /// message length makeup), the array will be truncated.
  /// </param>
  public static byte[] IntToAsciiBytes(long value, int asciiByteArrayLength)
  {
    return OptibusUtilities.UlongToAsciiBytes((ulong)value, asciiByteArrayLength);
  }

  public static int AsciiBytesToInt(IEnumerable<byte> bytes, int numberBase = 16)
  {
    var asciiString = Encoding.ASCII.GetString(bytes.ToArray());
    return Convert.ToInt32(asciiString, numberBase);
  }

  public static UInt64 AsciiBytesToUlong(IEnumerable<byte> bytes, int numberBase = 16)
  {
    var asciiString = Encoding.ASCII.GetString(bytes.ToArray());
    return Convert.ToUInt64(asciiString, numberBase);
  }

  public static byte[] UlongToAsciiBytes(ulong value, int asciiByteArrayLength)
  {
    // The format pads to at least asciiByteArrayLength uppercase hex digits. Substring then keeps
    // the rightmost digits: 0x1234 with length 2 gives "34".
    var asciiString = value.ToString($"X{asciiByteArrayLength}");
    asciiString = asciiString.Substring(asciiString.Length - asciiByteArrayLength); // Truncate if necessary
    return Encoding.ASCII.GetBytes(asciiString);
  }

  public static string UnicodeBytesToString(this IEnumerable<byte> bytes)
  {
    var realBytes = bytes.ToArray();
    var result = new StringBuilder();
    for (int index = 0, len = realBytes.Length; index < len; index += 2)
    {
      // Each pair of characters decodes to one character, so an odd-length input reads past the
      // end of the array.
      if (realBytes[index] > '9') // In order to allow for A-F in hex. 
        realBytes[index] -= 7; // 65 - 58
      if (realBytes[index + 1] > '9') // In order to allow for A-F in hex. 
        realBytes[index + 1] -= 7; // 'A' - 10.  'B' - 11, etc.
      var ch = (char)((realBytes[index] << 4 | (realBytes[index + 1] & 0xF)) & 0xFF);
      // Zero bytes are dropped, so padding inside or after the text disappears; surrounding
      // whitespace is trimmed after the loop.
      if (ch != 0) result.Append(ch);  // ignore null chars, and empty space
    }
    return result.ToString().Trim();    
  }

  /// <summary>
  /// Gets the string of bytes interpreting as hex.  However, hex needs redefined if not Latin based.  (as Russian is Cyrillic for example)
  /// </summary>
  public static string AsciiBytesToString(IEnumerable<byte> bytes, int languageCode)
  {
    // Table entries before redefinePos are skipped in the search. Russian searches from entry 132,
    // Greek from 144, and any other code from 0.
    var redefinePos = 0;
    if (languageCode == 10)
    {
      // Russian
      redefinePos = 132;
    }
    else if (languageCode == 8)
    {
      // Greek
      redefinePos = 144;
    }
    else if (languageCode == 6)
    {
      // US English
      redefinePos = 0;
    }

    var realBytes = Encoding.ASCII.GetString(bytes.ToArray());
    var result = new StringBuilder();
    for (int index = 0, len = realBytes.Length; index < len; index += 2)
    {
      var ch = (char)int.Parse(realBytes[index].ToString() + realBytes[index + 1], System.Globalization.NumberStyles.HexNumber);

      // If the character is over the latin max, then run through the unicode code translation to make us the correct char
      if (((ch >= 128) && (ch <= 191)) || (ch == 208) || (ch == 215) || (ch == 247))
      {
        for (int i = 0; i < OLEDCodes.Length; i += 2)
        {
          // Entries are stored as pairs of (unicode, device code). The first pair at or after
          // redefinePos whose device code matches wins, so order in the table matters where codes
          // repeat.
          if ((OLEDCodes[i + 1] == ch) && (i >= redefinePos))
          {
            ch = (char)OLEDCodes[i];
            break;
          }
        }
      }

      result.Append(ch);
    }
    // Only NUL characters are trimmed here, unlike UnicodeBytesToString, which also trims
    // whitespace.
    return result.ToString().Trim((char)0);

  }

  #region OLED Unicode characters (ASCII Codes)
  static private int[] OLEDCodes = new [] {
      1040, 65, // A
      1072, 97, // a
      1041, 130, // Б
      1073, 131, // б
      1042, 66, // В
      1074, 132, // в
      1043, 133, // Г
      1075, 114, // г (small)
      1044, 134, // Д
      1076, 135, // д
      1045, 69, // Е
      1077, 101, // е
      1046, 136, // Ж
      1078, 137, // ж
      1047, 138, // З
      1079, 139, // з
      1048, 145, // И
      1080, 146, // и
      1049, 147, // Й
      1081, 148, // й
      1050, 75, // К
      1082, 149, // к
      1051, 150, // Л
      1083, 151, // л
      1052, 77, // М
      1084, 152, // м
      1053, 72, // Н
      1085, 153, // н
      1054, 79, // О
      1086, 111, // о
      1055, 154, // П
      1087, 155, // п
      1056, 80, // Р
      1088, 112, // р
      1057, 67, // С
      1089, 99, // с
      1058, 84, // Т
      1090, 156, // т
      1091, 121, // у = y(small)
      1059, 121, // У = y(small)
      1060, 161, // Ф
      1092, 162, // ф
      1061, 88, // Х = x(small)
      1093, 120, // х = x(small)
      1062, 163, // Ц
      1094, 164, // ц
      1063, 165, // Ч
      1095, 166, // ч
      1064, 167, // Ш
      1096, 168, // ш
      1065, 169, // Щ
      1097, 170, // щ
      1098, 171, // ъ
      1066, 171, // Ъ
      1099, 172, // ы
      1067, 172, // Ы
      1068, 98, // Ь = b(small)
      1100, 208, // ь
      1069, 174, // Э
      1101, 175, // э
      1070, 142, // Ю
      1102, 158, // ю
      1071, 215, // Я = x(small = ×)
      1103, 247, // я
      1025, 69, // Ё
      1105, 101, // ё = e(small)
        286, 186, // Ğ
        287, 187, // ğ
        304, 189, // İ
        305, 188, // ı
        350, 190, // Ş
        351, 191, // ş
        260, 176, // Ą
        261, 177, // ą
        262, 178, // Ć
        263, 179, // ć
        280, 180, // Ę
        281, 181, // ę
        321, 182, // Ł
        322, 183, // ł
        323, 184, // Ń
        324, 185, // ń
        346, 186, // Ś
        347, 187, // ś
        377, 188, // Ź
        378, 189, // ź
        379, 190, // Ż
        380, 191  // ż
  };

  static public int[] StringToIntArray(this string stringValue, int intArrayLength)
  {
    var result = new List<int>();
    if (!string.IsNullOrEmpty(stringValue)) 
    {
      for (int i = 0, len = stringValue.Length; i < len; i += 2)
      {
        // Force the bytes back to what they would have been before the string conversion 
        var characterToAdd = (int)(stringValue[i] << 8); 
        if (i + 1 < len) 
        {
          characterToAdd += stringValue[i + 1];
        }
        result.Add(characterToAdd);
      }
    }
    // Manage difference between set value length and the realized length of the collection as represented by the hex string
    if (result.Count < intArrayLength)
      result.AddRange(Enumerable.Repeat<int>(0, intArrayLength - result.Count));
    else if (result.Count > intArrayLength)
    {
      var numberToRemove = result.Count - intArrayLength;
      result.RemoveRange(result.Count - numberToRemove, numberToRemove);
    }
    return result.ToArray();
  }

  public static string IntArrayToString(this IEnumerable<int> intValues)
  {
    var intArray = intValues as int[] ?? intValues.ToArray();
    var result = new StringBuilder();
    foreach (int intValue in intArray)
    {
      result.Append(Convert.ToChar((intValue >> 8) & 0xFF));
      result.Append(Convert.ToChar(intValue & 0xFF));
    }
    // Characters outside 0x20 to 0x7F are removed, including the NULs left by zero padding.
    Regex rx = new Regex("[^\\u0020-\\u007F]+");    // This is used to only allow alpha numeric, punctuation and marks, which is all the additional Optibus character set C1Decoder can cope with
    return rx.Replace(result.ToString(), String.Empty).TrimEnd();
  }

  #endregion

  #region Byte array creators
  static public byte[] StringToAsciiBytes(string stringValue, int asciiByteArrayLength)
  {
    var result = new List<byte>();
    if (!string.IsNullOrEmpty(stringValue)) 
    {
      foreach (var character in stringValue)
      {
        // Each character becomes 2 hex characters of its low byte, so code points above 255 lose
        // their high bits.
        result.AddRange(OptibusUtilities.IntToAsciiBytes(character, 2));
      }
    }
    // Manage difference between set value length and the realized length of the collection as represented by the hex string
    if (result.Count < asciiByteArrayLength)
      result.AddRange(Enumerable.Repeat((byte)'0', asciiByteArrayLength - result.Count));
    else if (result.Count > asciiByteArrayLength)
    {
      var numberToRemove = result.Count - asciiByteArrayLength;
      // The count is rounded up to an even number so that no hex pair is split; an odd
      // asciiByteArrayLength therefore yields one byte fewer than requested.
      if ((numberToRemove % 2) != 0)
        numberToRemove++; // Ascii nibbles means 2 chars, need to remove correct number
      result.RemoveRange(result.Count - numberToRemove, numberToRemove);
    }
    return result.ToArray();
  }

  public static byte[] ConvertIntToBytes(int input, int bytesCount)
  {
    var values = new byte[bytesCount];

    for (var i = 0; i < bytesCount; i++)
    {
      // The output is big-endian: 0x1234 with a count of 2 gives {0x12, 0x34}. Bits beyond
      // bytesCount bytes are dropped.
      values[(bytesCount - i) - 1] = (byte)((input >> (8 * i)) & 0xFF);
    }

    return values;
  }

  public static int ConvertBytesToInt(params byte[] bytes)
  {
    var result = 0;

    for (var i = 0; i < bytes.Length; i++)
    {
      // The bytes are read big-endian; more than 4 bytes overflow int silently.
      result *= 256;
      result += bytes[i];
    }

    return result;
  }

  public static ushort ConvertBytesToWord(byte upper, byte lower)
  {
    return (ushort)((upper << 8) + lower);
  }
  #endregion

  /// <summary>
  /// CR (13) and 0xFF are accepted alongside printable characters 32 to 126.
  /// </summary>
  public static bool IsAscii(IEnumerable<byte> messageBytes) => messageBytes.All(b => b is >= 32 and <= 126 or 13 or 255);
  public static bool IsAscii(in byte[] messageBytes, int count)
  {
    if (count < 0)
    {
      throw new ArgumentOutOfRangeException(nameof(count));
    }
    if (count > messageBytes.Length)
    {
      throw new ArgumentOutOfRangeException(nameof(count), "Count is greater than the number of elements in messageBytes.");
    }

    for (int i = 0; i < count; i++)
    {
      byte b = messageBytes[i];
      if (b is >= 32 and <= 126 or 13 or 255)
      {
      }
      else
      {
        return false;
      }
    }

    return true;
  }
}

using System.Text;

namespace BelsaBex.Communications.Messages.OptibusAscii;

internal class AsciiReader : BinaryReader
{
  public AsciiReader(byte[] data) : base(new MemoryStream(data), Encoding.ASCII)
  {
  }

  public override byte ReadByte()
  {
    // All numbers on optibus are read in as 2 separate ascii bytes and then combined.
    // So for example the byte '25' is represented in byte form as eg '32' and '35', 
    // which is the ascii form of '2' and '5', then these 2 values are combined to make the number.
    var b = InternalRead(2);
    // Subtracting 7 closes the gap between '9' and 'A', so 'A' (65) becomes 58, whose low nibble
    // is 10. Only uppercase hex gives the right nibble here.
    if (b[0] > '9') b[0] -= 7; // 'A' - 10.  'B' - 11, etc.
    if (b[1] > '9') b[1] -= 7;

    // Only the low nibble of the second character is kept; the first is shifted, so "25" gives
    // 0x25.
    return (byte)((b[0] << 4) | (b[1] & 0xF));
  }

  public override sbyte ReadSByte()
  {
    return (sbyte)ReadByte();
  }

  public override ushort ReadUInt16()
  {
    // The high byte is read first, so the encoding is big-endian: "1234" gives 0x1234.
    return (ushort)((ReadByte() << 8) + ReadByte());
  }

  public int ReadInt24()
  {
    return (ReadUInt16() << 8) + ReadByte();
  }

  public override int ReadInt32()
  {
    return (ReadInt24() << 8) + ReadByte();
  }

  public override ulong ReadUInt64()
  {
    // The low half is cast to uint so that a set top bit is not sign-extended into the upper 32
    // bits.
    return ((ulong)ReadInt32() << 32) + (uint)ReadInt32();
  }

  /// <summary>
  /// Read a string that is hex encoded
  /// </summary>
  /// <param name="length">The number of bytes to read (each character takes 2 bytes in the array)</param>
  public string ReadAsciiString(int length) =>  OptibusUtilities.UnicodeBytesToString(InternalRead(length));

  public T ReadEnumByte<T>() where T : Enum => (T)(object)ReadByte();

  private byte[] InternalRead(int numBytes)
  {
    if (numBytes <= 0)
    {
      throw new ArgumentException("Too few bytes requested", nameof(numBytes));
    }
    // This check runs before the read so that a short buffer fails with an ArgumentException
    // instead of returning a partial value.
    if (BaseStream.Position + numBytes > BaseStream.Length)
    {
      throw new ArgumentException("Too many bytes requested", nameof(numBytes));
    }

    var buffer = new byte[numBytes];
    var numRead = BaseStream.Read(buffer, 0, numBytes);
    if (numRead != numBytes)
    {
      throw new EndOfStreamException();
    }

    return buffer.Take(numRead).ToArray();
  }
}

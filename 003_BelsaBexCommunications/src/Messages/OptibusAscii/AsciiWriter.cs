/*
 * Builds an outgoing message as fixed-width uppercase hex text. Each value is turned into ASCII
 * hex digits of a set width and appended to an in-memory stream, and Serialise returns everything
 * written so far.
 */
namespace BelsaBex.Communications.Messages.OptibusAscii;

internal class AsciiWriter: BinaryWriter
{
  public AsciiWriter() : base(new MemoryStream())
  {
  }

  public void WriteByte(long value) => Write((byte)value);
  public void WriteUInt16(long value) => Write((ushort)value);
  /// <summary>
  /// Values wider than their width keep only their lowest digits. A negative short of -1 is widened
  /// to sixteen F digits, and only the last four, "FFFF", are written.
  /// </summary>
  public void WriteInt24(int value) => Write(value, 6);
  public override void Write(byte value) => Write(value, 2);
  public override void Write(ushort value) => Write(value, 4);
  public override void Write(short value) => Write(value, 4);
  public override void Write(int value) => Write(value, 8);

  public override void Write(ulong value)
  {
    var bytes = OptibusUtilities.UlongToAsciiBytes(value, 16);
    OutStream.Write(bytes, 0, bytes.Length);
  }

  private void Write(int value, int length)
  {
    var bytes = OptibusUtilities.IntToAsciiBytes(value, length);
    OutStream.Write(bytes, 0, bytes.Length);
  }

  public void WriteString(string value, int maxLength)
  {
    var bytes = OptibusUtilities.StringToAsciiBytes(value, maxLength);
    OutStream.Write(bytes, 0, bytes.Length);
  }

  /// <summary>
  /// Serialise the values entered as bytes.
  /// </summary>
  public byte[] Serialise() => (BaseStream as MemoryStream)?.ToArray() ?? [];
}

/*
 * Parses a 42-byte bulk reply. The base constructor runs first, then the length and command number
 * are checked, and the reader yields a one-byte index followed by eight 16-bit parameter values,
 * each taken from four hex characters.
 */
using BelsaBex.Communications.Exceptions;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2;

internal abstract class OptibusMessageGen2BulkReceive : OptibusMessageGen2Receive
{
  protected OptibusMessageGen2BulkReceive(IReadOnlyCollection<byte> messageBytes, int commandNumber) : base(messageBytes)
  {
    // Also check it wasn't an error message
    if (!CheckLength(MessageLength))
    {
      throw new OptibusLengthException(MessageLength, messageBytes.Count, SmallestResponseLength());
    }
    CheckCommandNumber(commandNumber);

    Index = Reader.ReadByte();
    ParameterValues = new int[8];
    for (var i = 0; i < 8; i++)
    {
      ParameterValues[i] = Reader.ReadUInt16();
    }
  }

  public sealed override int MessageLength => 42;
  public int Index { get; }
  internal IEnumerable<byte> Data => MessageBytes.GetRange(7, 32);
  public int[] ParameterValues {get;}
}

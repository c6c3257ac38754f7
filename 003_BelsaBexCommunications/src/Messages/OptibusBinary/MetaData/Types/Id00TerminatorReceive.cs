namespace BelsaBex.Communications.Messages.OptibusBinary.MetaData.Types;

internal class Id00TerminatorReceive : MetaDataReceive
{
  /// <summary>
  /// A terminator has no data bytes, so its expected data length is zero.
  /// </summary>
  public static new int ExpectedDataLength => 0;

  /// <summary>
  /// The metadata id of a terminator.
  /// </summary>
  public static new byte Id => (byte)MetaDataId.Terminator;

  public Id00TerminatorReceive(byte[] metaDataBytes) : base(metaDataBytes) {}
}

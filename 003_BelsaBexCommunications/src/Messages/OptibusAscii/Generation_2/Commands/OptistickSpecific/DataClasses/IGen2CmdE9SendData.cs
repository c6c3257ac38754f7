namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses;

/// <summary>
///     12-byte data wrapper that holds differing data structures, depending on the
///     context in which the Optistick command is used. 
/// </summary>
internal interface IGen2CmdE9SendData
{
  /// <summary>
  /// Implementations must produce the fixed 12-byte block described above, whatever structure they
  /// hold.
  /// </summary>
  byte[] Serialise();
}

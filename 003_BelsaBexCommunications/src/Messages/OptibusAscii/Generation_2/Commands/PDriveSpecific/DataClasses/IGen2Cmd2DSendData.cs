namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.PDriveSpecific.DataClasses;

/// <summary>
///     Interface providing interface to serialise and store information for use in building commands to be sent to a P2,E2,E3, etc 
///     Optibus board.
/// </summary>
internal interface IGen2Cmd2DSendData
{
  /// <summary>
  /// Returns the data bytes to embed in the outgoing command; the length is set by each
  /// implementation.
  /// </summary>
  byte[] Serialise();
}

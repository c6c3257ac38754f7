namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Programming;

/// <summary>
///     Extended interface from IOptibusMessageSend - has methods that allow it to be passed to
///     the SendMessageWithReply and GetReply methods. Methods take into account the fact that Bluetooth chip comms, 
///     are not of a fixed length, the device either replies with two bytes = %j or three bytes = %y%y%k.
///     Some bytes within the replies, (the checksum), is not used when reply received from chip, the checksum used
///     in comms is from the Optistick, so fixed-length methods cannot be used here.
/// </summary>
internal interface IBleChipMsg
{
  /// <summary>
  ///     Minimum number of bytes to expect to see when slave replies back to this command.
  ///     Although the Bluetooth low energy chip has slightly different reply frame protocol, essentially three bytes can always be expected to be received.
  /// </summary>
  int ExpectedReceiveLength();
}

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.Enums;

/// <summary>
/// Byte 4 of E9 request msg. These commands have variable length data, and so data portion within msg is of variable length.
/// Cmd2 contains its own length so can support variable length data.
///
/// For data in reply msg see Cmd2OptistickData
/// </summary>
internal enum CmdE9SubCommands
{
  /// <summary>
  /// Zero is kept as an invalid marker so an unset sub-command is never sent as a real one.
  /// </summary>
  Invalid = 0,
  LedAndButtonControl = 0x01,
  /// <summary>
  /// Values from here run on implicitly from 0x01, so inserting a member shifts every later code;
  /// 0x08 is skipped before BleChipStatus.
  /// </summary>
  VersionSvnSerialNumbers,
  BootLoaderVersionNumbers,
  MacAddress,
  RemoteUnlock,
  ReadEnabledFeatures,
  EraseOptistickData,  //test only
  BleChipStatus = 0x09,

  // The remaining identifiers are only valid for the Optistick Smart as they involve activating the
  // secure boot loader, needed to set the serial number and brandcode.
  SetSerialNumberAndBrandCode    = 0x81,
  /// <summary>
  /// Set explicitly because they sit in the 0x80 range reserved for secure boot loader operations.
  /// </summary>
  SetDefaultOptistickName        = 0x82,  
  SpecialFeatures                = 0x83, // Enabling QR codes or changing default filer priorities.
}

namespace BelsaBex.Communications.Messages.OptibusAscii.Enums;

/// <summary>
/// The byte reported for the BLE chip; both 0x03, 0x04 and 0xFF mean success, so success checks
/// must accept all three.
/// </summary>
internal enum BluetoothLowEnergyChipStatus : byte
{
    WaitingForData = 0x00,
    Corrupt = 0x01,
    NoReplyFromBleChip = 0x02,
    Ok = 0x03,
    /// <summary>Ok from the A1 version of the BLE chip programmer.</summary>
    SuccessOld = 0x04,
    /// <summary>The programmer has written the new firmware to the BLE chip.</summary>
    UpdateComplete = 0x05,
    /// <summary>Ok from the A4 version of the BLE chip programmer.</summary>
    Success = 0xFF,
    Unknown = 0xFE,
}

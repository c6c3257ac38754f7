/*
 * Parses the BLE chip status block: a message version byte, a status byte mapped onto
 * BluetoothLowEnergyChipStatus, then a length-prefixed chip ID and a length-prefixed version
 * string. Both helpers read from the shared reader, so they must run in this order after the
 * status byte.
 */
using BelsaBex.Communications.Messages.OptibusAscii.Enums;
using System;

namespace BelsaBex.Communications.Messages.OptibusAscii.Generation_2.Commands.OptistickSpecific.DataClasses
{
    internal class Gen2CmdE909BleChipStatus : Gen2CmdE9Data
    {
        public Gen2CmdE909BleChipStatus(byte[] dataBytes) : base(dataBytes)
        {
            MessageVersionNumber = Reader.ReadByte();

            BleChipStatus = Reader.ReadEnumByte<BluetoothLowEnergyChipStatus>();
            // Any status byte that the enum does not define is replaced by Unknown.
            if (!Enum.IsDefined(typeof(BluetoothLowEnergyChipStatus), BleChipStatus))
                BleChipStatus = BluetoothLowEnergyChipStatus.Unknown;

            GetBleChipId();
            GetBleChipVersionInformation();
        }

        public int MessageVersionNumber { get; }

        public BluetoothLowEnergyChipStatus BleChipStatus { get; }

        public string BleChipId { get; set; }

        public Version BleChipVersion { get; set; } = new Version("0.0.0.0");

        private void GetBleChipId()
        {
            // The prefix byte is doubled before reading, so a prefix of 6 reads 12 characters; a
            // zero prefix gives an empty ID.
            var bleChipIdByteLength = Reader.ReadByte() * 2;

            if (bleChipIdByteLength < 1)
            {
                BleChipId = string.Empty;
            }
            else
            {
                BleChipId = Reader.ReadAsciiString(bleChipIdByteLength);
            }
        }
        private void GetBleChipVersionInformation()
        {
            // Uses the same doubled prefix; a zero prefix or empty text leaves the default of
            // 0.0.0.0.
            var bleVersionLength = Reader.ReadByte() * 2;
            if (bleVersionLength < 1)
            {
                return;
            }
            var bleVersionData = Reader.ReadAsciiString(bleVersionLength);

            if (string.IsNullOrEmpty(bleVersionData))
            {
                return;
            }
            // Drop the leading 'V' if it's there
            if (bleVersionData.ToUpper().StartsWith("V") && bleVersionData.Length > 1)
            {
                bleVersionData = bleVersionData.Substring(1);
            }
            // System.Version throws on text it cannot parse, such as a single number with no dot.
            BleChipVersion = new Version(bleVersionData);
        }
    }
}

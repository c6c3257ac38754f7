// Stand-in for Plugin.BLE's plain types (device state, scan mode, write type, advertisement records, connect parameters).
namespace Plugin.BLE.Abstractions
{
    public enum DeviceState
    {
        Disconnected,
        Connecting,
        Connected,
        Limited
    }

    public enum DeviceBondState
    {
        NotSupported,
        NotBonded,
        Bonding,
        Bonded
    }

    public enum ScanMode
    {
        Passive,
        LowPower,
        Balanced,
        LowLatency
    }

    public enum CharacteristicWriteType
    {
        Default,
        WithResponse,
        WithoutResponse
    }

    public enum AdvertisementRecordType
    {
        Flags = 0x01,
        ShortLocalName = 0x08,
        CompleteLocalName = 0x09,
        ManufacturerSpecificData = 0xFF
    }

    /// <summary>
    /// One record of a device's advertisement.
    /// </summary>
    public class AdvertisementRecord
    {
        public AdvertisementRecord(AdvertisementRecordType type, byte[] data)
        {
            Type = type;
            Data = data;
        }

        public AdvertisementRecordType Type { get; }
        public byte[] Data { get; }
    }

    /// <summary>
    /// Options of a connection.
    /// </summary>
    public struct ConnectParameters
    {
        public static ConnectParameters None => default;
    }
}

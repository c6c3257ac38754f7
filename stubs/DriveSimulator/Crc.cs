// Stand-in for a drive: the check codes the drive's protocols carry (Modbus CRC-16, file CRC-32).
namespace DriveSimulator;

internal static class Crc
{
    /// <summary>CRC-16/MODBUS, sent low byte first.</summary>
    public static ushort Modbus(ReadOnlySpan<byte> data)
    {
        ushort crc = 0xFFFF;
        foreach (var b in data)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
        }
        return crc;
    }

    public static byte[] AppendModbus(byte[] frame)
    {
        var crc = Modbus(frame);
        return [.. frame, (byte)crc, (byte)(crc >> 8)];
    }

    /// <summary>CRC-32 (IEEE 802.3), as the file close carries it.</summary>
    public static uint Crc32(ReadOnlySpan<byte> data)
    {
        var crc = 0xFFFFFFFFu;
        foreach (var b in data)
        {
            crc ^= b;
            for (var i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
        }
        return ~crc;
    }
}

/*
 * Serializes an EIP common packet: five 16-bit header fields, each written low byte first,
 * followed by the raw bytes held in Data.
 */
namespace FieldBus.EIP;

using System.Collections.Generic;

/// <summary>
///     See Vol2_1.6 Chapter 2-6.2 for packet format
/// </summary>
internal class CommonPacket
{
    public readonly List<byte> Data = new();
    public ushort AddressItem = 0;
    public ushort AddressLength = 0;
    public ushort DataItem = 0xB2;
    public ushort DataLength = 8;
    public ushort ItemCount = 2;

    public byte[] GetBytes()
    {
        // The buffer is 10 header bytes plus the payload, so 3 data bytes give a 13-byte array,
        // and ItemCount 2 is written as 02 00. DataLength is written as set and is not computed
        // from Data.
        var bytes = new byte[10 + Data.Count];
        bytes[0] = (byte)ItemCount;
        bytes[1] = (byte)(ItemCount >> 8);
        bytes[2] = (byte)AddressItem;
        bytes[3] = (byte)(AddressItem >> 8);
        bytes[4] = (byte)AddressLength;
        bytes[5] = (byte)(AddressLength >> 8);
        bytes[6] = (byte)DataItem;
        bytes[7] = (byte)(DataItem >> 8);
        bytes[8] = (byte)DataLength;
        bytes[9] = (byte)(DataLength >> 8);
        for (var i = 0; i < Data.Count; i++)
        {
            bytes[10 + i] = Data[i];
        }

        return bytes;
    }
}

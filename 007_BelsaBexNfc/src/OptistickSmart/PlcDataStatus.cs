/*
 * Single-byte status flags; PAndEco combines P (4) and Eco (8) into 12.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public enum PlcDataStatus : byte
    {
        NoData = 0,
        P = 1 << (2),
        Eco = 1 << (3),
        PAndEco = P | Eco
    }
}

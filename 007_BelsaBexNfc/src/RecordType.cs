/*
 * Type name format values of an NDEF record header, which use three bits, so 0 through 7.
 */
namespace BelsaBex.Nfc
{
    /// <summary>
    /// contains t-flags
    /// </summary>
    public enum RecordType : byte
    {
        Empty = 0x0,
        WellKnown = 0x1,
        MimeMedia = 0x2,
        AbsoluteUri = 0x3,
        External = 0x4,
        Unknown = 0x5,
        Unchanged = 0x6,
        Reserved = 0x7
    }
}

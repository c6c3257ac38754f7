namespace BelsaBex.Nfc
{
    /// <summary>
    /// One NDEF record as read from or written to a tag: its type name format (t-flags), type name
    /// and payload.
    /// </summary>
    public class NdefRecord
    {
        public RecordType TypeNameFormat { get; set; }

        public string TypeName { get; set; }

        public byte[] Payload { get; set; }
    }
}

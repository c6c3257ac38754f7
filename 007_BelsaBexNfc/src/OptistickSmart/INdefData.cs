/*
 * Contract for payloads that encode to and decode from record bytes and carry version bytes.
 */
namespace BelsaBex.Nfc.OptistickSmart
{
    public interface INdefData
    {
        string NdefTypeName { get; }

        byte VersionSupported { get; }

        byte VersionStored { get; }

        byte[] Encode();

        void Decode(byte[] data);

        bool IsValid { get; }
    }
}

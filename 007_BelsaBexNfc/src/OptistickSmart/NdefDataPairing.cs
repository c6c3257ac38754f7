/*
 * Holds a pairing PIN and converts it to and from an 8-byte record: two version bytes followed by
 * the PIN's UTF-8 bytes, zero-padded. Blank PINs become "000000". Decode reports failure through
 * IsValid instead of throwing.
 */
using System.Text;

namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataPairing : INdefData
    {
        public byte VersionSupported { get; private set; } = 1;

        private string _pairingPin = string.Empty;

        public NdefDataPairing()
        {
            NdefTypeName = TypeNames.Pairing;
        }

        public string PairingPin
        {
            get
            {
                return _pairingPin;
            }
            private set
            {
                // A decoded all-zero PIN arrives here as an empty string after zero removal, so it
                // also becomes "000000".
                if (string.IsNullOrWhiteSpace(value) || value == "\0")
                {
                    // default to an all-zero pin
                    _pairingPin = "000000";
                }
                else
                {
                    _pairingPin = value;
                }
            }
        }

        public string NdefTypeName { get; }

        public byte VersionStored { get; private set; }

        public bool IsValid { get; private set; } = false;

        public byte[] Encode()
        {
            if (VersionSupported == 1)
            {
                var data = new byte[8];
                var offset = 0;

                data[offset] = VersionSupported;
                ++offset;
                data[offset] = VersionSupported;
                ++offset;

                // Six bytes remain after the two version bytes, and the default PIN fills them
                // exactly.
                Encoding.UTF8.GetBytes(PairingPin)?.CopyTo(data, offset);
                IsValid = true;
                return data;
            }

            IsValid = false;
            return null;
        }

        public void Decode(byte[] data)
        {
            try
            {
                var offset = 0;

                VersionSupported = data[offset];
                ++offset;
                VersionStored = data[offset];
                ++offset;

                // Any other stored version leaves the PIN unchanged but still sets IsValid.
                if (VersionStored == 1)
                {
                    PairingPin = Encoding.UTF8.GetString(data, offset, data.Length - offset).Replace("\0", string.Empty);
                }
                IsValid = true;
            }
            catch
            {
                // Failures, such as data shorter than two bytes, are swallowed, so callers must
                // check IsValid.
                IsValid = false;
                VersionSupported = 0;
                VersionStored = 0;
            }
        }
    }
}

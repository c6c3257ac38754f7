/*
 * Holds a configuration payload (name, four-part version and control flags) and converts it to and
 * from a fixed 30-byte record. Encode writes two version bytes, then the version packed into three
 * 16-bit fields, then the flags, then as much of the UTF-8 name as fits. Decode reads the same
 * layout low byte first and strips zero padding from the name. Decode overwrites VersionSupported
 * with the first data byte, so a later Encode returns null unless that byte was 2.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataConfig : INdefData
    {
        public byte VersionSupported { get; private set; } = 2;
        /// <summary>
        /// Caps the name by character count; the Encode loop separately caps it at the 20 UTF-8
        /// bytes left after the 10-byte header.
        /// </summary>
        const int _maxNameLength = 20;

        private string _optistickName;

        public NdefDataConfig()
        {
            NdefTypeName = TypeNames.Config;
        }

        // This is the Optistick Handle text (20 characters max)
        public string OptistickName
        {
            get
            {
                return _optistickName;
            }
            set
            {
                // Truncates by characters, so a 25-character value keeps its first 20.
                _optistickName = value.Length > _maxNameLength ? value.Substring(0, _maxNameLength) : value;
            }
        }

        // Version of App software (4 Bytes)
        public Version Version { get; set; }

        // Control Bytes
        public ushort ControlFlags { get; set; }

        public string NdefTypeName { get; }

        public byte VersionStored { get; private set; }

        public bool IsValid { get; private set; }

        public byte[] Encode()
        {
            if (VersionSupported == 2)
            {
                // config backs have a fixed length
                var bytes = new byte[30];
                var offset = 0;

                bytes[offset++] = VersionSupported;
                bytes[offset++] = VersionSupported;
                BitConverter.GetBytes((ushort)(Version.Major * 100 + Version.Minor)).CopyTo(bytes, offset);
                offset += 2;
                BitConverter.GetBytes((ushort)Version.Build).CopyTo(bytes, offset);
                offset += 2;
                BitConverter.GetBytes((ushort)Version.Revision).CopyTo(bytes, offset);
                offset += 2;
                BitConverter.GetBytes(ControlFlags).CopyTo(bytes, offset);
                offset += 2;
                var name = OptistickName;
                // Drops trailing characters until the UTF-8 form fits the remaining 20 bytes and
                // the string does not end in a high surrogate, so a surrogate pair is never split.
                // For example, 20 characters that include one 'é' need 21 bytes, so one character
                // is dropped. Unused bytes stay zero.
                while (Encoding.UTF8.GetByteCount(name) > bytes.Length - offset ||
                       (name.Length > 0 && char.IsHighSurrogate(name[name.Length - 1])))
                {
                    name = name.Substring(0, name.Length - 1);
                }
                Encoding.UTF8.GetBytes(name).CopyTo(bytes, offset);

                return bytes;
            }
            else
            {
                return null;
            }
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

                int major, minor, revMajor, revMinor;

                switch (VersionStored)
                {
                    case 1:
                    case 2:
                        major = 0;
                        minor = 0;
                        // Reads the low byte first: 105 splits into major 1 and minor 5, while
                        // 0xffff leaves both at 0.
                        var ver = (data[offset + 1] << 8 | data[offset]);
                        if (ver != 0xffff)
                        {
                            major = ver / 100;
                            minor = ver % 100;
                        }
                        offset += 2;
                        revMajor = (data[offset + 1] << 8 | data[offset]);
                        if (revMajor == 0xffff)
                        {
                            revMajor = 0;
                        }
                        offset += 2;
                        revMinor = (data[offset + 1] << 8 | data[offset]);
                        if (revMinor == 0xffff)
                        {
                            revMinor = 0;
                        }
                        offset += 2;
                        ControlFlags = (ushort)(data[offset + 1] << 8 | data[offset]);
                        offset += 2;

                        // The name runs to the end of the data; the next line removes the zero
                        // padding that Encode left.
                        OptistickName = Encoding.UTF8.GetString(data, offset, data.Length - offset);
                        OptistickName = OptistickName.Replace("\0", string.Empty);
                        Version = new Version(major, minor, revMajor, revMinor);
                        break;
                }
                // Reached for every stored version, including ones the switch skips; those leave
                // the fields unchanged.
                IsValid = true;
            }
            catch (System.Exception ex)
            {
                // Clears the version state before rethrowing wrapped, for example when an index
                // runs past the end of short data.
                IsValid = false;
                VersionSupported = 0;
                VersionStored = 0;
                throw new DecodeNdefException("Failed to decode config data", ex); 
            }
        }
    }
}

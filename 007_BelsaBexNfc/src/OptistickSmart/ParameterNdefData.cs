/*
 * Base for parameter payloads, which are stored as raw byte blocks with 16-bit integer views and
 * convert to and from one record. The record holds two version bytes, a presence-flag byte and
 * three 16-bit lengths, then the parameter, group-zero and user-default blocks in that order.
 * Encode sizes absent blocks from a per-subclass default and leaves them zero. Decode copies only
 * the blocks whose flag bit is set and clears all blocks when the result is invalid. Decode
 * overwrites VersionSupported with the first data byte, which decides whether a later Encode
 * produces data.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace BelsaBex.Nfc.OptistickSmart
{
    public abstract class ParameterNdefData : INdefData
    {
        public byte VersionSupported { get; protected set; } = 2;

        public byte[] ParameterBytes { get; set; }

        public byte[] GroupZeroBytes { get; set; }

        /// <summary>
        /// The getter returns a fresh array on each call, so editing its elements leaves
        /// ParameterBytes unchanged; assign the array back to store the edits.
        /// </summary>
        public int[] ParameterValues
        {
            get
            {
                return ByteArrayToIntArray(ParameterBytes);
            }
            set
            {
                ParameterBytes = IntArrayToByteArray(value);
            }
        }

        public int[] GroupZeroValues
        {
            get
            {
                return ByteArrayToIntArray(GroupZeroBytes);
            }
            set
            {
                GroupZeroBytes = IntArrayToByteArray(value);
            }
        }

        public byte[] UserDefaultBytes { get; set; }

        public int[] UserDefaultValues
        {
            get
            {
                return ByteArrayToIntArray(UserDefaultBytes);
            }
            set
            {
                UserDefaultBytes = IntArrayToByteArray(value);
            }
        }

        public string NdefTypeName { get; protected set; }

        public byte VersionStored { get; protected set; }

        public bool IsValid { get; protected set; }

        public byte[] Encode()
        {
            if (VersionSupported == 2)
            {
                var offset = 0;
                int flagBytes = 0;
                if (ParameterBytes != null)
                {
                    flagBytes |= 1;
                }
                if (UserDefaultBytes != null)
                {
                    // Bit 0 marks parameters and bit 4 marks user defaults; bit 1, which Decode
                    // reads for group zero, is never set here.
                    flagBytes |= ((1 << 4));
                }

                ushort paramLength = (ushort)(ParameterBytes?.Length ?? GetDefaultParameterLength());
                ushort groupZeroLength = 534; // this is constant 
                ushort userDefaultLength = (ushort)(UserDefaultBytes?.Length ?? GetDefaultParameterLength());

                // The header is 9 bytes; with every block null, an NdefDataP record is 9 + 640 +
                // 534 + 640 = 1823 bytes with flags 0.
                var length = 2 + 1 + 2 + 2 + 2 + paramLength + groupZeroLength + userDefaultLength;

                var bytes = new byte[length];

                bytes[offset] = VersionSupported;
                ++offset;
                bytes[offset] = VersionSupported;
                ++offset;

                bytes[offset] = (byte)((flagBytes) & (1 + 16));
                ++offset;

                BitConverter.GetBytes(paramLength).CopyTo(bytes, offset);
                offset += 2;

                BitConverter.GetBytes(groupZeroLength).CopyTo(bytes, offset);
                offset += 2;

                BitConverter.GetBytes(userDefaultLength).CopyTo(bytes, offset);
                offset += 2;

                ParameterBytes?.CopyTo(bytes, offset);
                // default length will be covered by empty array initialization
                offset += paramLength;

                // Skips the group-zero region, which stays zero because GroupZeroBytes is not
                // copied.
                offset += groupZeroLength;

                UserDefaultBytes?.CopyTo(bytes, offset);
                // default length will be covered by empty array initialization

                IsValid = ParameterBytes == null ? false : true;
                return bytes;
            }
            else
            {
                IsValid = false;
                return null;
            }
        }

        private ushort GetDefaultParameterLength()
        {
            // Only the E payload uses a 256-byte default block; every other subclass uses 640.
            if (this is NdefDataE)
            {
                return 256;
            }
            else
            {
                return 640;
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

                if (VersionStored == 2)
                {
                    var flags = data[offset];
                    ++offset; // length flags

                    int parametersLength = (data[offset + 1] << 8 | data[offset]);
                    offset += 2;

                    int groupZeroLength = (data[offset + 1] << 8 | data[offset]);
                    offset += 2;

                    int userDefaultLength = (data[offset + 1] << 8 | data[offset]);
                    offset += 2;

                    // Parameters
                    if ((flags & 1) != 0)
                    {
                        // Copies the declared length when the flag is set; data too short for that
                        // length makes Array.Copy throw.
                        ParameterBytes = new byte[parametersLength];
                        Array.Copy(data, offset, ParameterBytes, 0, parametersLength);
                    }
                    // The offset advances even when the flag is clear, because the length field
                    // still counts the block's bytes; the property then keeps its prior value.
                    offset += parametersLength;

                    //GroupZero
                    if ((flags & (1 << 1)) != 0)
                    {
                        GroupZeroBytes = new byte[groupZeroLength];
                        Array.Copy(data, offset, GroupZeroBytes, 0, groupZeroLength);
                    }
                    offset += groupZeroLength;

                    // UserDefaults
                    if ((flags & (1 << 4)) != 0)
                    {
                        UserDefaultBytes = new byte[userDefaultLength];
                        Array.Copy(data, offset, UserDefaultBytes, 0, userDefaultLength);
                    }
                    offset += userDefaultLength;
                    // Validity depends only on ParameterBytes, which may still hold a value from
                    // before this call if bit 0 was clear.
                    IsValid = ParameterBytes == null ? false : true;
                }
                else
                {
                    IsValid = false;
                }
                return;
            }
            catch (System.Exception e)
            {
                IsValid = false;
                throw new DecodeNdefException("Failed to decode " + NdefTypeName, e);
            }
            finally
            {
                // Also runs on the exception path before the wrapped exception leaves, so a failed
                // or unsupported decode never leaves partial blocks.
                if (!IsValid)
                {
                    ParameterBytes = null;
                    GroupZeroBytes = null;
                    UserDefaultBytes = null;
                }
            }
        }

        private int[] ByteArrayToIntArray(byte[] bytes)
        {
            if (bytes == null)
            {
                return null;
            }

            // Reads consecutive byte pairs in host byte order and drops an odd trailing byte, so 5
            // bytes give 2 values.
            var ints = new int[bytes.Length / 2];
            for (int i = 0; i < ints.Length; i++)
            {
                ints[i] = BitConverter.ToUInt16(bytes, i * 2);
            }
            return ints;
        }

        private byte[] IntArrayToByteArray(int[] values)
        {
            if (values == null)
            {
                return null;
            }

            var bytes = new byte[values.Length * 2];
            for (int i = 0; i < values.Length; i++)
            {
                // Each value is cut to 16 bits: 70000 stores 4464 and -1 stores 65535.
                BitConverter.GetBytes((ushort)values[i]).CopyTo(bytes, i * 2);
            }
            return bytes;
        }
    }
}

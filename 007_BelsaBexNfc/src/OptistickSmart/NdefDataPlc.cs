/*
 * Holds PLC data with a status byte and converts it to and from a record laid out as two version
 * bytes, the status, a 16-bit length and then the payload. A null PlcBytes means no data. In that
 * case Encode writes 2116 zero bytes and leaves IsValid false. Decode produces null whenever the
 * status is NoData.
 */
using System;
using System.Security.Principal;
using System.Text;

namespace BelsaBex.Nfc.OptistickSmart
{
    public class NdefDataPlc : INdefData
    {
        public byte VersionSupported { get; private set; } = 1;
        public NdefDataPlc()
        {
            NdefTypeName = TypeNames.Plc;
        }

        public PlcDataStatus Status { get; set; }

        public byte[] PlcBytes { get; set; }

        public string NdefTypeName { get; }

        public byte VersionStored { get; private set; }

        public bool IsValid { get; private set; } = false;

        public byte[] Encode()
        {
            // if there is no PLC data, the default length is used
            var length = PlcBytes?.Length ?? 2116;

            // Five header bytes precede the payload: a 10-byte PlcBytes gives a 15-byte record
            // whose length bytes are 0x0A 0x00 on a little-endian host.
            var bytes = new byte[length + 5];
            var offset = 0;

            // Both version bytes are written as the literal 1, whatever VersionSupported holds.
            bytes[offset] = 1;
            ++offset;
            bytes[offset] = 1;
            ++offset;

            bytes[offset] = (byte)Status;
            ++offset;
            BitConverter.GetBytes((ushort)length).CopyTo(bytes, offset);
            offset += 2;

            // if plcBytes is null, PlcBytes will be empty
            PlcBytes?.CopyTo(bytes, offset);
            offset += length;

            IsValid = PlcBytes == null ? false : true;
            return bytes;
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

                var status = data[offset];
                // Only 0, 4, 8 and 12 are defined; any other byte, such as 5, is read as NoData
                // and its payload is dropped.
                if (Enum.IsDefined(typeof(PlcDataStatus), status))
                {
                    Status = (PlcDataStatus)status;
                }
                else
                {
                    Status = PlcDataStatus.NoData;
                }
                ++offset;

                ushort length = (ushort)(data[offset + 1] << 8 | data[offset]);
                offset += 2;

                // if the PLC status != NoData, copy over the bytes
                // otherwise leave PlcBytes as null to indicate there is no data
                if (Status != PlcDataStatus.NoData)
                {
                    // A status other than NoData with length 0 yields an empty array, not null,
                    // which keeps "present but empty" distinct from "no data".
                    PlcBytes = new byte[length];
                    if (length != 0)
                    {
                        Array.Copy(data, offset, PlcBytes, 0, length);
                    }
                }
                else
                {
                    PlcBytes = null;
                }
                IsValid = true;
            }
            catch (System.Exception e)
            {
                // A payload shorter than the length field makes Array.Copy throw; the state is
                // cleared before the wrapped rethrow.
                IsValid = false;
                PlcBytes = null;
                throw new DecodeNdefException("Failed to decode PLC data", e);
            }
        }
    }
}

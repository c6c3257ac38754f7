namespace BelsaBex.Communications.Utils
{
    using System;

    /// <summary>
    /// CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320) over the bytes appended since the
    /// last reset; checks the files read from and written to a Gen3 drive.
    /// </summary>
    public sealed class Crc32 : IDisposable
    {
        private static readonly uint[] Table = CreateTable();
        private uint _crc = 0xFFFFFFFF;

        private static uint[] CreateTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                var value = i;
                for (var bit = 0; bit < 8; bit++)
                {
                    value = (value & 1) != 0 ? (value >> 1) ^ 0xEDB88320 : value >> 1;
                }

                table[i] = value;
            }

            return table;
        }

        /// <summary>
        /// Adds bytes to the checksum.
        /// </summary>
        public void Append(byte[] data)
        {
            foreach (var b in data)
            {
                _crc = Table[(_crc ^ b) & 0xFF] ^ (_crc >> 8);
            }
        }

        /// <summary>
        /// Returns the checksum, then starts a new one.
        /// </summary>
        public uint GetHashAndReset()
        {
            var hash = ~_crc;
            _crc = 0xFFFFFFFF;
            return hash;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }
}

namespace BelsaBex.Communications.Utils
{
    using System;

    /// <summary>
    /// CRC-16/MODBUS (start 0xFFFF, reflected polynomial 0xA001) over the bytes appended since the
    /// last reset.
    /// </summary>
    public sealed class Crc16 : IDisposable
    {
        private ushort _crc = 0xFFFF;

        /// <summary>
        /// Adds bytes to the checksum.
        /// </summary>
        public void Append(byte[] data)
        {
            foreach (var b in data)
            {
                _crc ^= b;
                for (var bit = 0; bit < 8; bit++)
                {
                    _crc = (_crc & 1) != 0 ? (ushort)((_crc >> 1) ^ 0xA001) : (ushort)(_crc >> 1);
                }
            }
        }

        /// <summary>
        /// Returns the checksum with its bytes swapped, so that written high byte first it goes
        /// out low byte first as Modbus sends it, then starts a new checksum.
        /// </summary>
        public ushort GetHashAndReset()
        {
            var hash = (ushort)((_crc << 8) | (_crc >> 8));
            _crc = 0xFFFF;
            return hash;
        }

        /// <inheritdoc/>
        public void Dispose()
        {
        }
    }
}

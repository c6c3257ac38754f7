namespace BelsaBex.Communications.Utils
{
    using System;
    using System.IO;
    using System.Linq;
    using System.Text;
    using BelsaBex.Communications.Exceptions;
    using BelsaBex.Communications.Firmware.Generation_2;

    /// <summary>
    /// Reads the Gen3 power stage firmware files (.upgx): one line that describes the image, with
    /// the underscore separated fields of a power stage file, then the image itself.
    /// </summary>
    internal class Gen3FileHelper
    {
        /// <summary>
        /// Opens a power stage image; returns its description and the bytes to write to the drive.
        /// </summary>
        /// <exception cref="FileReadException">The file is not a power stage image.</exception>
        public (IFirmwareFileContents, byte[]) OpenPowerFile(string filePath)
        {
            var fileBytes = File.ReadAllBytes(filePath);
            var endOfHeader = Array.IndexOf(fileBytes, (byte)'\n');
            if (endOfHeader < 0)
            {
                throw new FileReadException($"{filePath} is not a power stage image");
            }

            var data = fileBytes.Skip(endOfHeader + 1).ToArray();
            using var crc = new Crc32();
            crc.Append(data);
            try
            {
                var contents = new PowerFileContents(null, Encoding.ASCII.GetString(fileBytes, 0, endOfHeader).TrimEnd('\r'), crc.GetHashAndReset().ToString("X8"));
                return (contents, data);
            }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or OverflowException)
            {
                throw new FileReadException($"{filePath} is not a power stage image", e);
            }
        }
    }
}

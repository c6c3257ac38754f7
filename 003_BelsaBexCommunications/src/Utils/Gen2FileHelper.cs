namespace BelsaBex.Communications.Utils
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using BelsaBex.Communications.Exceptions;
    using BelsaBex.Communications.Firmware.Generation_2;
    using BelsaBex.FileUtilities;

    /// <summary>
    /// Reads the Gen2 files: signed OTS1 XML files (option and Bluetooth chip firmware), drive
    /// firmware files and compiled PLC programs (.opx), and writes PLC programs read from a drive.
    /// </summary>
    /// <remarks>
    /// A drive firmware file is text: one Optibus programming message a line, then a last line
    /// that describes the file with underscore separated fields (12 for an I/O file, 17 for a
    /// power stage file). A compiled PLC program is one header line
    /// "OPX;serial;expiry date;locked;invalid licence;drive type;firmware x 100" followed by the
    /// program bytes.
    /// </remarks>
    internal class Gen2FileHelper
    {
        #region Constants

        /// <summary>
        /// First field of a PLC file's header line.
        /// </summary>
        private const string PlcFileTag = "OPX";

        /// <summary>
        /// Bytes written to the drive in one PLC block.
        /// </summary>
        private const int PlcBlockSize = 32;

        /// <summary>
        /// Fields in the last line of a power stage firmware file.
        /// </summary>
        private const int PowerFileFieldCount = 17;

        #endregion

        #region Fields

        private readonly string[] _rsaKeys;

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a helper for PLC files, which are not signed.
        /// </summary>
        public Gen2FileHelper() : this(Array.Empty<string>())
        {
        }

        /// <summary>
        /// Initializes a helper that checks signed files against the given public keys.
        /// </summary>
        /// <param name="rsaKeys">Public RSA keys in XML form.</param>
        public Gen2FileHelper(string[] rsaKeys)
        {
            _rsaKeys = rsaKeys ?? Array.Empty<string>();
        }

        #endregion

        #region Signed XML files

        /// <summary>
        /// Opens a signed OTS1 file, checks its signature against each known key in turn and reads
        /// the XML it holds.
        /// </summary>
        /// <exception cref="FileReadException">The file cannot be read, or no key matches its signature.</exception>
        public T OpenOts1Xml<T>(string filePath) where T : class
        {
            SignedDataTransfer signedFile;
            try
            {
                signedFile = SignedDataTransfer.Deserialize(filePath);
            }
            catch (Exception e)
            {
                throw new FileReadException($"Cannot read {filePath}", e);
            }

            foreach (var key in _rsaKeys)
            {
                signedFile.SetKey(key);
                if (signedFile.TryGetData(out var dataBytes))
                {
                    return new XmlDataProcessor().DeserialiseXmlData<T>(dataBytes);
                }
            }

            throw new FileReadException($"{filePath} is not signed by a known key");
        }

        #endregion

        #region Drive firmware files

        /// <summary>
        /// Opens a Gen2 drive firmware file; an I/O file gives <see cref="IoFileContents"/>, a power
        /// stage file <see cref="PowerFileContents"/>.
        /// </summary>
        /// <exception cref="FileReadException">The file is not a firmware file.</exception>
        public IFirmwareFileContents OpenGen2DriveFirmwareFiles(string filePath)
        {
            var lines = File.ReadAllLines(filePath).Where(l => l.Length > 0).ToArray();
            if (lines.Length < 2)
            {
                throw new FileReadException($"{filePath} is not a firmware file");
            }

            var description = lines[^1];
            var checkSum = GetCheckSum(lines.Take(lines.Length - 1));
            try
            {
                return description.Split('_').Length >= PowerFileFieldCount
                    ? new PowerFileContents(lines, description, checkSum)
                    : new IoFileContents(lines, description, checkSum);
            }
            catch (Exception e) when (e is FormatException or IndexOutOfRangeException or ArgumentException or OverflowException)
            {
                throw new FileReadException($"{filePath} is not a firmware file", e);
            }
        }

        /// <summary>
        /// Opens a firmware file that must be an I/O file.
        /// </summary>
        /// <exception cref="FileReadException">The file is not an I/O firmware file.</exception>
        public IoFileContents VerifyGen2IoFileAndGetContents(string filePath)
        {
            return OpenGen2DriveFirmwareFiles(filePath) as IoFileContents
                   ?? throw new FileReadException($"{filePath} is not an I/O firmware file");
        }

        /// <summary>
        /// CRC-32 of the programming messages, as eight hex digits.
        /// </summary>
        private static string GetCheckSum(IEnumerable<string> messages)
        {
            using var crc = new Crc32();
            foreach (var message in messages)
            {
                crc.Append(Encoding.ASCII.GetBytes(message));
            }

            return crc.GetHashAndReset().ToString("X8");
        }

        #endregion

        #region PLC files

        /// <summary>
        /// Opens a compiled PLC program; a path without an extension gets ".opx".
        /// </summary>
        public Gen2PlcDataFile OpenCompiledPlcProgramGen2(string filePath)
        {
            if (string.IsNullOrEmpty(Path.GetExtension(filePath)))
            {
                filePath += ".opx";
            }

            return ProcessPlcFileData(File.ReadAllBytes(filePath));
        }

        /// <summary>
        /// Reads a compiled PLC program from the bytes of an .opx file: its header, the program,
        /// and the program cut into the 32-byte blocks the drive takes.
        /// </summary>
        /// <exception cref="FileReadException">The bytes are not a PLC file.</exception>
        public Gen2PlcDataFile ProcessPlcFileData(byte[] fileBytes)
        {
            var endOfHeader = fileBytes == null ? -1 : Array.IndexOf(fileBytes, (byte)'\n');
            var fields = endOfHeader < 0 ? Array.Empty<string>() : Encoding.ASCII.GetString(fileBytes, 0, endOfHeader).TrimEnd('\r').Split(';');
            if (fields.Length != 7 || fields[0] != PlcFileTag || !int.TryParse(fields[6], out var firmware))
            {
                throw new FileReadException("Not a PLC program file");
            }

            var plcFile = new Gen2PlcDataFile();
            plcFile.Header.SerialNumber = fields[1];
            plcFile.Header.ExpireDate = fields[2];
            plcFile.Header.IsLocked = fields[3] == "1";
            plcFile.Header.IsInvalidLicense = fields[4] == "1";
            plcFile.Header.DriveType = fields[5];
            plcFile.Header.FirmWare = firmware;
            plcFile.PLCProgramBytes = fileBytes.Skip(endOfHeader + 1).ToArray();

            // Each block carries 16 program bytes as 32 ASCII hex characters, as the drive reads them back.
            for (var offset = 0; offset < plcFile.PLCProgramBytes.Length; offset += PlcBlockSize / 2)
            {
                var block = new byte[PlcBlockSize / 2];
                Array.Copy(plcFile.PLCProgramBytes, offset, block, 0, Math.Min(block.Length, plcFile.PLCProgramBytes.Length - offset));
                plcFile.OptibusMessagePayloadBytes.Add(Encoding.ASCII.GetBytes(Convert.ToHexString(block)));
            }

            return plcFile;
        }

        /// <summary>
        /// Builds the bytes of an .opx file from a program read from a drive. The file carries no
        /// serial number, expiry date or lock, so it can be written to any drive.
        /// </summary>
        /// <param name="plcProgramBytes">The program as read from the drive.</param>
        /// <param name="firmwareVersion">The lowest drive firmware the program needs, times 100.</param>
        public byte[] GetCompiledPlcProgramGen2Bytes(byte[] plcProgramBytes, int firmwareVersion)
        {
            var header = Encoding.ASCII.GetBytes($"{PlcFileTag};00000000000;00/00/0000;0;0;P2;{firmwareVersion}\n");
            return header.Concat(plcProgramBytes).ToArray();
        }

        #endregion
    }
}

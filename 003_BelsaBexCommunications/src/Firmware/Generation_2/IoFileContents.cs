/*
 * Parses a firmware file for an IO device into read-only properties. The constructor takes the
 * file's lines, an already decoded last line and a checksum. It keeps every line except the last
 * as programming messages, and reads the device and version details from underscore-separated
 * fields of the decoded last line.
 */
using System.Globalization;

namespace BelsaBex.Communications.Firmware.Generation_2;

public sealed class IoFileContents : IFirmwareFileContents
{
    /// <summary>
    /// Throws if decodedLastLine has fewer than twelve fields or any field is malformed, so no
    /// half-built object is returned.
    /// </summary>
    internal IoFileContents(string[] fileContents, string decodedLastLine, string checkSum)
    {
        if (fileContents != null && fileContents.Length > 0)
        {
            // The last line holds the decoded descriptor, so only the lines before it are copied;
            // a single line gives an empty array.
            var len = fileContents.Length - 1;
            ProgrammingMessages = new string[len];
            Array.Copy(fileContents, ProgrammingMessages, len);
        }
        else
        {
            ProgrammingMessages = Array.Empty<string>();
        }

        // Field 0 is not read; fields 1, 2, 10 and 11 are hexadecimal, so "1A" gives 26.
        var tokens = decodedLastLine.Split('_');
        ProcessorType = Convert.ToInt32(tokens[1], 16);
        DeviceId = Convert.ToInt32(tokens[2], 16);
        SerialMainPart = Convert.ToUInt64(tokens[3]);
        SerialSubPart = Convert.ToInt32(tokens[4]);
        var culture = new CultureInfo("en-US");
        // The en-US format requires "." as the decimal separator whatever the current culture is,
        // so "1.25" gives 1.25.
        FileNewVersion = decimal.Parse(tokens[5], culture.NumberFormat);
        FileMinVersion = decimal.Parse(tokens[6], culture.NumberFormat);
        FileMaxVersion = decimal.Parse(tokens[7], culture.NumberFormat);
        OemLabel = tokens[8];
        FileTargetDevice = Convert.ToInt32(tokens[9]);
        FileDriveType = Convert.ToInt32(tokens[10], 16);
        FileDriveSubType = Convert.ToInt32(tokens[11], 16);
        CheckSum = checkSum;
    }

    public string[] ProgrammingMessages { get; }
    public int ProcessorType { get; }
    public int DeviceId { get; }

    public ulong SerialMainPart { get; }
    
    public int SerialSubPart { get; }
    public decimal FileNewVersion { get; }
    public decimal FileMinVersion { get; }
    public decimal FileMaxVersion { get; }
    public string OemLabel { get; }
    public string CheckSum { get; }
    public int FileTargetDevice { get; }
    public int FileDriveType { get; }
    public int FileDriveSubType { get; }
}

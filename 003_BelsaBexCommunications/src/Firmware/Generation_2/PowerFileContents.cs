/*
 * Parses a firmware file for a power unit into read-only properties. The constructor keeps every
 * line except the last as programming messages. It then reads size, voltage, phases, power
 * ratings, serial number, versions and drive identifiers from underscore-separated fields of the
 * decoded last line. Any missing or malformed field throws from the constructor.
 */
using System.Globalization;

namespace BelsaBex.Communications.Firmware.Generation_2;

public class PowerFileContents : IFirmwareFileContents
{
    internal PowerFileContents(string[] fileContents, string decodedLastLine, string checkSum)
    {
        // If there are no lines, ProgrammingMessages is not assigned and stays null.
        if (fileContents != null && fileContents.Length > 0)
        {
            var len = fileContents.Length - 1;
            ProgrammingMessages = new string[len];
            Array.Copy(fileContents, ProgrammingMessages, len);
        }

        var tokens = decodedLastLine.Split('_');
        // Skips the first character of field 1, so "x4" gives Size 4.
        Size = int.Parse(tokens[1].Substring(1));
        // Field 2 holds the voltage before 'V' and one phase digit after '(', so "230V(1)" gives
        // Voltage 230 and Phases 1.
        Voltage = int.Parse(tokens[2].Substring(0, tokens[2].IndexOf('V')));
        Phases = int.Parse(tokens[2].Substring(tokens[2].IndexOf('(') + 1, 1));
        var culture = new CultureInfo("en-US");
        // Drops the last two characters of field 6 before parsing, so "1.5ab" gives 1.5.
        PowerRatingHp = decimal.Parse(tokens[6].Substring(0, tokens[6].Length - 2), culture.NumberFormat);
        // Field 7 is stored in hundredths, so "150" gives 1.50.
        PowerRatingKw = decimal.Parse(tokens[7], culture.NumberFormat) / 100;
        SerialMainPart = Convert.ToUInt64(tokens[8]);
        SerialSubPart = Convert.ToInt32(tokens[9]);
        FileNewVersion = decimal.Parse(tokens[10], culture.NumberFormat);
        FileMinVersion = decimal.Parse(tokens[11], culture.NumberFormat);
        FileMaxVersion = decimal.Parse(tokens[12], culture.NumberFormat);
        OemLabel = tokens[13];
        Target = int.Parse(tokens[14]);
        // Fields 15 and 16 are hexadecimal.
        DriveType = int.Parse(tokens[15], NumberStyles.HexNumber);
        DriveSubType = int.Parse(tokens[16], NumberStyles.HexNumber);
        HardwareId = int.Parse(tokens[16], NumberStyles.HexNumber);
        CheckSum = checkSum;
    }

    public string[] ProgrammingMessages { get; }
    public int Size { get; }
    public int Voltage { get; }
    public int Phases { get; }

    public decimal PowerRatingKw { get; }

    public decimal PowerRatingHp { get; }

    public ulong SerialMainPart { get; }

    public int SerialSubPart { get; }
    public decimal FileNewVersion { get; }
    public decimal FileMinVersion { get; }
    public decimal FileMaxVersion { get; }
    public string OemLabel { get; }
    public string CheckSum { get; }
    public int Target { get; }
    public int DriveType { get; }
    public int DriveSubType { get; }
    public int HardwareId { get; }
}

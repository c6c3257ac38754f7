/*
 * Holds header fields of a PLC file that are set only inside this assembly, and derives a typed
 * expiry date and a minimum firmware version from the stored raw values.
 */
using System.Globalization;

namespace BelsaBex.Communications.Firmware.Generation_2;

public class Gen2PlcFileHeader
{
    public string SerialNumber { get; internal set; } = string.Empty;

    internal string ExpireDate { get; set; } = string.Empty;
    
    public bool IsLocked { get; internal set; }

    public DateTime ExpiryDate
    {
        get
        {
            try
            {
                // Parsed with the en-GB culture, so "01/02/2030" gives 1 February 2030; any parse
                // failure returns DateTime.MinValue instead of throwing.
                return DateTime.Parse(ExpireDate, new CultureInfo("en-GB"));
            }
            catch
            {
                return DateTime.MinValue;
            }
        }
    }

    public bool IsInvalidLicense { get; internal set; }
    
    public string DriveType { get; internal set; } = string.Empty;

    internal int FirmWare { get; set; }
    
    /// <summary>
    /// Stored in hundredths, so FirmWare 250 gives 2.50.
    /// </summary>
    public decimal MinimumFirmwareVersion => (decimal)FirmWare / 100;
}

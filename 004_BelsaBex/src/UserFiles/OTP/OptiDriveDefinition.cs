/*
 * Forms the XML root of a drive definition file, plus helpers that convert 16-bit id codes to and
 * from text. DriveIdCode is skipped by XML. Its DriveIdCodeHex attribute is formatted by
 * GetHexString on write and parsed by GetUshortFromString on read, so a malformed attribute throws
 * during deserialization. FilePath is also kept out of XML.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Serialization;
namespace BelsaBex.UserFiles.OTP
{
    /// <summary>
    /// A template drive definition
    /// </summary>
    [Serializable]
    [DebuggerDisplay("{DriveIdCodeHex} v{DriveInformationDefinition.DatabaseVersion} ({FileVersion})")]
    [XmlRoot]
    public class OptiDriveDefinition
    {
        public DriveInformationDefinition DriveInformationDefinition { get; set; }
        public ParameterDefinition ParameterDefinition { get; set; }
        [XmlIgnore]
        public string FilePath { get; set; } = string.Empty;
        [XmlIgnore]
        public ushort DriveIdCode { get; set; }
        [XmlAttribute("DriveIdCode")]
        public string DriveIdCodeHex { get => OptiDriveDefinitionFunctions.GetHexString(DriveIdCode, 4); set => DriveIdCode = OptiDriveDefinitionFunctions.GetUshortFromString(value); }
        [XmlAttribute]
        public uint FileVersion { get; set; }
        public List<Include> Includes { get; set; } = new List<Include>();
        public MonitorDefinition MonitorDefinition { get; set; }
    }

    public static class OptiDriveDefinitionFunctions
    {
        public static string GetHexString(ushort value, int length = 4)
        {
            // The interpolation builds a format such as "0x{0:X4}", so 255 with length 4 becomes
            // "0x00FF".
            return string.Format($"0x{{0:X{length}}}", value);
        }

        public static ushort GetUshortFromString(string value)
        {
            // Only a lowercase "0x" prefix selects hex parsing, so "0x00FF" gives 255. "0X1A"
            // falls to the decimal branch and fails.
            if (value.StartsWith("0x"))
            {
                value = value.Replace("0x", "");
                if (ushort.TryParse(value, System.Globalization.NumberStyles.HexNumber, null, out ushort result))
                    return result;
            }
            else
            {
                if (ushort.TryParse(value, out ushort result))
                    return result;
            }
            // Reached when either parse fails, for example "0xZZ", or "70000", which exceeds the
            // ushort range.
            throw new ArgumentException("Invalid ushort");
        }
    }
}

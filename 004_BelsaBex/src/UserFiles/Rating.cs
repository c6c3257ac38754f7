/*
 * Describes one drive rating read from XML attributes. The 16-bit code is written as hex text
 * through CodeHex, and the input phase count is derived from it. RatingString builds a display
 * label from size, voltage, phases, power and the upper-cased unit name.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Xml.Serialization;
using BelsaBex.UserFiles.OTP;
namespace BelsaBex.UserFiles
{
    [Serializable]
    [DebuggerDisplay("{CodeHex} - {RatingString}")]
    public class Rating : IDriveRating
    {
        [XmlIgnore]
        public ushort Code { get; set; }
        [XmlAttribute("Code")]
        public string CodeHex { get => OptiDriveDefinitionFunctions.GetHexString(Code, 4); set => Code = OptiDriveDefinitionFunctions.GetUshortFromString(value); }
        [XmlAttribute]
        public int Size { get; set; }
        /// <summary>
        /// For example, size 2, voltage 230, a code with bit 0x40 set and power 1.5 give "FS 2 230V
        /// 1~ 1.5" followed by the upper-cased unit name.
        /// </summary>
        [XmlIgnore]
        public string RatingString => $"FS {Size} {Voltage}V {InputPhases}~ {Power}{PowerUnit.ToString().ToUpper()}";
        [XmlAttribute]
        public decimal Current { get; set; }
        [XmlAttribute]
        public int Voltage { get; set; }
        [XmlAttribute]
        public PowerUnitXml PowerUnit { get; set; }
        [XmlAttribute]
        public decimal Power { get; set; }
        /// <summary>
        /// Bit 0x40 of the code picks single phase. For example, 0x1245 has it set and gives 1,
        /// while 0x1205 does not and gives 3.
        /// </summary>
        [XmlIgnore]
        public int InputPhases => (Code & 0x40) > 0 ? 1 : 3;
        /// <summary>
        /// Whether this rating is available for completion
        /// </summary>
        [XmlAttribute, DefaultValue(true)]
        public bool IsAvailable { get; set; } = true;
    }
}

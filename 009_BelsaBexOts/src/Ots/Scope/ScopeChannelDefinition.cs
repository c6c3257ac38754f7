/*
 * Holds one Channel element of the generation 2 channel list, which XmlSerializer reads from
 * attributes named exactly like these properties.
 */
using System.Xml.Serialization;

namespace BelsaBex.Ots.Scope
{
    /// <summary>
    /// A generation 2 drive's scope channel as its channel list describes it.
    /// </summary>
    [XmlType("Channel")]
    public class ScopeChannelDefinition
    {
        [XmlAttribute]
        public int index { get; set; }

        [XmlAttribute]
        public string name { get; set; } = string.Empty;

        [XmlAttribute]
        public string units { get; set; } = string.Empty;

        [XmlAttribute]
        public int decimalPlaces { get; set; }

        [XmlAttribute]
        public bool signed { get; set; }

        [XmlAttribute]
        public double minimum { get; set; }

        [XmlAttribute]
        public double maximum { get; set; }

        [XmlAttribute]
        public bool speedInRpm { get; set; }

        [XmlAttribute]
        public bool displayPercent { get; set; }

        /// <summary>
        /// Written in the file as an enum member name.
        /// </summary>
        [XmlAttribute]
        public ScopeValueSource source { get; set; }
    }
}

using BelsaBex.Communications.Parameters;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;

namespace BelsaBex.Communications.Scope
{
    /// <summary>
    /// Represents the config settings for a single channel
    /// </summary>
    [XmlType("channelconfig")]
    [SuppressMessage("Design", "CA1720:Identifier contains type name", Justification = "channel is not a datatype")]
    public struct ChannelConfig
    {
        /// <summary>
        /// The parameter being stored
        /// </summary>
        [XmlElement("parameter")]
        public ObjectIdentifier Parameter { get; set; }

        /// <summary>
        /// The number of signficant decimal places
        /// </summary>
        [XmlAttribute("dp")]
        public int DecimalPlaces { get; set; }

        /// <summary>
        /// The units of this channel
        /// </summary>
        [XmlAttribute("units")]
        public int Units { get; set; }

        /// <summary>
        /// Does this value represent a signed fixed-point number
        /// </summary>
        [XmlAttribute("dataSigned")]
        public bool IsSigned { get; set; }
    }
}

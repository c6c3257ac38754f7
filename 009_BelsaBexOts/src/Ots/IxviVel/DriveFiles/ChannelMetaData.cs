using System.Xml.Serialization;
using BelsaBex.Communications.Parameters;
using BelsaBex.Ots.Scope;

namespace BelsaBex.Ots.IxviVel.DriveFiles
{
    /// <summary>
    /// How a trace shows one scope channel, kept in the drive beside its scope set-up.
    /// </summary>
    public class ChannelMetaData
    {
        [XmlAttribute]
        public int ChannelIndex { get; set; }

        [XmlAttribute]
        public int Bit { get; set; }

        /// <summary>
        /// The parameter the channel records, from its index.
        /// </summary>
        [XmlIgnore]
        public ObjectIdentifier Parameter => ChannelIndex > 0 ? new IdlParameterObject(ChannelIndex / 100, ChannelIndex % 100) : null;

        [XmlAttribute]
        public float Scaling { get; set; }

        [XmlAttribute]
        public float Offset { get; set; }

        /// <summary>
        /// ARGB.
        /// </summary>
        [XmlAttribute]
        public int Colour { get; set; }

        [XmlAttribute]
        public bool ShowYAxis { get; set; }

        [XmlAttribute]
        public bool ShowZeroLine { get; set; }

        [XmlAttribute]
        public bool EnabledAutoScaling { get; set; }

        [XmlAttribute]
        public bool IsVisible { get; set; }
    }
}
